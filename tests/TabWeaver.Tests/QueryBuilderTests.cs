/*
 * Runs the query builder through the add-in as the host would. StartAddIn starts ThisAddIn on a
 * new Excel application and hosts each task pane in a plain window. OpenBuilder pushes the form
 * through TaskPaneController and pumps messages until the fields arrive from Tableau. Helpers then
 * tick fields, set aggregations and rename cells as the UI would, and Continue clicks the button
 * and waits for the pane to close. Each test then reads back the stored definition, the single
 * workbook query through QueryFor, and the sheets, tables, pivots and model tables the load
 * created.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TabWeaver;
using Xunit;
using Def = TabWeaver.QueryBuilderForm.QueryDefinition;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver.Tests
{
    /// <summary>
    /// The query builder as the program opens it: the add-in started on a stand-in Excel, the form
    /// pushed onto its task pane, fields read from the Tableau stand-in (stubs/tableau/start.sh must
    /// have started it), Continue saving into the workbook. The licence is never fetched here, so
    /// no licence rule applies (the licence stand-in refuses every key).
    /// </summary>
    public class QueryBuilderTests
    {
        /// <summary>
        /// Read once for the class; the first data source's id is the one the builder opens.
        /// </summary>
        private static readonly JObject Site = JObject.Parse(File.ReadAllText(SignInTests.DataPath("site.json")));
        private static readonly string Orders = (string)Site["datasources"][0]["id"];

        /// <summary>
        /// Runs before every test and stores the site settings and the first user's credentials,
        /// which the builder uses to sign in and read fields.
        /// </summary>
        public QueryBuilderTests()
        {
            var user = Site["users"][0];
            CredentialStore.SetSecret("tabweaver.tableau.cloudpod", "10ax");
            CredentialStore.SetSecret("tabweaver.tableau.sitename", (string)Site["site"]["contentUrl"]);
            CredentialStore.SetSecret("tabweaver.tableau.authmethod", "UsernamePassword");
            CredentialStore.SaveCredentials((string)user["name"], (string)user["password"]);
            // The form is opened directly, before any licence check of this session has run (the
            // licence stand-in refuses every key, and a refused licence allows no edits).
            foreach (var name in new[] { "_cachedStatus", "_cachedCapabilities" })
                typeof(LicenseManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void Table_is_saved_to_the_workbook_and_loaded_to_a_new_sheet_and_the_data_model()
        {
            UiThread.Run(() =>
            {
                var wb = StartAddIn();
                var form = OpenBuilder(Orders, null, QueryType.Table);
                Tick(form, "Region");
                Tick(form, "Sales");
                // Row 1 is Sales, ticked second; the selected-fields grid keeps the order of the
                // ticks.
                SetAggregation(form, 1, "SUM");
                Rename(form, 1, "Revenue");

                var name = Find<TextBox>(form, "txtQueryName");
                var btnContinue = Find<Button>(form, "btnContinue");
                // A '/' in the name keeps Continue disabled, and a name without one enables it.
                name.Text = "Sales/Region";
                Assert.False(btnContinue.Enabled);
                name.Text = "Sales by Region";
                Assert.True(btnContinue.Enabled);
                Find<CheckBox>(form, "chkAddToDataModel").Checked = true;

                Continue(form);

                // Single: Continue stores exactly one definition.
                var def = WorkbookConfigXml.LoadAllQueries(wb).Single();
                Assert.Equal("Sales by Region", def.QueryName);
                Assert.Equal(Orders, def.DataSourceLuid);
                Assert.Equal(new[] { "Region", "Sales" }, def.SelectedFields.Select(f => f.fieldCaption));
                Assert.Equal("SUM", def.SelectedFields[1].function);
                Assert.Equal("Revenue", def.SelectedFields[1].fieldAlias);
                var query = QueryFor(wb, def);
                Assert.Equal("TW Sales by Region", query.Name);

                // A table load goes to a new sheet, found as the one not named Sheet1.
                var sheet = wb.Worksheets.Cast<Excel.Worksheet>().Single(ws => ws.Name != "Sheet1");
                var table = sheet.ListObjects.Cast<Excel.ListObject>().Single();
                Assert.Equal("$A$1", TopLeft(table));
                Assert.Contains("Location=TW Sales by Region", (string)table.QueryTable.Connection);
                var inModel = wb.Model.ModelTables.Cast<Excel.ModelTable>().Single().SourceWorkbookConnection;
                Assert.Contains("Location=TW Sales by Region", (string)inModel.OLEDBConnection.Connection);
            });
        }

        [Fact]
        public void List_keeps_one_field_and_loads_to_a_pivot_chart()
        {
            UiThread.Run(() =>
            {
                var wb = StartAddIn();
                var form = OpenBuilder(Orders, null, QueryType.List);
                Tick(form, "Region");
                Tick(form, "Category");
                // A List keeps one field, so ticking Category replaces Region.
                Assert.Equal(new[] { "Category" }, Selected(form).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                Find<TextBox>(form, "txtQueryName").Text = "Categories";
                Find<RadioButton>(form, "rdoLoadToPivotChart").Checked = true;

                Continue(form);

                var def = WorkbookConfigXml.LoadAllQueries(wb).Single();
                Assert.Equal(QueryType.List, def.QueryType);
                Assert.Equal(PowerQuery.LoadToOption.PivotChart, def.LoadTo);
                Assert.Equal("Category", def.SelectedFields.Single().fieldCaption);
                Assert.Equal("TW Categories", QueryFor(wb, def).Name);
                var sheet = wb.Worksheets.Cast<Excel.Worksheet>().Single(ws => ws.Name != "Sheet1");
                Assert.Equal(1, sheet.PivotTables().Count);
                Assert.Equal(1, sheet.ChartObjects().Count);
                // The model stays empty because chkAddToDataModel was not ticked.
                Assert.Empty(wb.Model.ModelTables);
            });
        }

        [Fact]
        public void Single_value_needs_an_aggregation_and_lands_in_the_chosen_cell()
        {
            UiThread.Run(() =>
            {
                var wb = StartAddIn();
                var form = OpenBuilder(Orders, null, QueryType.SingleValue);
                var btnContinue = Find<Button>(form, "btnContinue");
                // Editing is allowed (no licence rule applies here), and a single value stays aggregated.
                Assert.False(Find<CheckBox>(form, "chkAggResults").Enabled);
                Tick(form, "Sales");
                Find<TextBox>(form, "txtSingleValueCell").Text = "Sheet1!B2";
                Find<TextBox>(form, "txtQueryName").Text = "Total Sales";
                // Without an aggregation, Continue stays disabled even with a name and a cell.
                Assert.False(btnContinue.Enabled);
                SetAggregation(form, 0, "SUM");
                Find<TextBox>(form, "txtQueryName").Text = "Total Sales (all)";
                Assert.True(btnContinue.Enabled);

                Continue(form);

                var def = WorkbookConfigXml.LoadAllQueries(wb).Single();
                Assert.Equal(QueryType.SingleValue, def.QueryType);
                // 'Sheet1!B2' is split into the worksheet 'Sheet1' and the absolute address
                // '$B$2'.
                Assert.Equal("Sheet1", def.SingleValueWorksheetName);
                Assert.Equal("$B$2", def.SingleValueCellAddress);
                Assert.Equal("SUM", def.SelectedFields.Single().function);
                QueryFor(wb, def);
                // No sheet is added: the value lands on Sheet1, still the only sheet.
                var sheet = (Excel.Worksheet)wb.Worksheets.Cast<Excel.Worksheet>().Single();
                var table = sheet.ListObjects.Cast<Excel.ListObject>().Single();
                Assert.Equal("$B$2", TopLeft(table));
                // With no header row, the table's first cell, B2, holds the value itself.
                Assert.False(table.ShowHeaders);
            });
        }

        [Fact]
        public void Saved_query_opens_with_its_settings_and_saves_back_to_the_same_query()
        {
            UiThread.Run(() =>
            {
                var wb = StartAddIn();
                var def = StandIn.NewDefinition("Pipeline");
                def.DataSourceLuid = Orders;
                def.QueryType = QueryType.Table;
                def.AggregateResults = false;
                def.RefreshOnOpen = true;
                def.LoadTo = PowerQuery.LoadToOption.PivotTable;
                def.TableauCloudPod = "10ax";
                def.TableauVQAPIVersion = "v1";
                def.SelectedFields.Add(new QueryBuilderForm.QueryField { fieldCaption = "Region", function = "" });
                def.SelectedFields.Add(new QueryBuilderForm.QueryField { fieldCaption = "Sales", function = "SUM", fieldAlias = "Revenue" });
                var filter = new QueryBuilderForm.QueryFilter { filterType = "List", values = new System.Collections.Generic.List<object> { "Technology" } };
                filter.field["fieldCaption"] = "Category";
                def.Filters.Add(filter);
                StandIn.Save(def);

                // Manage opens a saved query without its data source id.
                var form = OpenBuilder(string.Empty, def.Id, QueryType.Table);
                var rows = Selected(form).Rows.Cast<DataGridViewRow>().ToList();
                Assert.Equal(new[] { "Region", "Revenue" }, rows.Select(r => (string)r.Cells[0].Value));
                // Cells[2] holds the aggregation, and Region's empty function stays empty.
                Assert.Equal(new[] { "", "SUM" }, rows.Select(r => (string)r.Cells[2].Value));
                var filterRow = Find<DataGridView>(form, "dgvFilters").Rows.Cast<DataGridViewRow>().Single();
                // Filter columns 0, 2 and 3 show the caption, the filter type and the values.
                Assert.Equal(new[] { "Category", "List", "Technology" }, new[] { 0, 2, 3 }.Select(i => (string)filterRow.Cells[i].Value));
                Assert.Equal("Pipeline", Find<TextBox>(form, "txtQueryName").Text);
                Assert.False(Find<CheckBox>(form, "chkAggResults").Checked);
                Assert.True(Find<CheckBox>(form, "chkRefreshOnOpen").Checked, "refresh on open");
                Assert.True(Find<RadioButton>(form, "rdoLoadToPivotTable").Checked, "pivot table");

                Continue(form);
                // Kept so the second save can be checked to reuse this same query.
                var first = QueryFor(wb, def);
                // Exactly one sheet holds a pivot, so saving with the same settings made one
                // pivot.
                Assert.Single(wb.Worksheets.Cast<Excel.Worksheet>().Where(ws => ws.PivotTables().Count == 1));

                // Reopening the same Id must update the stored definition and its query rather
                // than add new ones.
                form = OpenBuilder(string.Empty, def.Id, QueryType.Table);
                Find<TextBox>(form, "txtQueryName").Text = "Pipeline 2";
                Find<RadioButton>(form, "rdoLoadToConnectionOnly").Checked = true;
                Continue(form);

                var saved = WorkbookConfigXml.LoadAllQueries(wb).Single();
                Assert.Equal(def.Id, saved.Id);
                Assert.Equal(PowerQuery.LoadToOption.ConnectionOnly, saved.LoadTo);
                Assert.Equal("Technology", saved.Filters.Single().values.Single());
                // The same query is found again, now renamed, so no second query was created.
                Assert.Same(first, QueryFor(wb, saved));
                Assert.Equal("TW Pipeline 2", first.Name);
            });
        }

        [Fact]
        public void Selected_field_dropped_below_the_last_row_moves_to_the_end()
        {
            UiThread.Run(() =>
            {
                StartAddIn();
                var form = OpenBuilder(Orders, null, QueryType.Table);
                Tick(form, "Region");
                Tick(form, "Sales");
                var grid = Selected(form);
                // Five pixels above the bottom of the client area lies below the last row, where
                // HitTest finds no row (-1).
                var below = new System.Drawing.Point(10, grid.ClientSize.Height - 5);
                Assert.Equal(-1, grid.HitTest(below.X, below.Y).RowIndex);

                // What the grid's own drag carries: the row and its field.
                var data = new DataObject();
                data.SetData(typeof(FieldRecord[]), new[] { (FieldRecord)grid.Rows[0].Tag });
                data.SetData(typeof(DataGridViewRow), grid.Rows[0]);
                var screen = grid.PointToScreen(below);
                // OnDragDrop is invoked directly with screen coordinates, which DragEventArgs
                // carries.
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.None) });

                // Dropping below the last row moved Region after Sales.
                Assert.Equal(new[] { "Sales", "Region" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
            });
        }

        /// <summary>
        /// Processes pending window messages every 10 ms so the form's work on this thread can
        /// finish, and fails after 30 seconds.
        /// </summary>
        private static void PumpUntil(Func<bool> done, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "Timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Starts the add-in the way the host does, its task pane shown in a window (no ribbon).</summary>
        private static Excel.Workbook StartAddIn()
        {
            var app = new Excel.Application();
            var wb = app.Workbooks.Add();
            // ThisAddIn gets the Application from this container.
            var services = new ServiceContainer();
            services.AddService(typeof(Excel.Application), app);
            var factory = new Microsoft.Office.Tools.Excel.ApplicationFactory();
            // Each task pane the add-in adds is docked into a plain window, since there is no
            // Excel window to hold it.
            factory.CustomTaskPaneAdded += pane =>
            {
                var window = new Form { Width = 340, Height = 700 };
                pane.Control.Dock = DockStyle.Fill;
                window.Controls.Add(pane.Control);
                window.Show();
            };
            var addIn = new ThisAddIn(factory, services);
            addIn.Initialize();
            addIn.FinishInitialization();
            return wb;
        }

        /// <summary>Pushes the builder onto the task pane as AuthorizationForm and Manage do, and waits for its fields.</summary>
        private static QueryBuilderForm OpenBuilder(string dataSourceLuid, string editingQueryId, QueryType queryType)
        {
            QueryBuilderForm form = null;
            // The form is built inside NavigateTo's callback, so form stays null until the
            // controller runs it. PumpUntil waits for that and for dgvFields to fill.
            TaskPaneController.Instance.NavigateTo(() => form = new QueryBuilderForm(dataSourceLuid, editingQueryId, queryType));
            PumpUntil(() => form != null && Find<DataGridView>(form, "dgvFields").Rows.Count > 0, "the fields");
            return form;
        }

        /// <summary>
        /// Searches nested controls too; Single fails if the name is missing or repeated.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control =>
            (T)form.Controls.Find(name, true).Single();

        private static DataGridView Selected(Control form) => Find<DataGridView>(form, "dgvSelectedFields");

        /// <summary>Ticks a field's box in the available-fields grid, as a click does.</summary>
        private static void Tick(Control form, string caption)
        {
            var grid = Find<DataGridView>(form, "dgvFields");
            // Cells[2] holds the caption and Cells[0] the tick box, whose Value is set directly as
            // a click would.
            grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[2].Value == caption).Cells[0].Value = true;
        }

        /// <summary>What the aggregation item of the selected field's menu writes.</summary>
        private static void SetAggregation(Control form, int row, string function)
        {
            Selected(form).Rows[row].Cells["colSelectedAggregation"].Value = function;
        }

        /// <summary>Renames a selected field in its cell editor, as a double click starts it.</summary>
        private static void Rename(Control form, int row, string alias)
        {
            var grid = Selected(form);
            grid.CurrentCell = grid.Rows[row].Cells[0];
            // BeginEdit(true) selects the cell's text; the assert fails if the edit is refused,
            // for example on a read-only cell.
            Assert.True(grid.BeginEdit(true));
            grid.EditingControl.Text = alias;
            Assert.True(grid.EndEdit());
        }

        /// <summary>Clicks Continue and waits until the save closes the pane.</summary>
        private static void Continue(QueryBuilderForm form)
        {
            Find<Button>(form, "btnContinue").PerformClick();
            // Disposal of the form is the sign that the save finished and the pane closed.
            PumpUntil(() => form.IsDisposed, "the save to close the pane");
        }

        private static Excel.WorkbookQuery QueryFor(Excel.Workbook wb, Def def)
        {
            // Single: each test's workbook holds one query.
            var query = wb.Queries.Cast<Excel.WorkbookQuery>().Single();
            // The marker ties the query to the definition, and the data source id must appear as a
            // quoted string in the M.
            Assert.StartsWith("// TabWeaver-Id: " + def.Id + "\r\n", query.Formula);
            Assert.Contains("\"" + def.DataSourceLuid + "\"", query.Formula);
            return query;
        }

        private static string TopLeft(Excel.ListObject table) =>
            ((Excel.Range)table.Range.Cells[1, 1]).Address[true, true, Excel.XlReferenceStyle.xlA1];
    }
}
