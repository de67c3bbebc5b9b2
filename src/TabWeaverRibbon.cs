/*
 * Builds the behaviour behind the ribbon buttons and keeps the buttons in step with the current
 * license. On load, the ribbon subscribes to license changes, sets and caches its default
 * tooltips, and starts an asynchronous license check. Both that check and later change events flow
 * through ApplyLicenseState, which stores the capabilities in a field, enables or disables
 * buttons, and rewrites tooltips and the group label. Each click handler runs the update check
 * first and then its license checks. Only then does it open a form in the task pane or refresh the
 * workbook's queries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace TabWeaver
{
    public partial class TabWeaverRibbon
    {
        /// <summary>
        /// Added in front of the new-query tooltips when the license type matches "Enterprise
        /// Viewer" in UpdateNewQuerySuperTips.
        /// </summary>
        private const string FreeLicenseSuperTipPrefix = "Upgrade to Enable\n\n";

        /// <summary>
        /// Last capabilities applied; null until ApplyLicenseState runs, and a null value blocks
        /// nothing in the click handlers.
        /// </summary>
        private LicenseCapabilities _licenseCapabilities;
        /// <summary>
        /// Unprefixed tooltip texts, kept so each license change rebuilds tooltips from the base
        /// text instead of stacking prefixes.
        /// </summary>
        private string _newQuerySingleSuperTip;
        private string _newQueryListSuperTip;
        private string _newQueryTableSuperTip;

        private void TabWeaverRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            // Subscribing before the asynchronous check starts means any status change raised from
            // here on also reaches ApplyLicenseState.
            LicenseManager.StatusChanged += HandleLicenseChanged;
            LoadDefaultSuperTips();
            // Must follow LoadDefaultSuperTips so the cache holds the texts set there rather than
            // the earlier InitializeComponent texts.
            CacheDefaultSuperTips();
            // Not awaited, so Load returns at once; buttons keep their designer state until
            // ApplyLicenseState runs.
            _ = InitializeLicenseStateAsync();
        }

        private async void btnNewQueryTable_Click(object sender, RibbonControlEventArgs e)
        {
            if (!await UpdateEnforcer.EnsureUpdateAllowedAsync())
            {
                return;
            }

            // The comparison with false lets a null capabilities object pass, so queries are only
            // blocked once capabilities say so explicitly.
            if (_licenseCapabilities?.AllowNewQueries == false)
            {
                MessageBox.Show(
                    "Creating new queries is disabled for the current license.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            if (!await EnsureLicenseAvailableAsync())
            {
                return;
            }

            // Reached only after the update check, the capability check and the license status
            // check have all passed.
            LaunchAuthorization(QueryType.Table);
        }

        private async void btnNewQueryList_Click(object sender, RibbonControlEventArgs e)
        {
            if (!await UpdateEnforcer.EnsureUpdateAllowedAsync())
            {
                return;
            }

            if (_licenseCapabilities?.AllowNewQueries == false)
            {
                MessageBox.Show(
                    "Creating new queries is disabled for the current license.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            if (!await EnsureLicenseAvailableAsync())
            {
                return;
            }

            LaunchAuthorization(QueryType.List);
        }

        private async void btnNewQuerySingle_Click(object sender, RibbonControlEventArgs e)
        {
            if (!await UpdateEnforcer.EnsureUpdateAllowedAsync())
            {
                return;
            }

            if (_licenseCapabilities?.AllowNewQueries == false)
            {
                MessageBox.Show(
                    "Creating new queries is disabled for the current license.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            if (!await EnsureLicenseAvailableAsync())
            {
                return;
            }

            LaunchAuthorization(QueryType.SingleValue);
        }

        /// <summary>
        /// Does nothing when no task pane controller exists, so a click then has no visible effect.
        /// </summary>
        private void LaunchAuthorization(QueryType queryType)
        {
            var controller = TaskPaneController.Instance;
            if (controller == null)
            {
                return;
            }

            // The form is passed as a factory, so ShowRoot decides when the AuthorizationForm is
            // built; both leading arguments are null.
            controller.ShowRoot(() => new AuthorizationForm(null, null, queryType));
        }

        /// <summary>
        /// Unlike the new-query buttons, this handler checks only update and license status, not
        /// AllowNewQueries.
        /// </summary>
        private async void btnManageQueries_Click(object sender, RibbonControlEventArgs e)
        {
            if (!await UpdateEnforcer.EnsureUpdateAllowedAsync())
            {
                return;
            }

            if (!await EnsureLicenseAvailableAsync())
            {
                return;
            }

            var controller = TaskPaneController.Instance;
            if (controller == null)
            {
                return;
            }

            controller.ShowRoot(() => new ManageQueriesForm());
        }

        /// <summary>
        /// Checks run from cheapest to most involved: update, capability, workbook, stored queries,
        /// license status, then per-query filtering before any refresh.
        /// </summary>
        private async void btnRefreshAll_Click(object sender, RibbonControlEventArgs e)
        {
            if (!await UpdateEnforcer.EnsureUpdateAllowedAsync())
            {
                return;
            }

            if (_licenseCapabilities?.AllowRefreshAll == false)
            {
                MessageBox.Show(
                    "Refresh All is disabled for the current license.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            var workbook = TaskPaneController.GetActiveWorkbook();
            if (workbook == null)
            {
                MessageBox.Show(
                    "No active workbook is available to refresh.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // A load failure shows its message and stops, so a bad stored configuration never
            // reaches the refresh step.
            List<QueryBuilderForm.QueryDefinition> allQueries;
            try
            {
                allQueries = WorkbookConfigXml.LoadAllQueries(workbook);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to load queries:\n" + ex.Message,
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            if (allQueries == null || allQueries.Count == 0)
            {
                MessageBox.Show(
                    "There are no queries to refresh.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // A null status is treated as usable here, matching EnsureLicenseAvailableAsync.
            var status = await LicenseManager.EnsureStatusAsync(forceRefresh: false);
            if (status != null && !status.AllowUsage)
            {
                MessageBox.Show(
                    status.StatusMessage + "\n\nOpen About to enter a valid license key.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // Splits queries into those allowed for a refresh under the current capabilities and
            // machine fingerprint and text summaries of the skipped ones.
            var allowedQueries = QueryLicenseUtility.FilterQueriesForAction(
                allQueries,
                _licenseCapabilities,
                LicenseManager.GetMachineFingerprint(),
                QueryLicenseAction.Refresh,
                out var skippedSummaries);

            // Skipped queries are reported without stopping; the refresh still runs for the rest
            // unless none remain.
            if (skippedSummaries.Count > 0)
            {
                MessageBox.Show(
                    "Some queries were skipped due to license restrictions:\n\n" +
                    string.Join("\n", skippedSummaries),
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            if (allowedQueries.Count == 0)
            {
                MessageBox.Show(
                    "No queries are available to refresh with the current license.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // Only the filtered queries are refreshed; the result carries separate sign-in,
            // per-query and sign-out errors.
            var result = await QueryRefreshCoordinator.RefreshQueriesAsync(workbook, allowedQueries);

            // A sign-in failure ends the handler, so query and sign-out errors are not shown in
            // that case.
            if (result.HasAuthorizationError)
            {
                MessageBox.Show(
                    "Failed to sign in before refreshing queries:\n" + result.AuthorizationError,
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // Query errors and sign-out errors are not exclusive; both messages can appear one
            // after the other.
            if (result.HasQueryErrors)
            {
                MessageBox.Show(
                    "One or more queries failed to refresh:\n\n" +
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

        private async void btnSetCreds_Click(object sender, RibbonControlEventArgs e)
        {
            if (!await UpdateEnforcer.EnsureUpdateAllowedAsync())
            {
                return;
            }

            if (!await EnsureLicenseAvailableAsync())
            {
                return;
            }

            var controller = TaskPaneController.Instance;
            if (controller == null)
            {
                return;
            }

            controller.ShowRoot(() => new SetCredentialsForm(false, QueryType.Table));
        }

        /// <summary>
        /// About opens as a modal dialog with no update or license check, so it stays reachable
        /// when the license blocks everything else.
        /// </summary>
        private void btnAbout_Click(object sender, RibbonControlEventArgs e)
        {
            using (var aboutForm = new AboutForm())
            {
                aboutForm.ShowDialog();
            }
        }

        /// <summary>
        /// Uses cached status when available (forceRefresh false) and turns it into capabilities
        /// before applying.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeLicenseStateAsync()
        {
            var status = await LicenseManager.EnsureStatusAsync(forceRefresh: false);
            ApplyLicenseState(LicenseManager.GetCapabilities(status));
        }

        private void ApplyLicenseState(LicenseCapabilities capabilities)
        {
            // Falls back to cached capabilities when the caller passes null; if that is also null,
            // the buttons below default to enabled.
            _licenseCapabilities = capabilities ?? LicenseManager.GetCachedCapabilities();

            // With null capabilities, allowNewQueries is true, so all three new-query buttons stay
            // enabled.
            var allowNewQueries = _licenseCapabilities?.AllowNewQueries ?? true;
            btnNewQueryTable.Enabled = allowNewQueries;
            btnNewQueryList.Enabled = allowNewQueries;
            btnNewQuerySingle.Enabled = allowNewQueries;
            btnRefreshAll.Enabled = _licenseCapabilities?.AllowRefreshAll ?? true;
            UpdateNewQuerySuperTips();
            UpdateRibbonLabel();
        }

        private void HandleLicenseChanged(LicenseStatus status, LicenseCapabilities capabilities)
        {
            ApplyLicenseState(capabilities);
        }

        /// <summary>
        /// Compares the license type with "Free" ignoring case; for example "free" gives "TabWeaver
        /// – Free", while an empty or null type gives "TabWeaver".
        /// </summary>
        private void UpdateRibbonLabel()
        {
            var licenseType = _licenseCapabilities?.LicenseType ?? string.Empty;
            grpTabWeaver.Label = string.Equals(licenseType, "Free", StringComparison.OrdinalIgnoreCase)
                ? "TabWeaver – Free"
                : "TabWeaver";
        }

        private void LoadDefaultSuperTips()
        {
            btnNewQuerySingle.SuperTip = "Get a new single value from Tableau";
            btnNewQueryList.SuperTip = "Get a new list of data from Tableau\n\n➡\uFE0F [1 column]\n⬇\uFE0F [1+ rows]";
            btnNewQueryTable.SuperTip = "Get a new table of data from Tableau\n\n➡\uFE0F [1+ columns]\n⬇\uFE0F [1+ rows]";
        }

        private void CacheDefaultSuperTips()
        {
            _newQuerySingleSuperTip = btnNewQuerySingle.SuperTip;
            _newQueryListSuperTip = btnNewQueryList.SuperTip;
            _newQueryTableSuperTip = btnNewQueryTable.SuperTip;
        }

        /// <summary>
        /// Rebuilds each tooltip as prefix plus cached base text, so calling it twice still gives
        /// one prefix, never two.
        /// </summary>
        private void UpdateNewQuerySuperTips()
        {
            var licenseType = _licenseCapabilities?.LicenseType ?? string.Empty;
            // isFree is true only when the license type equals "Enterprise Viewer" ignoring case,
            // not when it is "Free".
            var isFree = string.Equals(licenseType, "Enterprise Viewer", StringComparison.OrdinalIgnoreCase);
            var prefix = isFree ? FreeLicenseSuperTipPrefix : string.Empty;

            // Fills the cache from the current tooltip if this runs before CacheDefaultSuperTips;
            // a null tooltip becomes an empty string.
            if (_newQuerySingleSuperTip == null)
            {
                _newQuerySingleSuperTip = btnNewQuerySingle.SuperTip ?? string.Empty;
            }

            if (_newQueryListSuperTip == null)
            {
                _newQueryListSuperTip = btnNewQueryList.SuperTip ?? string.Empty;
            }

            if (_newQueryTableSuperTip == null)
            {
                _newQueryTableSuperTip = btnNewQueryTable.SuperTip ?? string.Empty;
            }

            // With the prefix, the single-value tooltip reads "Upgrade to Enable", a blank line,
            // then "Get a new single value from Tableau".
            btnNewQuerySingle.SuperTip = prefix + _newQuerySingleSuperTip;
            btnNewQueryList.SuperTip = prefix + _newQueryListSuperTip;
            btnNewQueryTable.SuperTip = prefix + _newQueryTableSuperTip;
        }

        /// <summary>
        /// Returns true when status is null or allows usage; otherwise it shows the About form in
        /// the task pane, or a message box when no pane exists, and returns false.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> EnsureLicenseAvailableAsync()
        {
            var status = await LicenseManager.EnsureStatusAsync(forceRefresh: false);
            if (status == null || status.AllowUsage)
            {
                return true;
            }

            // Showing About in the pane and making it visible points the user to where a license
            // key is entered.
            var controller = TaskPaneController.Instance;
            if (controller != null)
            {
                controller.ShowRoot(() => new AboutForm());
                controller.EnsureVisible();
            }
            else
            {
                MessageBox.Show(
                    status.StatusMessage + "\n\nOpen About to enter a valid license key.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            return false;
        }
    }
}
