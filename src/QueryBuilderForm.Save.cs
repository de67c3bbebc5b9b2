/*
 * Saves the query builder's current settings when Save is clicked. It checks the form inputs,
 * signs in, writes the query definition to XML and builds the Power Query M script with the
 * current auth token. It then upserts the query into the active workbook, renames linked artifacts
 * and adds the query to the data model when needed. Next it either reloads the query to its target
 * layout or only refreshes it, and closes the pane. Sign-out runs in the finally block, but only
 * after a successful sign-in, whether the save succeeded or threw.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TabWeaver.PowerQuery;
// COM interop reference
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver
{
    public partial class QueryBuilderForm : Form, ITaskPanePage
    {
        private async void HandleSaveClick(object sender, EventArgs e)
        {
            #region Input Validation
            // A blank or whitespace-only name is rejected here, before the stricter name check
            // below runs.
            if (string.IsNullOrWhiteSpace(txtQueryName.Text))
            {
                MessageBox.Show(
                    "Please enter a Query Name.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // TryValidateQueryName supplies the message text itself through queryNameError.
            if (!TryValidateQueryName(txtQueryName.Text, out var queryNameError))
            {
                MessageBox.Show(
                    queryNameError,
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            if (!GetSelectedFieldRows().Any())
            {
                MessageBox.Show(
                    "Please add at least one Selected Query Field.",
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // Single Value queries need an aggregation and a valid target cell as well as fields.
            if (_queryType == QueryType.SingleValue)
            {
                if (!HasSingleValueAggregationSelected())
                {
                    MessageBox.Show(
                        "Please select an aggregation for the single value.",
                        "TabWeaver",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                // Returns without a message of its own here; the call is made with showErrors:
                // true.
                if (!TryNormalizeSingleValueCellInput(showErrors: true, interactive: true))
                {
                    return;
                }
            }
            else
            {
                // For other query types the stored single-value placement is cleared, so the
                // placement comparison and load targets below ignore it.
                _singleValueWorksheetName = null;
                _singleValueCellAddress = null;
            }
            #endregion

            #region Authentication
            // Declared outside the try so the finally block can see them. hasSignedIn becomes true
            // only after a successful sign-in, so the early return on failure skips sign-out.
            AuthorizationService.AuthorizationResult signInResult = null;
            var hasSignedIn = false;

            try
            {
                signInResult = await AuthorizationService.EnsureSignedInAsync();
                // A null result counts as a failure too; the ?. keeps the message from throwing
                // when no result came back.
                if (signInResult == null || !signInResult.Success)
                {
                    MessageBox.Show(
                        "Sign-in failed. Please verify your credentials and try again.\n\n" + signInResult?.ErrorMessage,
                        "TabWeaver",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                hasSignedIn = true;
            #endregion

                #region Save Query Definition
                // Build the query definition from UI (includes dependent fields and layout prefs)
                var def = BuildQueryDefinitionFromUI(_editingQueryId);

                #region Save Query Definition to XML
                // Persist to XML
                SaveOrUpsertQuery_ToXml(def);
                // Set straight after the XML save, so _editingQueryId holds the saved definition's
                // Id from here on, including when isEditMode is computed below.
                _editingQueryId = def.Id;
                #region Build Power Query Script
                // Build and upsert Power Query
                var mScript = BuildPowerQueryMScript(def, AuthContext.AuthToken);
                #endregion

                var workbook = TaskPaneController.GetActiveWorkbook();
                #region Power Query Upsert Process

                // The original name is passed so the upsert can find the query as it was before
                // this edit.
                var upsertResult = PowerQueryManager.UpsertPowerQuery(
                    workbook,
                    def,
                    mScript,
                    _originalQueryName);

                // Falls back to the definition's name when the upsert returns null or a Name that
                // is not a string.
                var savedQueryName = upsertResult?.Name as string ?? def.QueryName;
                var isEditMode = !string.IsNullOrWhiteSpace(_editingQueryId);
                // Compared case-insensitively with null treated as empty, so renaming "Sales" to
                // "sales" does not count as a name change.
                var queryNameChanged = isEditMode &&
                    !string.Equals(_originalQueryName ?? string.Empty, savedQueryName ?? string.Empty, StringComparison.OrdinalIgnoreCase);
                if (queryNameChanged && !string.IsNullOrWhiteSpace(_originalQueryName))
                {
                    // The old artifacts carry the prefixed Excel name, so the prefix is applied to
                    // the original name before retargeting them to the saved name.
                    var oldExpectedQueryName = PowerQueryManager.ApplyExcelQueryPrefix(_originalQueryName);
                    PowerQueryLoader.RetargetArtifactsForQueryRename(workbook, oldExpectedQueryName, savedQueryName);
                }

                // The def has already been persisted, so read the flag straight from it.
                if (def.AddToDataModel)
                {
                    // Null when there was no original name, so only an earlier query's prefixed
                    // name is passed on.
                    var previousExpectedQueryName = string.IsNullOrWhiteSpace(_originalQueryName)
                        ? null
                        : PowerQueryManager.ApplyExcelQueryPrefix(_originalQueryName);
                    PowerQueryLoader.EnsureQueryInDataModel(workbook, savedQueryName, previousExpectedQueryName);
                }
                #endregion

                #region Query Load Process
                // Determine LoadTo for saving update
                var loadTo =
                    rdoLoadToTable.Checked ? PowerQuery.LoadToOption.Table :
                    rdoLoadToPivotTable.Checked ? PowerQuery.LoadToOption.PivotTable :
                    rdoLoadToPivotChart.Checked ? PowerQuery.LoadToOption.PivotChart :
                    PowerQuery.LoadToOption.ConnectionOnly;

                // A Single Value query always loads as a table, whatever the radio buttons say.
                if (_queryType == QueryType.SingleValue)
                {
                    loadTo = PowerQuery.LoadToOption.Table;
                }

                var targetWorksheetName = _queryType == QueryType.SingleValue ? _singleValueWorksheetName : null;
                // Other query types load at A1 with a null worksheet name passed to LoadQueryTo.
                var targetCellAddress = _queryType == QueryType.SingleValue ? _singleValueCellAddress : "A1";

                // The table, pivot table and pivot chart all take the saved query name.
                var innerTableName = savedQueryName;
                var pivotTableName = savedQueryName;
                var pivotChartName = savedQueryName;
                // The pivot chart type is always clustered column here.
                var pivotChartType = Excel.XlChartType.xlColumnClustered;
                PowerQueryLoader.TableLoadSettings tableLoadSettings = null;

                // Single Value queries keep the published worksheet table in a hidden sheet and
                // link the single value back onto the selected sheet.
                if (_queryType == QueryType.SingleValue)
                {
                    // The single value's table is headerless, unstyled and keeps cell formatting,
                    // so only the value shows.
                    tableLoadSettings = new PowerQueryLoader.TableLoadSettings
                    {
                        YesNoGuess = Excel.XlYesNoGuess.xlNo,
                        ShowHeaders = false,
                        PreserveCellFormatting = true,
                        TableStyle = string.Empty,
                        ShowTableStyleRowStripes = false,
                        ShowTableStyleColumnStripes = false,
                        ShowTableStyleFirstColumn = false,
                        ShowTableStyleLastColumn = false
                    };
                }

                // Detect whether the user changed LoadTo on an edit so the save
                // forces LoadQueryTo instead of the cheaper refresh-only path.
                var originalLoadTo = _originalLoadToOption.GetValueOrDefault();
                // With no original option, GetValueOrDefault yields the enum's default value for
                // the comparison.
                var loadToChanged = !isEditMode || originalLoadTo != loadTo;

                var placementChanged = false;
                if (isEditMode && _queryType == QueryType.SingleValue)
                {
                    var previousWorksheet = _originalSingleValueWorksheetName ?? string.Empty;
                    var previousCell = _originalSingleValueCellAddress ?? string.Empty;
                    var nextWorksheet = _singleValueWorksheetName ?? string.Empty;
                    var nextCell = _singleValueCellAddress ?? string.Empty;
                    // A change of sheet or cell, compared case-insensitively with null as empty,
                    // counts as a move. For example, Sheet1!B2 to sheet1!b2 is not a move, but B2
                    // to B3 is.
                    placementChanged =
                        !string.Equals(previousWorksheet, nextWorksheet, StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(previousCell, nextCell, StringComparison.OrdinalIgnoreCase);
                }

                // New query or LoadTo / placement / name change -> apply layout changes.
                // Otherwise -> light refresh path.
                if (loadToChanged || placementChanged || queryNameChanged)
                {
                    // The chart goes on the same sheet as the single value; for other types that
                    // sheet name is null.
                    PowerQueryLoader.LoadQueryTo(
                        workbook,
                        savedQueryName,
                        loadTo,
                        targetWorksheetName,
                        targetCellAddress,
                        innerTableName,
                        pivotTableName,
                        pivotChartType,
                        pivotChartWorksheetName: targetWorksheetName,
                        pivotChartName: pivotChartName,
                        tableSettings: tableLoadSettings);
                }
                else
                {
                    // Save only — preserve existing layout, just refresh the query
                    PowerQueryLoader.RefreshArtifactsForQuery(
                        workbook,
                        savedQueryName);
                }
                #endregion

                // Reached only when every step above succeeded; an exception skips it, so the pane
                // stays open with the error shown.
                TaskPaneController.Instance?.ClosePane();
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to save query.\n\n" + ex.Message,
                    "TabWeaver",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            #region Sign Out
            finally
            {
                // This runs after the success path and after a caught exception alike.
                if (hasSignedIn)
                {
                    // Sign-out is awaited even when the save failed, so the session does not stay
                    // open.
                    var signOutResult = await AuthorizationService.TrySignOutAsync();
                    if (!signOutResult.Success)
                    {
                        MessageBox.Show(
                            "Query changes were applied, but signing out failed:\n" + signOutResult.ErrorMessage,
                            "TabWeaver",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }
            }
            #endregion
        }
    }
}
