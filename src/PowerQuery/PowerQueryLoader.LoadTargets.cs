using System;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver.PowerQuery
{
    public static partial class PowerQueryLoader
    {
        private static Excel.ListObject LoadToTable(
            Excel.Workbook wb,
            string queryName,
            Excel.WorkbookConnection conn,
            string targetWorksheetName,
            string topLeftAddress,
            string listObjectName,
            TableLoadSettings settings)
        {
            Excel.Worksheet targetWorksheet = GetOrCreateWorksheet(wb, targetWorksheetName);
            Excel.Range topLeft = ResolveTopLeft(targetWorksheet, topLeftAddress);

            // Snapshot cell formatting if requested (helps preserve styles when Excel writes results)
            CellFormatSnapshot format = null;
            if (settings?.PreserveCellFormatting == true)
            {
                format = new CellFormatSnapshot(topLeft);
            }

            string connectionString =
                "OLEDB;Provider=Microsoft.Mashup.OleDb.1;" +
                "Data Source=$Workbook$;" +
                "Location=" + queryName + ";" +
                "Extended Properties=\"\"";

            Excel.ListObject lo = null;

            Excel.XlYesNoGuess hasHeaders = settings?.YesNoGuess ?? Excel.XlYesNoGuess.xlYes;

            // For single-value tables, create result on a hidden staging sheet (so the real sheet stays blank and won't be deleted).
            bool stagingSheetExisted = WorksheetExists(wb, SingleValueStagingSheetName);
            Excel.Worksheet stagingSheet = EnsureSingleValueStagingSheet(wb);
            // True only when this call created the staging sheet. The failure path then deletes
            // only a sheet it added itself, never one that already existed.
            bool createdStagingSheet = (stagingSheet != null) && !stagingSheetExisted;
            // Results are created on the staging sheet when one is available and on the target
            // sheet otherwise. This keeps the temporary spill from disturbing the user's sheet.
            Excel.Worksheet resultSheetForCreation = stagingSheet ?? targetWorksheet;

            // For single-value staging sheet, always create at A1 (we later cut/paste into the target cell).
            Excel.Range creationCell = topLeft;
            if (stagingSheet != null)
            {
                try
                {
                    // If A1 of the staging sheet cannot be read, creation falls back to the user's
                    // cell. The anchoring step later is then a no-op.
                    creationCell = (stagingSheet.Cells[1, 1] as Excel.Range) ?? topLeft;
                }
                catch
                {
                    creationCell = topLeft;
                }
            }

            try
            {
                // The table is bound directly to the Mashup OLE DB connection string. Any failure
                // here, for any reason, switches to the QueryTable path below.
                lo = resultSheetForCreation.ListObjects.Add(
                    Excel.XlListObjectSourceType.xlSrcExternal,
                    connectionString,
                    Type.Missing,
                    hasHeaders,
                    creationCell);
            }
            catch
            {
                // Fallback for some Excel builds: create QueryTable then convert to ListObject
                var qt = resultSheetForCreation.QueryTables.Add(
                    connectionString,
                    creationCell,
                    Type.Missing);

                // The fallback issues a SELECT against the query by name. The square brackets let
                // names with spaces pass through as one identifier.
                qt.CommandType = Excel.XlCmdType.xlCmdSql;
                qt.CommandText = "SELECT * FROM [" + queryName + "]";
                qt.AdjustColumnWidth = false;
                // Inserting entire rows on this first refresh keeps the result from writing over
                // cells below the creation cell.
                qt.RefreshStyle = Excel.XlCellInsertionMode.xlInsertEntireRows;
                qt.RowNumbers = false;
                qt.PreserveFormatting = true;
                qt.EnableEditing = false;
                // The refresh is synchronous (false). ResultRange must exist before it is read on
                // the next step.
                qt.Refresh(false);

                // Convert from the query result range into a ListObject
                Excel.Range target = null;
                try { target = qt.ResultRange; }
                catch { }

                if (target != null)
                {
                    // The fallback table is built over the static result range. It is not built
                    // over the connection.
                    lo = resultSheetForCreation.ListObjects.Add(
                        Excel.XlListObjectSourceType.xlSrcRange,
                        target,
                        Type.Missing,
                        hasHeaders,
                        Type.Missing);
                }
            }

            // Both creation paths can leave this null, for example when the fallback refresh
            // produced no ResultRange.
            if (lo == null) throw new InvalidOperationException("Failed to create a ListObject (Excel Table) from the query.");

            // This is null for a range-based table from the fallback path. The connection setup
            // and refresh below are then skipped.
            var targetQt = lo.QueryTable;

            // Apply load options (show/hide headers) before refresh to minimize layout changes
            if (settings != null)
            {
                // Headers are set before the refresh. ApplyTableSettings sets them again
                // afterwards, because the refresh can reset them.
                try { lo.ShowHeaders = settings.ShowHeaders; } catch { }
            }

            if (targetQt != null)
            {
                targetQt.Connection = connectionString;
                targetQt.CommandType = Excel.XlCmdType.xlCmdSql;
                targetQt.CommandText = "SELECT * FROM [" + queryName + "]";
                // Later refreshes overwrite cells in place rather than inserting rows. This keeps
                // the table's position fixed after it has been moved to the user's cell.
                targetQt.RefreshStyle = Excel.XlCellInsertionMode.xlOverwriteCells;
                targetQt.PreserveFormatting = true;
                targetQt.AdjustColumnWidth = false;

                // A refresh failure is treated as "no data". The table, any staging sheet created
                // by this call, and the snapshot formatting are all undone before rethrowing.
                try { targetQt.Refresh(false); }
                catch (Exception ex)
                {
                    // No data returned - clean up and throw friendly error
                    TryDeleteListObject(lo);

                    // A staging sheet that existed before this call is left in place.
                    if (createdStagingSheet)
                    {
                        TryRemoveSingleValueStagingSheet(stagingSheet);
                    }

                    // Restore any cell formatting before bailing out
                    if (format != null)
                    {
                        // The snapshot was taken from topLeft, so it is restored there. The table
                        // never reached that cell.
                        try { format.Apply(topLeft); } catch { }
                    }

                    throw new InvalidOperationException(
                        "Your query didn't return any data. Try using different filters or check your data source to ensure it contains data.",
                        ex);
                }
            }

            // Style / header settings (new Excel API surface)
            ApplyTableSettings(lo, settings);

            // If we loaded a single-value query (single-cell table), ensure the table is anchored at the user's chosen cell.
            // We create the results on a hidden staging sheet to avoid the temporary spill moving the real worksheet cell.
            EnsureSingleValueTableAnchored(lo, topLeft);

            // Name the table (optional, unique per workbook)
            if (!string.IsNullOrWhiteSpace(listObjectName))
            {
                try
                {
                    // Table names are workbook-wide, so uniqueness is checked against the tables
                    // of every sheet, case-insensitively.
                    string unique = EnsureUniqueName(
                        name => wb.Worksheets.Cast<Excel.Worksheet>().SelectMany(ws => ws.ListObjects.Cast<Excel.ListObject>())
                            .Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)),
                        listObjectName);

                    // The rename runs after anchoring, so it applies to the table at its final
                    // location.
                    lo.Name = unique;
                }
                catch { /* ignore name failures */ }
            }


            // Restore cell formatting if requested
            if (format != null)
            {
                try
                {
                    // The table may have moved since the snapshot. Formatting is reapplied to its
                    // current first cell, which is topLeft once anchoring has succeeded.
                    Excel.Range newTopLeft = null;
                    if (lo.Range != null)
                    {
                        newTopLeft = lo.Range.Cells[1, 1] as Excel.Range;
                    }
                    format.Apply(newTopLeft);
                }
                catch
                {
                    // ignore formatting restore failures
                }
            }

            return lo;
        }

        private static void TryDeleteListObject(Excel.ListObject listObject)
        {
            if (listObject == null) return;
            try { listObject.Delete(); } catch { }
        }

        private static bool WorksheetExists(Excel.Workbook workbook, string worksheetName)
        {
            if (workbook == null || string.IsNullOrWhiteSpace(worksheetName)) return false;

            foreach (Excel.Worksheet sheet in workbook.Worksheets)
            {
                try
                {
                    if (string.Equals(sheet?.Name, worksheetName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Moves a table created elsewhere so that its top-left cell sits at targetCell. Any
        /// failure leaves the table where it is.
        /// </summary>
        private static void EnsureSingleValueTableAnchored(Excel.ListObject lo, Excel.Range targetCell)
        {
            if (lo == null || targetCell == null) return;

            // Current address of the table
            Excel.Range loRange = null;
            try { loRange = lo.Range; } catch { }
            if (loRange == null) return;

            Excel.Worksheet loSheet = null;
            try { loSheet = lo.Parent as Excel.Worksheet; } catch { }

            Excel.Worksheet targetSheet = null;
            try { targetSheet = targetCell.Worksheet; } catch { }

            if (loSheet == null || targetSheet == null) return;

            // If the table is already at the target cell, nothing to do.
            bool alreadyAnchored = false;
            try
            {
                // A table counts as anchored only when it is on the same sheet object and at the
                // same row and column. If this check fails, the code falls through and attempts
                // the move anyway.
                alreadyAnchored = ReferenceEquals(loSheet, targetSheet)
                    && loRange.Row == targetCell.Row
                    && loRange.Column == targetCell.Column;
            }
            catch { }

            if (alreadyAnchored) return;

            // Move the *entire* table (not just the first cell) so multi-row/col tables are preserved.
            int height, width;
            try
            {
                height = loRange.Rows.Count;
                width = loRange.Columns.Count;
            }
            catch
            {
                return;
            }

            Excel.Range dest = null;
            try
            {
                // The destination takes the table's full size. For example, a 3-row by 2-column
                // table moved to C5 covers C5:D7.
                dest = targetCell.Resize[height, width];
            }
            catch
            {
                return;
            }

            // Use Cut/Paste to move the table block. This carries formatting and keeps the sheet layout.
            bool moved = false;
            try
            {
                // This moves the results into the user's chosen cell.
                loRange.Cut(dest);
                moved = true;
            }
            catch { moved = false; }

            // Clean up staging sheet only AFTER the move.
            if (moved)
            {
                try
                {
                    string sheetName = null;
                    try { sheetName = loSheet != null ? loSheet.Name : null; } catch { sheetName = null; }

                    bool isStaging = false;
                    // The source sheet is removed only when it is the staging sheet by name. A
                    // table moved between ordinary sheets leaves its source sheet intact.
                    try { isStaging = string.Equals(sheetName, SingleValueStagingSheetName, StringComparison.OrdinalIgnoreCase); } catch { isStaging = false; }

                    if (isStaging)
                    {
                        // This staging sheet should now be empty.
                        // TryRemoveSingleValueStagingSheet hides + deletes the sheet without the "are you sure you want to permanently delete" prompt.
                        TryRemoveSingleValueStagingSheet(loSheet);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the staging sheet, creating it if needed. Returns null only when there is no
        /// workbook or the sheet cannot be added. A rename failure still returns the new sheet
        /// under Excel's default name.
        /// </summary>
        private static Excel.Worksheet EnsureSingleValueStagingSheet(Excel.Workbook workbook)
        {
            if (workbook == null) return null;

            // Try to find an existing staging sheet by name.
            foreach (Excel.Worksheet ws in workbook.Worksheets)
            {
                try
                {
                    if (string.Equals(ws.Name, SingleValueStagingSheetName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Very hidden sheets cannot be unhidden from Excel's own sheet menu. An
                        // existing staging sheet is forced back to that state each time it is
                        // reused.
                        try { ws.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden; } catch { }
                        return ws;
                    }
                }
                catch { }
            }

            // Create a new hidden worksheet.
            Excel.Worksheet newSheet = null;
            try
            {
                newSheet = workbook.Worksheets.Add() as Excel.Worksheet;
            }
            catch
            {
                return null;
            }

            if (newSheet == null) return null;

            try { newSheet.Name = SingleValueStagingSheetName; } catch { }
            try { newSheet.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden; } catch { }

            return newSheet;
        }

        /// <summary>
        /// Deletes the staging sheet with alerts suppressed, so Excel shows no delete-confirmation
        /// prompt.
        /// </summary>
        private static void TryRemoveSingleValueStagingSheet(Excel.Worksheet stagingWorksheet)
        {
            if (stagingWorksheet == null) return;

            Excel.Workbook wb = null;
            try { wb = stagingWorksheet.Parent as Excel.Workbook; } catch { }

            if (wb == null) return;

            Excel.Application app = null;
            try { app = wb.Application; } catch { }

            bool restoreAlerts = false;
            bool oldAlerts = false;

            if (app != null)
            {
                try
                {
                    // The previous DisplayAlerts value is saved first. The finally block then
                    // restores exactly what the user had, not simply true.
                    oldAlerts = app.DisplayAlerts;
                    app.DisplayAlerts = false;
                    restoreAlerts = true;
                }
                catch
                {
                    restoreAlerts = false;
                }
            }

            try
            {
                // The sheet is lowered from very hidden to hidden before deleting it, which lets
                // Delete proceed on it.
                stagingWorksheet.Visible = Excel.XlSheetVisibility.xlSheetHidden;
                stagingWorksheet.Delete();
            }
            catch (Exception ex)
            {
                // A delete failure is shown to the user but not rethrown. The caller continues
                // with the staging sheet still present.
                MessageBox.Show("Error deleting staging sheet:\n" + ex.ToString());
            }
            finally
            {
                if (restoreAlerts && app != null)
                {
                    try { app.DisplayAlerts = oldAlerts; } catch { }
                }
            }
        }

        private static void ApplyTableSettings(Excel.ListObject lo, TableLoadSettings settings)
        {
            if (lo == null || settings == null) return;

            // Excel 365/2024: these live on ListObject (not QueryTable)
            try { lo.ShowHeaders = settings.ShowHeaders; } catch { }

            // Stripe and column-highlight flags are nullable. A null value leaves Excel's current
            // setting unchanged.
            if (settings.ShowTableStyleRowStripes.HasValue)
            {
                try { lo.ShowTableStyleRowStripes = settings.ShowTableStyleRowStripes.Value; } catch { }
            }
            if (settings.ShowTableStyleColumnStripes.HasValue)
            {
                try { lo.ShowTableStyleColumnStripes = settings.ShowTableStyleColumnStripes.Value; } catch { }
            }
            if (settings.ShowTableStyleFirstColumn.HasValue)
            {
                try { lo.ShowTableStyleFirstColumn = settings.ShowTableStyleFirstColumn.Value; } catch { }
            }
            if (settings.ShowTableStyleLastColumn.HasValue)
            {
                try { lo.ShowTableStyleLastColumn = settings.ShowTableStyleLastColumn.Value; } catch { }
            }

            // TableStyle is a string name; empty string means "no style" / default grid-like look depending on Excel build.
            try
            {
                // A null style is treated as empty.
                lo.TableStyle = settings.TableStyle ?? string.Empty;
                // If Excel substituted a default style for the empty name, it is cleared again so
                // no style is applied.
                if (string.IsNullOrEmpty(settings.TableStyle) && !string.IsNullOrEmpty(lo.TableStyle)) lo.TableStyle = string.Empty;
            }
            catch { }
        }

        private static Excel.PivotTable LoadToPivotTable(
            Excel.Workbook wb,
            string queryName,
            Excel.WorkbookConnection conn,
            string targetWorksheetName,
            string topLeftAddress,
            string pivotTableName)
        {
            // Ensure the target worksheet exists
            Excel.Worksheet ws = GetOrCreateWorksheet(wb, targetWorksheetName);
            // topLeft is where the pivot table's upper-left corner is placed.
            Excel.Range topLeft = ResolveTopLeft(ws, topLeftAddress);

            // Create pivot cache from the PQ connection
            // Note: for connection-based pivot caches, you generally do NOT provide a source address.
            Excel.PivotCache cache = wb.PivotCaches().Create(
                Excel.XlPivotTableSourceType.xlExternal,
                conn,
                Excel.XlPivotTableVersionList.xlPivotTableVersion15);

            // Name the pivot table (user field / deterministic)
            string basePivotName = string.IsNullOrWhiteSpace(pivotTableName)
                ? "Pivot_" + SanitizeName(queryName)
                : pivotTableName;

            // Names are unique among pivot tables on this sheet only. The default base name is
            // "Pivot_" plus the sanitized query name.
            string uniquePivotName = EnsureUniqueName(
                name =>
                {
                    foreach (Excel.PivotTable pt in ws.PivotTables())
                        if (string.Equals(pt.Name, name, StringComparison.OrdinalIgnoreCase))
                            return true;
                    return false;
                },
                basePivotName);

            // The true argument reads data into the cache immediately on creation.
            Excel.PivotTable pivot = cache.CreatePivotTable(
                topLeft,
                uniquePivotName,
                true,
                Excel.XlPivotTableVersionList.xlPivotTableVersion15);

            // Empty cells show blank instead of Excel's default placeholder. AutoFormat is turned
            // off so column widths and formats are not reset on refresh.
            pivot.NullString = "";
            pivot.HasAutoFormat = false;
            pivot.RefreshTable();

            return pivot;
        }

        private static void LoadPivotChartForPivotTable(
            Excel.Workbook wb,
            Excel.PivotTable pt,
            Excel.XlChartType chartType,
            string chartWorksheetName,
            string chartObjectName)
        {
            // Determine chart worksheet
            Excel.Worksheet chartSheet = GetOrCreateWorksheet(
                wb,
                chartWorksheetName ?? ((Excel.Worksheet)pt.Parent).Name);

            Excel.ChartObjects charts = (Excel.ChartObjects)chartSheet.ChartObjects();

            // Default size/position
            double left = 20;
            double top = 20;
            double width = 500;
            double height = 320;

            Excel.ChartObject co = charts.Add(left, top, width, height);

            // Optional: assign a unique chart name
            if (!string.IsNullOrWhiteSpace(chartObjectName))
            {
                try
                {
                    string unique = EnsureUniqueName(
                        name =>
                        {
                            // The collection is read again on each check, so it includes the chart
                            // that was just added.
                            foreach (Excel.ChartObject existing in ((Excel.ChartObjects)chartSheet.ChartObjects()))
                                if (string.Equals(existing.Name, name, StringComparison.OrdinalIgnoreCase))
                                    return true;
                            return false;
                        },
                        chartObjectName);

                    co.Name = unique;
                }
                catch { /* ignore name failures */ }
            }

            Excel.Chart ch = co.Chart;

            // Source from pivot table range
            ch.SetSourceData(pt.TableRange2);

            // Chart type
            ch.ChartType = chartType;

            // Ensure the chart is bound to the pivot table field structure
            // This is what makes Filters/Axis/Legend reflect the pivot.
            try
            {
                ch.HasPivotFields = true;
                // Field buttons are hidden on the chart even though the chart remains bound to the
                // pivot fields.
                ch.ShowAllFieldButtons = false;
            }
            catch { /* ignore if Excel build restricts */ }
        }

        /// <summary>
        /// Sheets are scanned in workbook order. On each sheet, a name match is tried before a
        /// connection match. Returns null when neither is found.
        /// </summary>
        private static Excel.ListObject TryFindExistingListObjectForQuery(
            Excel.Workbook wb,
            string preferredName,
            string queryName)
        {
            foreach (Excel.Worksheet ws in wb.Worksheets)
            {
                // Exact name match first
                if (!string.IsNullOrWhiteSpace(preferredName))
                {
                    foreach (Excel.ListObject lo in ws.ListObjects)
                    {
                        if (string.Equals(lo.Name, preferredName, StringComparison.OrdinalIgnoreCase))
                            return lo;
                    }
                }

                // Connection CommandText match (best-effort)
                foreach (Excel.ListObject lo in ws.ListObjects)
                {
                    try
                    {
                        // A Connection that is not a string becomes null and is skipped. Errors
                        // reading a table are swallowed per table so the scan continues.
                        string connString = lo.QueryTable?.Connection as string;
                        if (string.IsNullOrEmpty(connString)) continue;

                        // Modern PQ connections use Microsoft.Mashup.OleDb.1 and Location=\"QueryName\"
                        if (connString.IndexOf("Provider=Microsoft.Mashup.OleDb.1", StringComparison.OrdinalIgnoreCase) >= 0
                            && connString.IndexOf("Data Source=$Workbook$", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Look for Location="QueryName"
                            if (connString.IndexOf("Location=\"" + queryName + "\"", StringComparison.OrdinalIgnoreCase) >= 0
                                || connString.IndexOf("Location=" + queryName + ";", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return lo;
                            }
                        }
                    }
                    catch { }
                }
            }

            return null;
        }

    }
}
