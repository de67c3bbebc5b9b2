/*
 * Loads a named query into a workbook as a table, pivot table, pivot chart or connection only,
 * reusing anything already bound to it. LoadQueryTo gets a connection first, then looks up an
 * existing list object, pivot table and optionally a named pivot chart, and refreshes each one it
 * finds. It then creates only what the chosen option still lacks, applies table settings,
 * refreshes the query's artifacts and can select a destination cell. RefreshArtifactsForQuery runs
 * just that refresh step.
 */
using Microsoft.Office.Interop.Excel;
 using System;
 using Excel = Microsoft.Office.Interop.Excel;
 namespace TabWeaver.PowerQuery
 {
     public static partial class PowerQueryLoader
     {
        private const string SingleValueStagingSheetName = "_TabWeaver_SingleValueStaging";

        public static void LoadQueryTo(
            Excel.Workbook wb,
            string queryName,
            LoadToOption option,
            string targetWorksheetName = null,
            string topLeftAddress = "A1",
            string listObjectName = null,
            string pivotTableName = null,
            Excel.XlChartType pivotChartType = Excel.XlChartType.xlColumnClustered,
            string pivotChartWorksheetName = null,
            string pivotChartName = null,
            TableLoadSettings tableSettings = null,
            bool selectDestinationCell = false)
        {
            if (wb == null) throw new ArgumentNullException(nameof(wb));
            // A blank or whitespace query name is rejected with the same exception type as a null
            // one.
            if (string.IsNullOrWhiteSpace(queryName)) throw new ArgumentNullException(nameof(queryName));

            // The connection is made before any lookup so the creation paths below can use it;
            // ConnectionOnly stops after this.
            var conn = EnsureMashupConnectionForQuery(wb, queryName);

            ListObject existingLO = TryFindExistingListObjectForQuery(wb, listObjectName, queryName);
            PivotTable existingPT = TryFindExistingPivotTableForQuery(wb, pivotTableName, queryName);
            ChartObject existingPC = null;

            // Without a chart name, existingPC stays null, so the PivotChart option always builds
            // a new chart.
            if (!string.IsNullOrWhiteSpace(pivotChartName))
                existingPC = TryFindExistingPivotChart(wb, pivotChartName);

            // Found artifacts are refreshed here, so a repeat call updates them instead of adding
            // duplicates.
            if (existingLO != null) RefreshListObject(wb, existingLO, queryName);
            if (existingPT != null) RefreshPivotTable(existingPT);
            if (existingPC != null)
            {
                var pt = TryGetPivotTableFromChart(existingPC);
                if (pt != null) RefreshPivotTable(pt);
            }

            // Seeding with the found table means the Table option creates one only when none
            // exists, and the settings below still reach a reused table.
            ListObject loOut = existingLO;
            switch (option)
            {
                case LoadToOption.Table:
                    if (loOut == null) loOut = LoadToTable(wb, queryName, conn, targetWorksheetName, topLeftAddress, listObjectName, tableSettings);
                    break;

                case LoadToOption.PivotTable:
                    if (existingPT == null) existingPT = LoadToPivotTable(wb, queryName, conn, targetWorksheetName, topLeftAddress, pivotTableName);
                    break;

                case LoadToOption.PivotChart:
                    if (existingPC == null)
                    {
                        // A found pivot table feeds the chart; otherwise a new one is created as
                        // its source.
                        var pt = existingPT ?? LoadToPivotTable(wb, queryName, conn, targetWorksheetName, topLeftAddress, pivotTableName);
                        LoadPivotChartForPivotTable(wb, pt, pivotChartType, pivotChartWorksheetName, pivotChartName);
                    }
                    break;

                case LoadToOption.ConnectionOnly:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(option), option, "Unsupported load option.");
            }

            if (option == LoadToOption.Table && loOut != null && tableSettings != null)
                ApplyTableSettings(loOut, tableSettings);

            // Runs for every option, ConnectionOnly included.
            RefreshAllForQuery(wb, queryName);

            if (selectDestinationCell && option == LoadToOption.Table)
            {
                // If the table gives no first data cell, focus falls back to the requested
                // top-left address on the target sheet.
                var focus = TryGetFirstDataCell(loOut)
                    ?? TryResolveRange(TryFindWorksheetByName(wb, targetWorksheetName), topLeftAddress);
                TrySelectRange(focus);
            }
        }
 
         /// <summary>Public: refresh helper objects (workbook + LO + PT + PC) for an existing query by name.</summary>
         public static void RefreshArtifactsForQuery(Excel.Workbook wb, string queryName)
         {
             // Unlike LoadQueryTo, invalid input returns silently instead of throwing.
             if (wb == null || string.IsNullOrWhiteSpace(queryName)) return;
             RefreshAllForQuery(wb, queryName);
         }
     }
 }
