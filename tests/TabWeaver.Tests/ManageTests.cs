/*
 * Drives the Manage page (ManageQueriesForm) and QueryRefreshCoordinator end to end on a fresh
 * active workbook and the Tableau service the tests reach. It checks what rename, duplicate,
 * delete and refresh leave in the stored definitions, the workbook queries, their connections and
 * pivot caches. Saved prepares each query the way the builder's Continue would. ClickOnRow shows
 * the page on the single Ui thread, selects a row, fires a button or the Delete key, and returns
 * the message-box texts that Ui collected. The refresh tests call the coordinator directly after
 * SaveCredentials has stored the site settings and a password.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TabWeaver.PowerQuery;
using Xunit;
using Def = TabWeaver.QueryBuilderForm.QueryDefinition;
using Excel = Microsoft.Office.Interop.Excel;

// The tests share the add-in's static state (active workbook, sign-in session, saved credentials,
// licence cache), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TabWeaver.Tests
{
    /// <summary>
    /// Manage and Refresh on the Excel stand-in and the Tableau stand-in (stubs/tableau/start.sh
    /// must have started it). The licence stand-in always refuses, so the page's actions begin
    /// behind its check: the page's capabilities are set to allow them.
    /// </summary>
    public class ManageTests
    {
        /// <summary>
        /// Covers instance and static non-public members alike, so one set of flags reaches both
        /// the static _sessionName and instance fields such as dgvQueries.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
        /// <summary>
        /// The first user in site.json supplies the user name for sign-in. Its password gives the
        /// successful sign-ins, and any other password gives a refused one.
        /// </summary>
        private static readonly JObject User = (JObject)JObject.Parse(File.ReadAllText(SignInTests.DataPath("site.json")))["users"][0];

        /// <summary>
        /// xUnit builds a new instance for every test, so the kept licence key is cleared before
        /// each one.
        /// </summary>
        public ManageTests()
        {
            // The page checks the licence as it loads its list: with no key kept, that answers at
            // once, whatever key an earlier run of the add-in left on this machine.
            LicenseManager.SaveLicenseKey(null);
        }

        /// <summary>Saved the way the builder's Continue saves: definition, M, workbook query, load.</summary>
        private static Def Saved(Excel.Workbook workbook, string name, QueryType type, LoadToOption loadTo)
        {
            // Fills in what the M builder and loader need: cloud pod, API version and one selected
            // field, Region, which the duplicate test later reads back.
            var def = StandIn.NewDefinition(name);
            def.QueryType = type;
            def.LoadTo = loadTo;
            def.TableauCloudPod = "10ax";
            def.TableauVQAPIVersion = "v1";
            def.SelectedFields.Add(new QueryBuilderForm.QueryField { fieldCaption = "Region" });
            // The definition is stored first so that WorkbookConfigXml can find it by Id when the
            // page or the coordinator looks it up.
            StandIn.Save(def);
            // The M is built with the literal token 'token-at-save', which the refresh tests
            // search for to tell whether a query was rebuilt. The returned query name (for example
            // 'TW Regions') is reused below.
            string excelName = PowerQueryManager.UpsertPowerQuery(workbook, def, QueryBuilderForm.BuildPowerQueryMScript(def, "token-at-save")).Name;
            // The list object and the pivot table are named after the Excel query, and a
            // PivotTable load creates the one pivot that Pivot later finds.
            PowerQueryLoader.LoadQueryTo(workbook, excelName, loadTo, listObjectName: excelName, pivotTableName: excelName);
            return def;
        }

        /// <summary>
        /// Returns the query with exactly this name, or null when none has it; the tests use null
        /// to show a query is gone. SingleOrDefault throws if two queries share the name.
        /// </summary>
        private static dynamic Query(Excel.Workbook workbook, string name) =>
            ((IEnumerable)((dynamic)workbook).Queries).Cast<dynamic>().SingleOrDefault(q => (string)q.Name == name);

        /// <summary>
        /// Gathers pivot tables from every sheet and demands exactly one, so it only suits
        /// workbooks with a single PivotTable load.
        /// </summary>
        private static Excel.PivotTable Pivot(Excel.Workbook workbook) =>
            workbook.Worksheets.Cast<Excel.Worksheet>().SelectMany(ws => ((Excel.PivotTables)ws.PivotTables(Type.Missing)).Cast<Excel.PivotTable>()).Single();

        /// <summary>
        /// Stores pod, site, auth method and the first user's name with the given password, which
        /// the coordinator's sign-in reads. A wrong password here makes that sign-in fail.
        /// </summary>
        private static void SaveCredentials(string password)
        {
            CredentialStore.SetSecret("tabweaver.tableau.cloudpod", "10ax");
            CredentialStore.SetSecret("tabweaver.tableau.sitename", "weaverlab");
            CredentialStore.SetSecret("tabweaver.tableau.authmethod", "UsernamePassword");
            CredentialStore.SaveCredentials((string)User["name"], password);
            // Credentials given earlier in this session would be used before the saved ones.
            typeof(AuthorizationService).GetField("_sessionName", Private).SetValue(null, null);
        }

        /// <summary>
        /// One UI thread with a message loop for every page shown here. Mono's
        /// WindowsFormsSynchronizationContext posts to the first thread that used WinForms, so
        /// awaits here resume through this thread's own context. Message boxes (Mono's own forms) are answered OK and their texts collected, and
        /// the rename box gets RenameTo, so no dialog blocks a test.
        /// </summary>
        private static class Ui
        {
            /// <summary>
            /// The static initializer starts the thread on first use of Ui and blocks until the
            /// control exists, so every later BeginInvoke has a window handle to marshal to.
            /// </summary>
            private static readonly Control Marshal = Start();
            /// <summary>
            /// Texts of the answered message boxes, in order. ClickOnRow clears the list first and
            /// appends its own 'selected:' line last.
            /// </summary>
            internal static readonly List<string> Told = new List<string>();
            /// <summary>
            /// Text typed into the next rename box; null when a test expects no rename.
            /// </summary>
            internal static string RenameTo;

            private static Control Start()
            {
                // marshal is assigned on the new thread; ready.Wait keeps Start from returning it
                // before that thread has created it and started the timer.
                Control marshal = null;
                var ready = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    marshal = new Control();
                    // CreateControl forces the window handle, which BeginInvoke requires.
                    marshal.CreateControl();
                    // A WinForms timer ticks through this thread's message loop, and modal dialogs
                    // keep that loop pumping. The tick therefore still fires while a handler is
                    // blocked in ShowDialog, and it can answer the dialog.
                    var timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += (s, e) => AnswerDialogs();
                    timer.Start();
                    // Signalled before Application.Run, which does not return. IsBackground lets
                    // the process exit with this thread still looping.
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                // WinForms dialogs and drag-and-drop expect a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
                return marshal;
            }

            private static void AnswerDialogs()
            {
                // ToList snapshots the open forms so the loop is not enumerating
                // Application.OpenForms while dialogs close.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    // Dialogs are recognised by type name, and their private fields are read by
                    // name through reflection.
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        Told.Add((string)open.GetType().GetField("msgbox_text", Private).GetValue(open));
                        // Setting DialogResult on a modal form ends its ShowDialog, so the code
                        // that showed the box continues as if OK had been pressed.
                        open.DialogResult = DialogResult.OK;
                    }
                    else if (open.GetType().Name == "InputBox")
                    {
                        ((TextBox)open.GetType().GetField("txt", Private).GetValue(open)).Text = RenameTo;
                        ((Button)open.GetType().GetField("ok", Private).GetValue(open)).PerformClick();
                    }
                }
            }

            /// <summary>
            /// Sends every posted continuation to the Marshal thread, so an await started there
            /// resumes there.
            /// </summary>
            private sealed class Context : SynchronizationContext
            {
                public override void Post(SendOrPostCallback d, object state) => Marshal.BeginInvoke(d, state);
            }

            /// <summary>
            /// Starts body on the UI thread and blocks the test thread until body finishes, throws,
            /// or 60 seconds pass.
            /// </summary>
            internal static void Run(Func<Task> body)
            {
                var done = new TaskCompletionSource<bool>();
                Marshal.BeginInvoke(new Action(async () =>
                {
                    // The lambda is async void, so the catch is what carries an assertion failed
                    // on the UI thread back into done, and from there into the test.
                    try { await body(); done.SetResult(true); }
                    catch (Exception ex) { done.SetException(ex); }
                }));
                // Wait rethrows a failure from body inside an AggregateException. A false return
                // means the 60 seconds ran out.
                Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "The Manage page did not finish.");
            }

            /// <summary>Waits on this thread's context; showing a form installs Mono's again.</summary>
            internal static Task Pause(int milliseconds)
            {
                // The await captures whatever context is current, so installing Context here makes
                // the delay's continuation come back through Context.Post onto the Marshal thread.
                SynchronizationContext.SetSynchronizationContext(new Context());
                return Task.Delay(milliseconds);
            }
        }

        /// <summary>
        /// Shows the page, selects the named row once the list has loaded and clicks the button
        /// (or presses the Delete key when none is named) with the capabilities given, else all
        /// edits allowed; returns what was told, then the rows selected afterwards.
        /// </summary>
        private static List<string> ClickOnRow(string rowName, string button, string renameTo = null, LicenseCapabilities capabilities = null)
        {
            // Told is shared static state; clearing it keeps texts from an earlier test out of
            // this result.
            Ui.Told.Clear();
            Ui.RenameTo = renameTo;
            // The form and its grid are created and touched only on the UI thread.
            Ui.Run(async () =>
            {
                var form = new ManageQueriesForm();
                form.Show();
                try
                {
                    var grid = (DataGridView)typeof(ManageQueriesForm).GetField("dgvQueries", Private).GetValue(form);
                    // Polls every 50 ms, up to 100 times (about 5 seconds), until the list shows a
                    // row. If no row ever appears, the Single below throws.
                    for (int i = 0; i < 100 && grid.Rows.Count == 0; i++) await Ui.Pause(50);
                    // Set after the list has loaded, because loading runs the licence check, which
                    // would otherwise overwrite these capabilities.
                    typeof(ManageQueriesForm).GetField("_licenseCapabilities", Private)
                        .SetValue(form, capabilities ?? new LicenseCapabilities { AllowManageEdits = true, AllowRefreshAll = true });
                    // Single fails the test if the row is missing or listed twice.
                    var row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["colQueryName"].Value == rowName);
                    grid.ClearSelection();
                    // Assigning CurrentCell can change the selection, so the row is selected
                    // explicitly afterwards.
                    grid.CurrentCell = row.Cells["colQueryName"];
                    row.Selected = true;
                    // With no button named, the grid's protected OnKeyDown is invoked by
                    // reflection, so the grid's KeyDown handlers run as for a real Delete key.
                    if (button == null)
                        typeof(Control).GetMethod("OnKeyDown", Private).Invoke(grid, new object[] { new KeyEventArgs(Keys.Delete) });
                    else
                        ((Button)typeof(ManageQueriesForm).GetField(button, Private).GetValue(form)).PerformClick();
                    // Half a second lets the action, its dialogs (answered by the timer) and any
                    // reload of the list finish before the selection is read.
                    await Ui.Pause(500);
                    var selected = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["colQueryName"].Value);
                    // An empty selection leaves just 'selected: ', which the delete test expects.
                    Ui.Told.Add("selected: " + string.Join(",", selected));
                }
                finally
                {
                    // Closing in finally keeps a failed assertion from leaving the form open on
                    // the shared UI thread.
                    form.Close();
                }
            });
            // A copy is returned because the next call clears Told.
            return Ui.Told.ToList();
        }

        [Fact]
        public void Rename_changes_the_stored_name_the_workbook_query_its_connection_and_the_pivot_source()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var list = Saved(workbook, "Regions", QueryType.List, LoadToOption.PivotTable);

            // The timer types 'Regions West' into the rename box and confirms it.
            var told = ClickOnRow("Regions", "btnRename", renameTo: "Regions West");

            Assert.Equal(new[] { "selected: Regions West" }, told);
            // The stored definition keeps its Id; only its name changes.
            Assert.Equal("Regions West", WorkbookConfigXml.LoadAllQueries(workbook).Single(q => q.Id == list.Id).QueryName);
            Assert.Null(Query(workbook, "TW Regions"));
            // The renamed query still starts with the same Id marker, so the existing query was
            // renamed rather than a new one created.
            Assert.StartsWith("// TabWeaver-Id: " + list.Id, (string)Query(workbook, "TW Regions West").Formula);
            // Single: the old connection must not remain beside the new one.
            var connection = workbook.Connections.Cast<Excel.WorkbookConnection>().Single();
            Assert.Equal("Query - TW Regions West", connection.Name);
            Assert.Contains("Location=TW Regions West;", (string)connection.OLEDBConnection.Connection);
            Assert.Equal("SELECT * FROM [TW Regions West]", (string)connection.OLEDBConnection.CommandText);
            // The pivot cache must also name the new query, or the pivot would lose its source.
            Assert.Contains("Location=TW Regions West;", (string)Pivot(workbook).PivotCache().Connection);
        }

        [Fact]
        public void Duplicate_stores_a_selected_copy_under_a_new_id_and_name()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var list = Saved(workbook, "Regions", QueryType.List, LoadToOption.PivotTable);

            var told = ClickOnRow("Regions", "btnDuplicate");

            // The copy is named after the original plus ' (Copy)' and becomes the selected row.
            Assert.Equal(new[] { "selected: Regions (Copy)" }, told);
            var stored = WorkbookConfigXml.LoadAllQueries(workbook);
            // The copy is stored after the original, so index 1 below is the copy.
            Assert.Equal(new[] { "Regions", "Regions (Copy)" }, stored.Select(q => q.QueryName));
            var copy = stored[1];
            // A fresh Id keeps the copy separate from the original; its type and fields are
            // carried over.
            Assert.NotEqual(list.Id, copy.Id);
            Assert.Equal(QueryType.List, copy.QueryType);
            Assert.Equal("Region", copy.SelectedFields.Single().fieldCaption);
        }

        [Fact]
        public void Delete_after_confirming_removes_the_workbook_query_and_the_definition_and_saves()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var table = Saved(workbook, "Orders", QueryType.Table, LoadToOption.Table);
            var list = Saved(workbook, "Regions", QueryType.List, LoadToOption.PivotTable);
            // A unique temp path keeps runs from clashing; the file is reopened below.
            string path = Path.Combine(Path.GetTempPath(), "ManageTests-" + Guid.NewGuid().ToString("N") + ".xml");
            // SaveAs gives the workbook a path, so the delete's save writes to a file this test
            // can read back.
            workbook.SaveAs(path);
            try
            {
                var told = ClickOnRow("Orders", "btnDelete");

                // The confirmation box is answered OK by the timer, and no row is selected
                // afterwards.
                Assert.Equal(new[] { "Delete query 'Orders'?\nThis cannot be undone.", "selected: " }, told);
                Assert.Null(Query(workbook, "TW Orders"));
                Assert.NotNull(Query(workbook, "TW Regions"));
                Assert.Null(WorkbookConfigXml.LoadQueryJsonById(table.Id));
                // A separate Application opens the file from disk, so these asserts check what was
                // saved rather than the workbook in memory.
                var onDisk = new Excel.Application().Workbooks.Open(path);
                Assert.Equal(new[] { "TW Regions" }, ((IEnumerable)((dynamic)onDisk).Queries).Cast<dynamic>().Select(q => (string)q.Name));
                Assert.Equal(new[] { list.Id }, WorkbookConfigXml.LoadAllQueries(onDisk).Select(q => q.Id));
            }
            finally
            {
                // finally removes the file even when an assertion fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void Delete_key_without_edit_rights_is_refused_and_keeps_the_query()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var table = Saved(workbook, "Orders", QueryType.Table, LoadToOption.Table);

            // Only AllowManageEdits is given, and it is false, so the Delete key meets the page's
            // licence check.
            var told = ClickOnRow("Orders", null, capabilities: new LicenseCapabilities { AllowManageEdits = false });

            // The refusal message is shown, and the row stays selected.
            Assert.Equal(new[] { "Editing this query is not available for the current license.", "selected: Orders" }, told);
            Assert.NotNull(Query(workbook, "TW Orders"));
            Assert.NotNull(WorkbookConfigXml.LoadQueryJsonById(table.Id));
        }

        [Fact]
        public async Task Refresh_signs_in_rebuilds_each_query_with_the_session_token_refreshes_its_artifacts_and_signs_out()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var table = Saved(workbook, "Orders", QueryType.Table, LoadToOption.Table);
            var list = Saved(workbook, "Regions", QueryType.List, LoadToOption.PivotTable);
            // The connections are captured before the refresh so their RefreshCount can be
            // compared one for one afterwards.
            var connections = workbook.Connections.Cast<Excel.WorkbookConnection>().ToList();
            var before = connections.Select(c => c.RefreshCount).ToList();
            int pivotBefore = Pivot(workbook).RefreshCount;
            SaveCredentials((string)User["password"]);

            var result = await QueryRefreshCoordinator.RefreshQueriesAsync(workbook, WorkbookConfigXml.LoadAllQueries(workbook));

            // The failure message joins the authorization, query and sign-out errors, so a failing
            // run shows which stage broke.
            Assert.True(result.Success, result.AuthorizationError + string.Join("\n", result.QueryErrors) + result.SignOutError);
            // A null token after the call shows the coordinator signed out once it finished.
            Assert.Null(AuthContext.AuthToken);
            foreach (var name in new[] { "TW Orders", "TW Regions" })
            {
                string formula = Query(workbook, name).Formula;
                Assert.DoesNotContain("token-at-save", formula);
                // The rebuilt M carries a non-empty X-Tableau-Auth value in place of the save-time
                // token.
                Assert.Matches("#\"X-Tableau-Auth\" = \"[^\"]+\"", formula);
            }
            // Each connection refreshed exactly once. For example, counts of 1 and 3 before must
            // become 2 and 4.
            Assert.Equal(before.Select(n => n + 1), connections.Select(c => c.RefreshCount));
            // The pivot's cache is refreshed once as well.
            Assert.Equal(pivotBefore + 1, Pivot(workbook).RefreshCount);
        }

        [Fact]
        public async Task Coordinator_stops_at_a_failed_sign_in_and_otherwise_reports_the_query_that_fails_and_refreshes_the_rest()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var table = Saved(workbook, "Orders", QueryType.Table, LoadToOption.Table);
            // ghost is never saved, so the coordinator has no stored query with its Id.
            var ghost = StandIn.NewDefinition("Ghost");
            SaveCredentials("not-the-password");

            // ghost comes before table, so the second run shows that a missing query does not stop
            // the ones after it.
            var refused = await QueryRefreshCoordinator.RefreshQueriesAsync(workbook, new[] { ghost, table });

            // A refused sign-in yields an error containing 401 and no per-query errors, because no
            // query is attempted.
            Assert.Contains("401", refused.AuthorizationError);
            Assert.Empty(refused.QueryErrors);
            // The Orders M still holds the save-time token, so nothing was rebuilt.
            Assert.Contains("token-at-save", (string)Query(workbook, "TW Orders").Formula);

            SaveCredentials((string)User["password"]);
            var result = await QueryRefreshCoordinator.RefreshQueriesAsync(workbook, new[] { ghost, table });

            Assert.False(result.HasAuthorizationError);
            Assert.False(result.HasSignOutError);
            // The missing definition is reported by its name and Id as the only query error.
            Assert.Equal("Ghost: No stored query found with Id '" + ghost.Id + "'.", result.QueryErrors.Single());
            Assert.DoesNotContain("token-at-save", (string)Query(workbook, "TW Orders").Formula);
            // The count is exact, so an extra or missing refresh of Orders in either run fails
            // here.
            Assert.Equal(2, workbook.Connections.Cast<Excel.WorkbookConnection>().Single(c => c.Name == "Query - TW Orders").RefreshCount);
        }
    }
}
