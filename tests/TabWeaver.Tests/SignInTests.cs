/*
 * Signs in through AuthorizationService, which keeps the session's token and site id in
 * AuthContext for later calls. The tests then read data sources, field metadata and filter values
 * through the add-in's own fetchers. Before signing in, each test picks its method with UseMethod,
 * which saves it as a CredentialStore secret next to the pod and site name set in the constructor.
 * Private fields and methods are reached by reflection. Forms are built with the WinForms
 * synchronization context turned off so their awaits can complete without a message loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TabWeaver;
using Xunit;

namespace TabWeaver.Tests
{
    /// <summary>
    /// Sign-in, credentials pages and data reads against the Tableau Cloud stand-in, which
    /// stubs/tableau/start.sh must have started (pod 10ax, site "weaverlab"). Expected values come
    /// from the stand-in's data files.
    /// </summary>
    public class SignInTests
    {
        /// <summary>
        /// Read once from the site.json found by DataPath; the first token, user and data source in
        /// it are the ones every test signs in with or reads.
        /// </summary>
        private static readonly JObject Site = JObject.Parse(File.ReadAllText(DataPath("site.json")));
        private static readonly JObject Pat = (JObject)Site["personalAccessTokens"][0];
        private static readonly JObject User = (JObject)Site["users"][0];
        private static readonly JObject Orders = (JObject)Site["datasources"][0];

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with pod 10ax and the
        /// site's contentUrl saved as the site name.
        /// </summary>
        public SignInTests()
        {
            CredentialStore.SetSecret("tabweaver.tableau.cloudpod", "10ax");
            CredentialStore.SetSecret("tabweaver.tableau.sitename", (string)Site["site"]["contentUrl"]);
        }

        /// <summary>
        /// Walks up from the test binaries' folder until one contains stubs/tableau/data/site.json,
        /// so the data is found whatever output folder the tests are built into.
        /// </summary>
        internal static string DataPath(string file)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "tableau", "data", "site.json")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "tableau", "data", file);
        }

        /// <summary>
        /// Creates a form without installing the WinForms synchronization context on the test thread:
        /// with no message loop, awaits in the form's code would otherwise never resume.
        /// </summary>
        private static T NewForm<T>(Func<T> create)
        {
            // AutoInstall is static, so finally restores it even when the constructor throws, and
            // later forms install the context as usual.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            try { return create(); }
            finally { System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = true; }
        }

        private static void UseMethod(string method) => CredentialStore.SetSecret("tabweaver.tableau.authmethod", method);

        /// <summary>
        /// Uses its own HttpClient with the token in the X-Tableau-Auth header rather than the
        /// add-in's session, so the status shows whether the server itself still accepts that
        /// token.
        /// </summary>
        private static async Task<HttpStatusCode> ListDataSourcesStatus(string token)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("X-Tableau-Auth", token);
                var url = AuthorizationService.RestUrl("10ax", "sites/" + Site["site"]["id"] + "/datasources");
                return (await client.GetAsync(url)).StatusCode;
            }
        }

        [Fact]
        public async Task TokenSignInOpensSessionOnTheSiteAndSignOutEndsIt()
        {
            UseMethod("PAT");
            var result = await AuthorizationService.EnsureSignedInAsync((string)Pat["name"], (string)Pat["secret"]);
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal((string)Site["site"]["id"], AuthContext.SiteId);
            // Kept in a local because sign-out clears AuthContext.AuthToken, and the old token is
            // needed to check that the server has stopped accepting it.
            string token = AuthContext.AuthToken;
            Assert.Equal(HttpStatusCode.OK, await ListDataSourcesStatus(token));

            Assert.True((await AuthorizationService.TrySignOutAsync()).Success);
            Assert.Null(AuthContext.AuthToken);
            Assert.Equal(HttpStatusCode.Unauthorized, await ListDataSourcesStatus(token));
        }

        [Fact]
        public async Task PasswordSignInListsTheSitesDataSources()
        {
            UseMethod("UsernamePassword");
            var result = await AuthorizationService.EnsureSignedInAsync((string)User["name"], (string)User["password"]);
            Assert.True(result.Success, result.ErrorMessage);

            // The names from site.json are sorted before comparing, so the fetcher must return the
            // site's data sources ordered by name.
            var sources = await AuthorizationForm.GetDataSourcesAsync(AuthContext.AuthToken, AuthContext.SiteId);
            Assert.Equal(Site["datasources"].Select(d => (string)d["name"]).OrderBy(n => n), sources.Select(d => d.Name));
            Assert.True((await AuthorizationService.TrySignOutAsync()).Success);
        }

        [Fact]
        public async Task WrongSecretIsRefused()
        {
            UseMethod("PAT");
            var result = await AuthorizationService.EnsureSignedInAsync((string)Pat["name"], "not-the-secret");
            Assert.False(result.Success);
            // The error message carries the HTTP status, so a rejected secret shows up as 401.
            Assert.Contains("401", result.ErrorMessage);
        }

        [Fact]
        public async Task CredentialsGivenInTheSessionServeLaterSignInsWithoutSaving()
        {
            UseMethod("PAT");
            // Deleting the saved token means the second sign-in can succeed only with the name and
            // secret kept in memory from the first.
            CredentialStore.DeletePAT();
            Assert.True((await AuthorizationService.EnsureSignedInAsync((string)Pat["name"], (string)Pat["secret"])).Success);
            await AuthorizationService.TrySignOutAsync();

            var again = await AuthorizationService.EnsureSignedInAsync();
            Assert.True(again.Success, again.ErrorMessage);
            await AuthorizationService.TrySignOutAsync();
        }

        [Fact]
        public async Task WithNoCredentialsGivenTheSavedOnesOfTheSavedMethodSignIn()
        {
            UseMethod("UsernamePassword");
            CredentialStore.SaveCredentials((string)User["name"], (string)User["password"]);
            // Clearing the private _sessionName makes the service forget credentials given earlier
            // in the session, so this sign-in must fall back to the saved username and password.
            typeof(AuthorizationService).GetField("_sessionName", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

            var result = await AuthorizationService.EnsureSignedInAsync();
            Assert.True(result.Success, result.ErrorMessage);
            await AuthorizationService.TrySignOutAsync();
            CredentialStore.DeleteCredentials();
        }

        [Fact]
        public void CredentialPagesOpenEmptyOverSavedCredentialsTheyCannotRead()
        {
            // Each tuple names the private CredentialStore field holding a credential file's path,
            // a factory for the page that reads that file, and the text box that would show the
            // secret.
            foreach (var (file, create, box) in new (string, Func<System.Windows.Forms.Form>, string)[]
            {
                ("patFilePath", () => new EnterPATForm(), "txtToken"),
                ("credFilePath", () => new EnterUsernamePasswordForm(), "txtPassword"),
            })
            {
                var path = (string)typeof(CredentialStore).GetField(file, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Writes 64 zero bytes as the credential file, which the page then fails to read;
                // finally deletes it again.
                File.WriteAllBytes(path, new byte[64]);
                try
                {
                    var form = NewForm(create);
                    // OnLoad is protected, so it is invoked by reflection to run the page's
                    // loading of saved credentials without showing the form.
                    typeof(System.Windows.Forms.Form).GetMethod("OnLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { EventArgs.Empty });
                    Assert.Equal("", form.Controls.Find(box, true).Single().Text);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Addresses on online.tableau.com that name a site give pod and site, with or without a
        /// scheme or "#"; an address with no site segment, or on another host, is refused.
        /// </summary>
        [Theory]
        [InlineData("10ay.online.tableau.com/#/site/MySite/home", "10ay", "MySite")]
        [InlineData("http://prod-useast-a.online.tableau.com/site/Finance/views/x", "prod-useast-a", "Finance")]
        [InlineData("https://10ax.online.tableau.com/#/home", null, null)]
        [InlineData("https://tableau.example.com/#/site/MySite", null, null)]
        public void SiteAddressGivesPodAndSite(string address, string pod, string site)
        {
            var form = NewForm(() => new SetCredentialsForm());
            var parse = typeof(SetCredentialsForm).GetMethod("TryParseSiteAddress", BindingFlags.Instance | BindingFlags.NonPublic);
            // The three null slots receive the out parameters: the pod, the site and a base
            // address that must start with the pod's https host.
            var args = new object[] { address, null, null, null };
            bool ok = (bool)parse.Invoke(form, args);
            Assert.Equal(pod != null, ok);
            if (!ok) return;
            Assert.Equal((pod, site), ((string)args[1], (string)args[2]));
            Assert.StartsWith("https://" + pod + ".online.tableau.com/", (string)args[3]);
        }

        [Fact]
        public async Task FieldMetadataIsReadIntoFieldRecords()
        {
            UseMethod("PAT");
            Assert.True((await AuthorizationService.EnsureSignedInAsync((string)Pat["name"], (string)Pat["secret"])).Success);
            var fields = await DataSourceMetadataFetcher.GetFieldsFromDataSourceViaHttp(AuthContext.AuthToken, AuthContext.SiteId, (string)Orders["id"]);
            await AuthorizationService.TrySignOutAsync();

            // The data source's own file lists every column, so the field count and the Sales
            // entry's four properties must match what the fetcher built.
            var columns = JObject.Parse(File.ReadAllText(DataPath((string)Orders["file"])))["columns"];
            Assert.Equal(columns.Count(), fields.Count);
            var sales = fields.Single(f => f.FieldCaption == "Sales");
            var expected = columns.Single(c => (string)c["fieldCaption"] == "Sales");
            Assert.Equal(((string)expected["fieldName"], (string)expected["dataType"], (string)expected["defaultAggregation"], (string)expected["logicalTableId"]),
                         (sales.FieldName, sales.DataType, sales.DefaultAggregation, sales.LogicalTableId));

            // A saved field the server no longer lists is appended once; a listed one is not repeated.
            var saved = new List<QueryBuilderForm.QueryField>
            {
                new QueryBuilderForm.QueryField { fieldCaption = "Sales" },
                new QueryBuilderForm.QueryField { fieldCaption = "Old Margin", meta = { ["FieldName"] = "old_margin", ["DataType"] = "REAL" } }
            };
            DataSourceMetadataFetcher.AddMissingFieldsFromXml(fields, saved);
            Assert.Equal(columns.Count() + 1, fields.Count);
            // The appended field takes its name and data type from the saved field's meta entries
            // and its caption from fieldCaption.
            Assert.Equal(("old_margin", "Old Margin", "REAL"), (fields.Last().FieldName, fields.Last().FieldCaption, fields.Last().DataType));
        }

        [Fact]
        public async Task FilterListValuesComeFromTheServer()
        {
            UseMethod("PAT");
            Assert.True((await AuthorizationService.EnsureSignedInAsync((string)Pat["name"], (string)Pat["secret"])).Success);

            var form = NewForm(() => new FilterListForm((string)Orders["id"], "Region", embedMode: true));
            var load = typeof(FilterListForm).GetMethod("LoadValuesAsync", BindingFlags.Instance | BindingFlags.NonPublic);
            // LoadValuesAsync is private and asynchronous, so the Task returned by Invoke is
            // awaited to wait until the values have loaded.
            await (Task)load.Invoke(form, new object[] { 0 });
            await AuthorizationService.TrySignOutAsync();

            var table = JObject.Parse(File.ReadAllText(DataPath((string)Orders["file"])));
            int region = table["columns"].ToList().FindIndex(c => (string)c["fieldCaption"] == "Region");
            // The expected list holds the distinct Region cells of the data file in ordinal order,
            // and allValues must match it exactly, order included.
            var expected = table["rows"].Select(r => (string)r[region]).Distinct().OrderBy(v => v, StringComparer.Ordinal).ToList();
            var values = (List<string>)typeof(FilterListForm).GetField("allValues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            Assert.Equal(expected, values);
        }
    }
}
