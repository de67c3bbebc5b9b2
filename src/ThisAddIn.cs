using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TabWeaver.Properties;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver
{
    public partial class ThisAddIn
    {
        // Wide enough for the 318-pixel pages plus a vertical scrollbar.
        private const int TaskPaneWidth = 360;

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // One pane serves every page; it stays hidden until a command shows a page in it.
            var host = new TaskPaneHostControl();
            var taskPane = CustomTaskPanes.Add(host, "TabWeaver");
            taskPane.Width = TaskPaneWidth;
            taskPane.Visible = false;
            TaskPaneController.Initialize(taskPane, host, Application.ActiveWorkbook);

            Application.WorkbookActivate += Application_WorkbookActivate;
            Application.WorkbookOpen += Application_WorkbookOpen;

            if (Settings.Default.CheckUpdatesOnStartup)
            {
                // Not awaited: the check tells the user itself, and startup is not held up by it.
                _ = UpdateEnforcer.EnsureUpdateAllowedAsync();
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Application.WorkbookActivate -= Application_WorkbookActivate;
            Application.WorkbookOpen -= Application_WorkbookOpen;
        }

        private void Application_WorkbookActivate(Excel.Workbook workbook)
        {
            TaskPaneController.Instance?.UpdateWorkbook(workbook);
        }

        private async void Application_WorkbookOpen(Excel.Workbook workbook)
        {
            TaskPaneController.Instance?.UpdateWorkbook(workbook);
            await RefreshOnOpenAsync(workbook);
        }

        /// <summary>
        /// Refreshes the stored queries marked Refresh on open that the licence permits; what is
        /// skipped or fails is told in a message, as Refresh All does.
        /// </summary>
        private static async Task RefreshOnOpenAsync(Excel.Workbook workbook)
        {
            List<QueryBuilderForm.QueryDefinition> allQueries;
            try
            {
                allQueries = WorkbookConfigXml.LoadAllQueries(workbook);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to load queries for refresh on open:\n" + ex.Message,
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // A workbook without marked queries is opened silently, without a licence check.
            if (allQueries == null || !allQueries.Any(q => q != null && q.RefreshOnOpen))
            {
                return;
            }

            var status = await LicenseManager.EnsureStatusAsync(forceRefresh: false);
            var queries = SelectRefreshOnOpenQueries(allQueries, LicenseManager.GetCapabilities(status), out var skippedSummaries);

            if (skippedSummaries.Count > 0)
            {
                MessageBox.Show(
                    "Some queries were not refreshed on open due to license restrictions:\n\n" +
                    string.Join("\n", skippedSummaries),
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            if (queries.Count == 0)
            {
                return;
            }

            var result = await QueryRefreshCoordinator.RefreshQueriesAsync(workbook, queries);

            if (result.HasAuthorizationError)
            {
                MessageBox.Show(
                    "Failed to sign in before refreshing queries on open:\n" + result.AuthorizationError,
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            if (result.HasQueryErrors)
            {
                MessageBox.Show(
                    "One or more queries failed to refresh on open:\n\n" +
                    string.Join("\n", result.QueryErrors),
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            if (result.HasSignOutError)
            {
                MessageBox.Show(
                    "Queries refreshed, but signing out failed:\n" + result.SignOutError,
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The queries marked Refresh on open that the capabilities permit; refused ones add a
        /// "name: reason" line to skipped, unmarked ones are left out silently.
        /// </summary>
        internal static List<QueryBuilderForm.QueryDefinition> SelectRefreshOnOpenQueries(
            IEnumerable<QueryBuilderForm.QueryDefinition> queries,
            LicenseCapabilities capabilities,
            out List<string> skipped)
        {
            return QueryLicenseUtility.FilterQueriesForAction(
                queries.Where(q => q != null && q.RefreshOnOpen),
                capabilities,
                LicenseManager.GetMachineFingerprint(),
                QueryLicenseAction.RefreshOnOpen,
                out skipped);
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
