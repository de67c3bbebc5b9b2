/*
 * These tests check license validation and the update-manifest gate against loopback endpoints.
 * The fields snapshot the stored key and four settings when the test instance is created, and
 * Dispose writes them back and saves, because the tests change persisted settings. FreePort
 * supplies a port with nothing listening on it, which is how a test makes a service unreachable.
 * ServeOnce answers one request with a fixed JSON body for the manifest tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TabWeaver;
using TabWeaver.Properties;
using Xunit;

namespace TabWeaver.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so every test starts
    /// from a snapshot and ends with a restore.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        private readonly string _savedKey = LicenseManager.GetLicenseKey();
        private readonly string _savedLicenseUrl = Settings.Default.LicenseServiceUrl;
        private readonly string _savedManifestUrl = Settings.Default.UpdateManifestUrl;
        private readonly string _savedExpiry = Settings.Default.LastKnownLicenseExpiresUtc;
        private readonly string _savedAttempt = Settings.Default.LastValidationAttemptUtc;

        public void Dispose()
        {
            LicenseManager.SaveLicenseKey(_savedKey);
            Settings.Default["LicenseServiceUrl"] = _savedLicenseUrl;
            Settings.Default["UpdateManifestUrl"] = _savedManifestUrl;
            Settings.Default.LastKnownLicenseExpiresUtc = _savedExpiry;
            Settings.Default.LastValidationAttemptUtc = _savedAttempt;
            // Save is needed to persist the restored values, since the tests' changes also reached
            // the stored settings.
            Settings.Default.Save();
        }

        [Fact]
        public async Task NoKey_UsageNotAllowed()
        {
            // Saving a null key leaves no key at all, and the check then refuses usage without
            // reaching any service.
            LicenseManager.SaveLicenseKey(null);

            var status = await LicenseManager.EnsureStatusAsync(forceRefresh: true);

            Assert.False(status.AllowUsage);
            Assert.Contains("No license key", status.StatusMessage);
        }

        [Fact]
        public async Task KeyRefusedByLicenceStandIn_EndsEarlierValidation()
        {
            LicenseManager.SaveLicenseKey("TEST-NOT-A-KEY-0001");
            // The test expects the service at this fixed loopback URL to refuse the key.
            Settings.Default["LicenseServiceUrl"] = "http://127.0.0.1:8471/api/v1/validate";
            // An expiry five days ahead is seeded so the test can show that a refusal overrides it
            // and clears it to an empty string.
            Settings.Default.LastKnownLicenseExpiresUtc = DateTime.UtcNow.AddDays(5).ToString("o");
            LicenseStatus raised = null;
            // The handler captures the status raised through StatusChanged; it is removed straight
            // after the call so that it cannot outlive the test.
            Action<LicenseStatus, LicenseCapabilities> handler = (s, c) => raised = s;
            LicenseManager.StatusChanged += handler;

            var status = await LicenseManager.EnsureStatusAsync(forceRefresh: true);
            LicenseManager.StatusChanged -= handler;

            Assert.False(status.AllowUsage);
            Assert.Contains("was refused", status.StatusMessage);
            // The same instance is raised, returned and cached, not three copies.
            Assert.Same(status, raised);
            Assert.Same(status, LicenseManager.GetCachedStatus());
            Assert.Equal("", Settings.Default.LastKnownLicenseExpiresUtc);
            Assert.False(LicenseManager.GetCachedCapabilities().AllowManageEdits);
        }

        [Theory]
        [InlineData("", "has not been validated before")]
        [InlineData("2020-01-01T00:00:00.0000000Z", "expired on 2020-01-01")]
        public async Task ServiceUnreachable_NoExpiryAhead_UsageNotAllowed(string knownExpiry, string reason)
        {
            LicenseManager.SaveLicenseKey("TEST-NOT-A-KEY-0002");
            // The chosen port has nothing listening on it, so the connection fails.
            Settings.Default["LicenseServiceUrl"] = "http://127.0.0.1:" + FreePort() + "/api/v1/validate";
            Settings.Default.LastKnownLicenseExpiresUtc = knownExpiry;

            var status = await LicenseManager.EnsureStatusAsync(forceRefresh: true);

            Assert.False(status.AllowUsage);
            Assert.Contains("could not be reached", status.StatusMessage);
            Assert.Contains(reason, status.StatusMessage);
            // The attempt time is recorded even when the service cannot be reached.
            Assert.True(DateTime.UtcNow - DateTime.Parse(Settings.Default.LastValidationAttemptUtc).ToUniversalTime() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task ServiceUnreachable_KnownExpiryAhead_EarlierValidationStaysInForce()
        {
            var expiry = DateTime.UtcNow.AddDays(3);
            LicenseManager.SaveLicenseKey("TEST-NOT-A-KEY-0003");
            Settings.Default["LicenseServiceUrl"] = "http://127.0.0.1:" + FreePort() + "/api/v1/validate";
            Settings.Default.LastKnownLicenseExpiresUtc = expiry.ToString("o");

            var status = await LicenseManager.EnsureStatusAsync(forceRefresh: true);

            // A stored expiry three days ahead keeps usage allowed while the service is down.
            Assert.True(status.AllowUsage);
            Assert.Contains("could not be reached", status.StatusMessage);
            // The comparison is made to the minute between the stored expiry and the one reported.
            Assert.Equal(expiry.ToString("yyyy-MM-dd HH:mm"), status.ExpiresUtc.Value.ToString("yyyy-MM-dd HH:mm"));
        }

        [Fact]
        public void RefusedStatus_LeavesOnlyTheUsageCheckedCommandsEnabled()
        {
            // For a refused status, new queries and Refresh All stay enabled; refresh on open and
            // manage edits are off; queries are limited to the user's own and load read-only.
            var caps = LicenseManager.GetCapabilities(new LicenseStatus { AllowUsage = false, StatusMessage = "refused" });

            Assert.True(caps.AllowNewQueries && caps.AllowRefreshAll);
            Assert.False(caps.AllowRefreshOnOpen || caps.AllowManageEdits);
            Assert.True(caps.RestrictToOwnedQueries && caps.LoadQueriesAsReadOnly);
        }

        [Theory]
        [InlineData("1.0.0.0", "1.0.0.0", "UpToDate")]
        [InlineData("99.0.0.0", "1.0.0.0", "UpdateAvailable")]
        [InlineData("99.0.0.0", "98.0.0.0", "ForcedUpdate")]
        public async Task ManifestComparedWithAddInVersion(string latest, string minimum, string expected)
        {
            string manifest = "{\"latestVersion\":\"" + latest + "\",\"minimumVersion\":\"" + minimum + "\",\"message\":\"m\"}";
            // Disposing the listener stops it once the manifest has been read.
            using (var listener = ServeOnce(manifest, out string url))
            {
                Settings.Default["UpdateManifestUrl"] = url;

                var read = await UpdateEnforcer.ReadManifestAsync();

                Assert.Equal(expected, UpdateEnforcer.GetOutcome(UpdateEnforcer.CurrentVersion, read).ToString());
            }
        }

        [Fact]
        public async Task UpdateServiceUnreachable_CommandAllowed()
        {
            // An unreachable manifest service lets the command go ahead rather than blocking it.
            Settings.Default["UpdateManifestUrl"] = "http://127.0.0.1:" + FreePort() + "/manifest.json";

            Assert.True(await UpdateEnforcer.EnsureUpdateAllowedAsync());
        }

        private static int FreePort()
        {
            // Binding port 0 lets the system pick a free port. Stopping the probe releases it, so
            // it can be bound again or left with nothing listening.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static HttpListener ServeOnce(string body, out string url)
        {
            url = "http://127.0.0.1:" + FreePort() + "/manifest.json";
            var listener = new HttpListener();
            // HttpListener prefixes must end with '/', so the prefix is the URL cut after its last
            // slash.
            listener.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
            listener.Start();
            // GetContext blocks until the first request arrives; the task answers that one request
            // and ends.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
            return listener;
        }
    }
}
