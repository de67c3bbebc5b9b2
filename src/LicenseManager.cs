/*
 * Validates the licence key kept in the credential store by posting it with a machine fingerprint
 * to the licence service, then caches the resulting status and capabilities under one lock for
 * thirty minutes. Callers go through EnsureStatusAsync, which returns the fresh cache, joins a
 * validation already running, or starts ValidateAndCacheAsync. That method turns any failure into
 * a not-allowed status, stores it, and raises StatusChanged only when the outcome differs. When
 * the service cannot be reached, the fallback reads the expiry saved in user settings and the last
 * accepted answer saved as a secret. Refusals and expiries delete that saved answer.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TabWeaver.Properties;

namespace TabWeaver
{
    /// <summary>
    /// Checks the licence key entered in About against the licence service (address in the
    /// LicenseServiceUrl setting) and caches the outcome for the session.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Names under which CredentialStore keeps the entered key and the last accepted service
        /// answer.
        /// </summary>
        private const string LicenseKeySecretName = "tabweaver.license.key";
        private const string LastAnswerSecretName = "tabweaver.license.lastanswer";

        // Short enough that a ribbon click is not held up for long when the service is down.
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// For example, after a validation at 10:00, a call at 10:29 gets the cached status and a
        /// call at 10:31 validates again.
        /// </summary>
        private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Guards the three cache fields and _pending. The status, the capabilities and the
        /// timestamp are written together under it, so readers never see them out of step.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static LicenseStatus _cachedStatus;
        private static LicenseCapabilities _cachedCapabilities;
        private static DateTime _cachedAtUtc;
        /// <summary>
        /// The validation in flight, shared by callers that arrive before it completes.
        /// </summary>
        private static Task<LicenseStatus> _pending;
        /// <summary>
        /// Computed on first use and then kept for the life of the process.
        /// </summary>
        private static string _machineFingerprint;

        /// <summary>
        /// Raised after a validation whose outcome differs from the cached one.
        /// </summary>
        public static event Action<LicenseStatus, LicenseCapabilities> StatusChanged;

        /// <summary>
        /// Returns the cached status while it is fresh; otherwise validates the stored key. Callers
        /// arriving while a validation runs share it. Never returns null.
        /// </summary>
        public static Task<LicenseStatus> EnsureStatusAsync(bool forceRefresh = false)
        {
            lock (SyncRoot)
            {
                // A forced refresh skips both the cache and the shared pending task.
                if (!forceRefresh && _cachedStatus != null && DateTime.UtcNow - _cachedAtUtc < CacheLifetime)
                {
                    return Task.FromResult(_cachedStatus);
                }

                // A forced call starts a second validation even while one runs. The cache then
                // holds whichever finishes last.
                if (!forceRefresh && _pending != null && !_pending.IsCompleted)
                {
                    return _pending;
                }

                // An async method runs synchronously until its first incomplete await, so the key
                // read and the attempt-time update in ValidateAsync happen while the lock is held.
                _pending = ValidateAndCacheAsync();
                return _pending;
            }
        }

        /// <summary>
        /// Null until the first validation has completed.
        /// </summary>
        public static LicenseStatus GetCachedStatus()
        {
            lock (SyncRoot)
            {
                return _cachedStatus;
            }
        }

        public static LicenseCapabilities GetCachedCapabilities()
        {
            lock (SyncRoot)
            {
                return _cachedCapabilities;
            }
        }

        /// <summary>
        /// A status that does not allow usage allows nothing that needs a licence; a null status
        /// gives null capabilities.
        /// </summary>
        public static LicenseCapabilities GetCapabilities(LicenseStatus status)
        {
            // Matches GetCachedCapabilities before any validation.
            if (status == null)
            {
                return null;
            }

            if (!status.AllowUsage)
            {
                // New queries and Refresh All stay enabled so their clicks reach the usage check,
                // which tells why and opens About for a key.
                return new LicenseCapabilities
                {
                    LicenseType = status.LicenseType,
                    AllowNewQueries = true,
                    AllowRefreshAll = true,
                    AllowRefreshOnOpen = false,
                    AllowManageEdits = false,
                    RestrictToOwnedQueries = true,
                    FilterOutFreeQueries = true,
                    LoadQueriesAsReadOnly = true
                };
            }

            // Comes from the service answer or, offline, from the stored last answer.
            var given = status.Capabilities;
            if (given == null)
            {
                // A licence accepted without a capability list is not limited.
                return new LicenseCapabilities
                {
                    LicenseType = status.LicenseType,
                    AllowNewQueries = true,
                    AllowRefreshAll = true,
                    AllowRefreshOnOpen = true,
                    AllowManageEdits = true
                };
            }

            // The status's licence type is preferred; the list's own type fills in only when the
            // status has none.
            return new LicenseCapabilities
            {
                LicenseType = status.LicenseType ?? given.LicenseType,
                AllowNewQueries = given.AllowNewQueries,
                AllowRefreshAll = given.AllowRefreshAll,
                AllowRefreshOnOpen = given.AllowRefreshOnOpen,
                AllowManageEdits = given.AllowManageEdits,
                RestrictToOwnedQueries = given.RestrictToOwnedQueries,
                FilterOutFreeQueries = given.FilterOutFreeQueries,
                LoadQueriesAsReadOnly = given.LoadQueriesAsReadOnly
            };
        }

        /// <summary>
        /// A hash of the machine and user names, the same on every call for this machine and user.
        /// </summary>
        public static string GetMachineFingerprint()
        {
            // Set once below. Later calls reuse the hex string.
            if (_machineFingerprint != null)
            {
                return _machineFingerprint;
            }

            // Upper-casing means names differing only in case give the same hash.
            string raw = string.Join("|",
                "TabWeaver",
                Environment.MachineName,
                Environment.UserDomainName,
                Environment.UserName).ToUpperInvariant();

            using (var sha = SHA256.Create())
            {
                // SHA-256 gives 32 bytes, which become 64 upper-case hex characters.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash) sb.Append(b.ToString("X2"));
                _machineFingerprint = sb.ToString();
            }

            return _machineFingerprint;
        }

        internal static string GetLicenseKey()
        {
            return CredentialStore.GetSecret(LicenseKeySecretName);
        }

        /// <summary>
        /// Keeps the key entered in About; a blank key removes the stored one.
        /// </summary>
        internal static void SaveLicenseKey(string licenseKey)
        {
            // A null key stays null after the trim.
            CredentialStore.SetSecret(LicenseKeySecretName, licenseKey?.Trim());
        }

        /// <summary>
        /// Any exception from ValidateAsync becomes a not-allowed status, so the returned task does
        /// not fault and the cache is always updated.
        /// </summary>
        private static async Task<LicenseStatus> ValidateAndCacheAsync()
        {
            LicenseStatus status;
            try
            {
                status = await ValidateAsync();
            }
            catch (Exception ex)
            {
                status = NotAllowed("The license could not be checked: " + ex.Message);
            }

            var capabilities = GetCapabilities(status);
            bool changed;
            lock (SyncRoot)
            {
                // With no earlier status this is true, so the first validation always raises
                // StatusChanged.
                changed = !SameOutcome(_cachedStatus, status);
                _cachedStatus = status;
                _cachedCapabilities = capabilities;
                _cachedAtUtc = DateTime.UtcNow;
            }

            if (changed)
            {
                // Raised after the cache holds the new values, so a handler calling
                // GetCachedStatus sees them. Without ConfigureAwait here, it runs on the captured
                // context.
                StatusChanged?.Invoke(status, capabilities);
            }

            return status;
        }

        private static async Task<LicenseStatus> ValidateAsync()
        {
            // With no key, the service is not contacted, and the settings and stored answer are
            // left as they are.
            string licenseKey = GetLicenseKey();
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                return NotAllowed("No license key has been entered.");
            }

            var settings = Settings.Default;
            DateTime now = DateTime.UtcNow;
            // Recorded before the call and saved by whichever path follows: refusal, success or
            // Unreachable.
            settings.LastValidationAttemptUtc = FormatUtc(now);

            JObject answer;
            try
            {
                // ConfigureAwait(false) lets the rest of this method continue on a pool thread.
                // Exception types outside the filter reach ValidateAndCacheAsync and become "could
                // not be checked" rather than the offline fallback.
                answer = await PostValidationAsync(licenseKey.Trim()).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException ||
                                       ex is WebException || ex is IOException || ex is JsonException ||
                                       ex is InvalidOperationException || ex is UriFormatException)
            {
                // Includes the timeout, surfaced as TaskCanceledException, and the no-verdict
                // HttpRequestException thrown by PostValidationAsync.
                return Unreachable(settings, now);
            }

            // PostValidationAsync has already ensured "valid" is present. Only an explicit true
            // counts as acceptance.
            string message = answer.Value<string>("message");
            string licenseType = answer.Value<string>("licenseType");
            if (answer.Value<bool?>("valid") != true)
            {
                // A refusal ends any earlier validation, so it no longer covers an outage.
                settings.LastKnownLicenseExpiresUtc = string.Empty;
                SaveSettings(settings);
                CredentialStore.DeleteSecret(LastAnswerSecretName);
                return NotAllowed(string.IsNullOrWhiteSpace(message)
                    ? "The license key was refused by the license service."
                    : message);
            }

            // A missing or unreadable expiry is stored as empty. Unreachable then treats the
            // licence as never validated, so such a licence has no offline fallback.
            DateTime? expires = ParseUtc(answer.Value<string>("expiresUtc"));
            settings.LastKnownLicenseExpiresUtc = expires.HasValue ? FormatUtc(expires.Value) : string.Empty;
            SaveSettings(settings);

            // An expiry equal to now already counts as expired. The saved expiry is kept, so a
            // later outage reports that date.
            if (expires.HasValue && expires.Value <= now)
            {
                CredentialStore.DeleteSecret(LastAnswerSecretName);
                return NotAllowed("The license expired on " + DescribeUtc(expires.Value) + ".");
            }

            // Null when the answer has no capabilities object. GetCapabilities then grants
            // everything.
            var capabilities = ReadCapabilities(answer["capabilities"] as JObject, licenseType);
            // The offline path rebuilds the status from this; the expiry lives in settings
            // instead.
            var lastAnswer = new JObject
            {
                ["licenseType"] = licenseType,
                ["validatedUtc"] = FormatUtc(now),
                ["capabilities"] = capabilities == null ? null : JObject.FromObject(capabilities)
            };
            CredentialStore.SetSecret(LastAnswerSecretName, lastAnswer.ToString(Formatting.None));

            // With no message from the service, the text is "License is active" plus " until " and
            // the DescribeUtc text when an expiry is known.
            return new LicenseStatus
            {
                AllowUsage = true,
                StatusMessage = string.IsNullOrWhiteSpace(message)
                    ? "License is active" + (expires.HasValue ? " until " + DescribeUtc(expires.Value) : string.Empty) + "."
                    : message,
                LicenseType = licenseType,
                LastValidatedUtc = now,
                ExpiresUtc = expires,
                Capabilities = capabilities
            };
        }

        /// <summary>
        /// While the service cannot be reached, a licence validated before stays in force until
        /// its known expiry.
        /// </summary>
        private static LicenseStatus Unreachable(Settings settings, DateTime now)
        {
            // Persists the attempt time that ValidateAsync set.
            SaveSettings(settings);
            DateTime? knownExpiry = ParseUtc(settings.LastKnownLicenseExpiresUtc);
            // An empty saved expiry parses to null, so only a future, known expiry keeps usage
            // allowed.
            if (knownExpiry.HasValue && knownExpiry.Value > now)
            {
                JObject lastAnswer = null;
                try
                {
                    string stored = CredentialStore.GetSecret(LastAnswerSecretName);
                    // ParseObject gives null for a blank or missing secret, and a JsonException is
                    // treated the same way.
                    lastAnswer = ParseObject(stored);
                }
                catch (JsonException)
                {
                    lastAnswer = null;
                }

                string licenseType = lastAnswer?.Value<string>("licenseType");
                return new LicenseStatus
                {
                    AllowUsage = true,
                    StatusMessage = "The license service could not be reached; the license validated before stays in force until " +
                                    DescribeUtc(knownExpiry.Value) + ".",
                    LicenseType = licenseType,
                    LastValidatedUtc = ParseUtc(lastAnswer?.Value<string>("validatedUtc")),
                    ExpiresUtc = knownExpiry,
                    Capabilities = ReadCapabilities(lastAnswer?["capabilities"] as JObject, licenseType)
                };
            }

            // The message says whether the last known expiry has passed or no validation ever
            // succeeded.
            return NotAllowed(knownExpiry.HasValue
                ? "The license service could not be reached, and the license validated before expired on " + DescribeUtc(knownExpiry.Value) + "."
                : "The license service could not be reached, and this license has not been validated before.");
        }

        private static async Task<JObject> PostValidationAsync(string licenseKey)
        {
            // The same key always goes with the same fingerprint for this machine and user.
            var request = new JObject
            {
                ["licenseKey"] = licenseKey,
                ["machineFingerprint"] = GetMachineFingerprint(),
                ["machineName"] = Environment.MachineName,
                ["productVersion"] = typeof(LicenseManager).Assembly.GetName().Version.ToString()
            };

            // A new client per call, so RequestTimeout applies to this request alone.
            using (var client = new HttpClient { Timeout = RequestTimeout })
            using (var content = new StringContent(request.ToString(Formatting.None), Encoding.UTF8, "application/json"))
            using (var response = await client.PostAsync(new Uri(Settings.Default.LicenseServiceUrl), content).ConfigureAwait(false))
            {
                // The body is read whatever the HTTP status, since a refusal may arrive with an
                // error code.
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A refusal may come with an error status; only an answer without a verdict counts
                // as the service being unavailable.
                JObject answer = null;
                try
                {
                    answer = ParseObject(body);
                }
                catch (JsonException)
                {
                    answer = null;
                }

                // The HTTP status code goes into the message. ValidateAsync routes this exception
                // to Unreachable.
                if (answer == null || answer["valid"] == null)
                {
                    throw new HttpRequestException("The license service gave no answer (HTTP " + (int)response.StatusCode + ").");
                }

                return answer;
            }
        }

        /// <summary>
        /// Blank text yields null rather than an exception.
        /// </summary>
        private static JObject ParseObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            // Dates stay as text so ParseUtc reads them the same whatever the culture.
            return JsonConvert.DeserializeObject<JObject>(json,
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        /// <summary>
        /// Each flag missing from the object defaults to false, unlike the all-allowed result
        /// GetCapabilities gives for a missing object.
        /// </summary>
        private static LicenseCapabilities ReadCapabilities(JObject capabilities, string licenseType)
        {
            if (capabilities == null)
            {
                return null;
            }

            return new LicenseCapabilities
            {
                LicenseType = licenseType,
                AllowNewQueries = capabilities.Value<bool?>("allowNewQueries") ?? false,
                AllowRefreshAll = capabilities.Value<bool?>("allowRefreshAll") ?? false,
                AllowRefreshOnOpen = capabilities.Value<bool?>("allowRefreshOnOpen") ?? false,
                AllowManageEdits = capabilities.Value<bool?>("allowManageEdits") ?? false,
                RestrictToOwnedQueries = capabilities.Value<bool?>("restrictToOwnedQueries") ?? false,
                FilterOutFreeQueries = capabilities.Value<bool?>("filterOutFreeQueries") ?? false,
                LoadQueriesAsReadOnly = capabilities.Value<bool?>("loadQueriesAsReadOnly") ?? false
            };
        }

        private static LicenseStatus NotAllowed(string message)
        {
            return new LicenseStatus
            {
                AllowUsage = false,
                StatusMessage = message
            };
        }

        /// <summary>
        /// A null previous counts as a change. Capabilities and expiry are not compared, so a
        /// change only in them raises no event.
        /// </summary>
        private static bool SameOutcome(LicenseStatus previous, LicenseStatus current)
        {
            return previous != null &&
                   previous.AllowUsage == current.AllowUsage &&
                   string.Equals(previous.LicenseType, current.LicenseType, StringComparison.Ordinal) &&
                   string.Equals(previous.StatusMessage, current.StatusMessage, StringComparison.Ordinal);
        }

        /// <summary>
        /// Only ConfigurationException is swallowed; other exceptions propagate.
        /// </summary>
        private static void SaveSettings(Settings settings)
        {
            try
            {
                settings.Save();
            }
            catch (ConfigurationException)
            {
                // The outcome still holds for this session when the user settings cannot be written.
            }
        }

        private static string FormatUtc(DateTime value)
        {
            // Round-trip format, for example ending in "Z" for a UTC value, which ParseUtc reads
            // back unchanged.
            return value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Used only in messages shown to the user, not for storage.
        /// </summary>
        private static string DescribeUtc(DateTime value)
        {
            return value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " UTC";
        }

        private static DateTime? ParseUtc(string value)
        {
            // AssumeUniversal treats text without a zone as UTC, and AdjustToUniversal returns a
            // UTC Kind. Null, blank or unreadable text gives null.
            if (!string.IsNullOrWhiteSpace(value) &&
                DateTime.TryParse(value, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed))
            {
                return parsed;
            }

            return null;
        }
    }
}
