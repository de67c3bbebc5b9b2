using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TabWeaver
{
    /// <summary>
    /// Signs in to and out of the Tableau Cloud site with the REST API and keeps the session in
    /// AuthContext. The pod, site and method are the ones SetCredentialsForm saved.
    /// </summary>
    public static class AuthorizationService
    {
        private const string AuthMethodKey = "tabweaver.tableau.authmethod";

        /// <summary>
        /// Credentials given in this Excel session, kept in memory only so that later sign-ins in
        /// the same session work even when the user chose not to save them.
        /// </summary>
        private static string _sessionName;
        private static string _sessionSecret;
        private static string _sessionMethod;

        public sealed class AuthorizationResult
        {
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Signs in with the given name and secret, or with none, with the credentials given
        /// earlier in this session, then with the saved ones of the saved method. The name and
        /// secret are a token name and secret for the PAT method, else a user name and password.
        /// </summary>
        public static async Task<AuthorizationResult> EnsureSignedInAsync(string name = null, string secret = null)
        {
            try
            {
                string method = CredentialStore.GetSecret(AuthMethodKey);
                if (string.IsNullOrWhiteSpace(method)) method = "UsernamePassword";

                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(secret))
                {
                    if (_sessionName != null && _sessionMethod == method)
                    {
                        name = _sessionName;
                        secret = _sessionSecret;
                    }
                    else
                    {
                        var saved = method == "PAT" ? CredentialStore.LoadPAT() : CredentialStore.LoadCredentials();
                        if (!saved.HasValue)
                            return Fail("No saved credentials. Use Credentials to sign in.");
                        name = saved.Value.Item1;
                        secret = saved.Value.Item2;
                    }
                }

                string pod = CurrentPod();
                string siteName = CredentialStore.GetSecret("tabweaver.tableau.sitename");
                if (siteName == null) siteName = Properties.Settings.Default.TableauSiteName ?? "";
                if (string.IsNullOrWhiteSpace(pod))
                    return Fail("No Tableau Cloud site address is set. Use Credentials to set it.");

                var credentials = method == "PAT"
                    ? new JObject { ["personalAccessTokenName"] = name, ["personalAccessTokenSecret"] = secret }
                    : new JObject { ["name"] = name, ["password"] = secret };
                credentials["site"] = new JObject { ["contentUrl"] = siteName };
                var body = new JObject { ["credentials"] = credentials };

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Accept", "application/json");
                    var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(RestUrl(pod, "auth/signin"), content);
                    string json = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        return Fail($"Sign-in failed ({(int)response.StatusCode}): {json}");

                    var signedIn = JObject.Parse(json)["credentials"];
                    AuthContext.AuthToken = (string)signedIn?["token"];
                    AuthContext.SiteId = (string)signedIn?["site"]?["id"];
                }

                if (string.IsNullOrWhiteSpace(AuthContext.AuthToken))
                    return Fail("Sign-in returned no session token.");

                _sessionName = name;
                _sessionSecret = secret;
                _sessionMethod = method;
                return new AuthorizationResult { Success = true };
            }
            catch (Exception ex)
            {
                return Fail(ex.Message);
            }
        }

        /// <summary>
        /// Ends the current session on the server and clears AuthContext; the credentials given
        /// in this session are kept for the next sign-in.
        /// </summary>
        public static async Task<AuthorizationResult> TrySignOutAsync()
        {
            string token = AuthContext.AuthToken;
            AuthContext.AuthToken = null;
            AuthContext.SiteId = null;
            if (string.IsNullOrWhiteSpace(token))
                return new AuthorizationResult { Success = true };

            try
            {
                string pod = CurrentPod();

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-Tableau-Auth", token);
                    var response = await client.PostAsync(RestUrl(pod, "auth/signout"), new StringContent(""));
                    if (!response.IsSuccessStatusCode)
                        return Fail($"Sign-out failed ({(int)response.StatusCode}): {await response.Content.ReadAsStringAsync()}");
                }
                return new AuthorizationResult { Success = true };
            }
            catch (Exception ex)
            {
                return Fail(ex.Message);
            }
        }

        /// <summary>
        /// The pod SetCredentialsForm saved, else the TableauCloudPod setting.
        /// </summary>
        internal static string CurrentPod()
        {
            string pod = CredentialStore.GetSecret("tabweaver.tableau.cloudpod");
            return string.IsNullOrWhiteSpace(pod) ? Properties.Settings.Default.TableauCloudPod : pod;
        }

        internal static string RestUrl(string pod, string path)
        {
            return $"https://{pod}.online.tableau.com/api/{Properties.Settings.Default.tRSAPIVer}/{path}";
        }

        private static AuthorizationResult Fail(string message)
        {
            return new AuthorizationResult { Success = false, ErrorMessage = message };
        }
    }
}
