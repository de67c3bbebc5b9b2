/*
 * Decides before a ribbon command whether the add-in may run it, by fetching a JSON manifest over
 * HTTP and comparing its versions with the assembly version. EnsureUpdateAllowedAsync calls
 * ReadManifestAsync, which turns latestVersion, minimumVersion, message and downloadUrl into an
 * UpdateManifest, or gives null on any of the network, URL or JSON failures it catches. GetOutcome
 * then ranks the versions, and BuildMessage assembles the dialog text. Only a forced update blocks
 * the command, and the one shared state is the static flag that limits the optional notice to once
 * per process.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TabWeaver.Properties;

namespace TabWeaver
{
    /// <summary>
    /// Reads the update manifest (address in the UpdateManifestUrl setting) and compares it with
    /// the add-in's version before each ribbon command.
    /// </summary>
    internal static class UpdateEnforcer
    {
        // Short, so an unreachable update service does not stall a click.
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Set on the first optional-update notice and never reset, so later commands stay silent
        /// about optional updates, even if the manifest later names a newer latest version.
        /// </summary>
        private static bool _optionalUpdateNoticeShown;

        /// <summary>
        /// False only when the manifest requires a newer version; an optional update is told once
        /// per session, and an unreachable or unreadable manifest lets the command run.
        /// </summary>
        internal static async Task<bool> EnsureUpdateAllowedAsync()
        {
            // This await has no ConfigureAwait(false), so the message boxes below run back on the
            // caller's context, such as the UI thread of a ribbon click.
            var manifest = await ReadManifestAsync();
            if (manifest == null)
            {
                // Fail open: without a readable manifest the command runs.
                return true;
            }

            switch (GetOutcome(CurrentVersion, manifest))
            {
                case UpdateCheckOutcome.ForcedUpdate:
                    MessageBox.Show(
                        BuildMessage(manifest, "A required update of TabWeaver is available. Please install it to continue."),
                        "TabWeaver Update Required",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    // Shown on every blocked command, not once, because the false result stops
                    // each command until the add-in is updated.
                    return false;
                case UpdateCheckOutcome.UpdateAvailable:
                    if (!_optionalUpdateNoticeShown)
                    {
                        _optionalUpdateNoticeShown = true;
                        MessageBox.Show(
                            BuildMessage(manifest, "A new version of TabWeaver is available."),
                            "TabWeaver Update Available",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }

                    return true;
                default:
                    return true;
            }
        }

        internal static Version CurrentVersion => typeof(UpdateEnforcer).Assembly.GetName().Version;

        /// <summary>
        /// Below the minimum version is a forced update; below the latest one an optional update.
        /// </summary>
        internal static UpdateCheckOutcome GetOutcome(Version current, UpdateManifest manifest)
        {
            if (manifest.MinimumVersion != null && current < manifest.MinimumVersion)
            {
                return UpdateCheckOutcome.ForcedUpdate;
            }

            if (manifest.LatestVersion != null && current < manifest.LatestVersion)
            {
                return UpdateCheckOutcome.UpdateAvailable;
            }

            return UpdateCheckOutcome.UpToDate;
        }

        /// <summary>
        /// Null when the manifest cannot be fetched or read.
        /// </summary>
        internal static async Task<UpdateManifest> ReadManifestAsync()
        {
            try
            {
                // A new client is created and disposed for each check. A request slower than
                // RequestTimeout ends in a TaskCanceledException, which is caught below.
                using (var client = new HttpClient { Timeout = RequestTimeout })
                {
                    // A malformed UpdateManifestUrl raises UriFormatException here, which is also
                    // caught, so a bad setting behaves like an unreachable server.
                    string body = await client.GetStringAsync(new Uri(Settings.Default.UpdateManifestUrl)).ConfigureAwait(false);
                    var json = JObject.Parse(body);
                    // A key missing from the JSON gives null for that property. A value that is
                    // not a string token can raise an exception that the filter below also
                    // catches.
                    return new UpdateManifest
                    {
                        LatestVersion = ParseVersion(json.Value<string>("latestVersion")),
                        MinimumVersion = ParseVersion(json.Value<string>("minimumVersion")),
                        Message = json.Value<string>("message"),
                        DownloadUrl = json.Value<string>("downloadUrl")
                    };
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException ||
                                       ex is WebException || ex is IOException || ex is JsonException ||
                                       ex is InvalidOperationException || ex is UriFormatException ||
                                       ex is InvalidCastException)
            {
                // Only the listed exception types become null; any other exception still
                // propagates to the caller.
                return null;
            }
        }

        private static Version ParseVersion(string value)
        {
            // Surrounding spaces are trimmed, so " 1.2 " parses. Null, empty or malformed text
            // gives null, which GetOutcome treats as no constraint.
            return Version.TryParse(value?.Trim(), out var version) ? version : null;
        }

        private static string BuildMessage(UpdateManifest manifest, string fallback)
        {
            // A blank manifest message falls back to the caller's text. The installed version is
            // always appended, while the latest version and download line are appended only when
            // present.
            string text = string.IsNullOrWhiteSpace(manifest.Message) ? fallback : manifest.Message;
            text += "\n\nInstalled version: " + CurrentVersion;
            if (manifest.LatestVersion != null)
            {
                text += "\nLatest version: " + manifest.LatestVersion;
            }

            if (!string.IsNullOrWhiteSpace(manifest.DownloadUrl))
            {
                text += "\n\nDownload: " + manifest.DownloadUrl;
            }

            return text;
        }

        internal sealed class UpdateManifest
        {
            public Version LatestVersion { get; set; }
            public Version MinimumVersion { get; set; }
            public string Message { get; set; }
            public string DownloadUrl { get; set; }
        }
    }
}
