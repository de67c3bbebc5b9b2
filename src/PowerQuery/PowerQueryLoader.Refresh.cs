/*
 * Finds and refreshes the Excel objects fed by a named Power Query query: pivot tables, pivot
 * charts, list-object query tables and workbook connections. Pivots and query tables are matched
 * by connection string, which must name the Mashup OLE DB provider, the $Workbook$ data source,
 * and a Location equal to the query name, either quoted or followed by ";". RefreshListObject
 * tries narrower paths first: the table's own QueryTable, then an overlapping query table on the
 * same sheet, then RefreshAllForQuery. Nearly every COM call sits in an empty catch, so a failure
 * yields null or a skipped step rather than an exception.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace TabWeaver.PowerQuery;

public static partial class PowerQueryLoader
{
    /// <summary>
    /// Sheets are searched in workbook order, and on each sheet the name pass runs before the
    /// connection pass. A connection match on an earlier sheet therefore beats a name match on a
    /// later one. Returns null when nothing matches.
    /// </summary>
    private static PivotTable TryFindExistingPivotTableForQuery(Microsoft.Office.Interop.Excel.Workbook wb, string preferredName, string queryName)
    {
        foreach (Microsoft.Office.Interop.Excel.Worksheet ws in wb.Worksheets)
        {
            // A blank preferredName skips the name pass, leaving only connection matching.
            if (!string.IsNullOrWhiteSpace(preferredName))
            {
                try
                {
                    foreach (PivotTable pt in (PivotTables)ws.PivotTables(Type.Missing))
                    {
                        if (string.Equals(pt.Name, preferredName, StringComparison.OrdinalIgnoreCase))
                            return pt;
                    }
                }
                catch { }
            }

            // If a sheet's pivot collection throws, only that sheet is skipped and later sheets
            // are still searched.
            try
            {
                foreach (PivotTable pt in (PivotTables)ws.PivotTables(Type.Missing))
                {
                    // The per-pivot try skips a pivot whose cache or connection cannot be read,
                    // without ending the loop.
                    try
                    {
                        // The "as string" cast gives null for a non-string connection, which the
                        // emptiness check treats as no match.
                        var conn = pt?.PivotCache()?.Connection as string;
                        if (!string.IsNullOrEmpty(conn) &&
                            conn.IndexOf("Provider=Microsoft.Mashup.OleDb.1", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            conn.IndexOf("Data Source=$Workbook$", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Both quoted and unquoted Location forms are accepted. The unquoted
                            // form is matched with its ";", so a query named "Sales" does not match
                            // a connection for "Sales2"; the first pivot found on the earliest
                            // sheet wins.
                            if (conn.IndexOf("Location=\"" + queryName + "\"", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                conn.IndexOf("Location=" + queryName + ";", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return pt;
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
        return null;
    }


    /// <summary>
    /// Returns the first chart object, in sheet order, whose name equals chartObjectName ignoring
    /// case. Returns null for a blank name, no match, or a sheet whose collection throws.
    /// </summary>
    private static ChartObject TryFindExistingPivotChart(Microsoft.Office.Interop.Excel.Workbook wb, string chartObjectName)
    {
        if (string.IsNullOrWhiteSpace(chartObjectName)) return null;
        foreach (Microsoft.Office.Interop.Excel.Worksheet ws in wb.Worksheets)
        {
            try
            {
                foreach (ChartObject co in (ChartObjects)ws.ChartObjects(Type.Missing))
                {
                    if (string.Equals(co.Name, chartObjectName, StringComparison.OrdinalIgnoreCase))
                        return co;
                }
            }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// Gives the pivot table behind a pivot chart, or null when the chart has no pivot layout or
    /// reading it throws.
    /// </summary>
    private static PivotTable TryGetPivotTableFromChart(ChartObject co)
    {
        if (co == null) return null;
        try
        {
            var pl = co.Chart?.PivotLayout;
            return pl?.PivotTable;
        }
        catch { return null; }
    }

    private static void RefreshPivotTable(PivotTable pt)
    {
        if (pt == null) return;
        try
        {
            // The cache is refreshed before the table is rebuilt, so the table uses fresh data; a
            // failed cache refresh still lets RefreshTable run.
            try { pt.PivotCache().Refresh(); } catch { }
            pt.RefreshTable();
        }
        catch { }
    }

    /// <summary>
    /// Returns the first query table on ws whose result range shares a cell with the list object's
    /// range; Intersect gives null when they do not touch. Query tables whose result range cannot
    /// be read are skipped.
    /// </summary>
    private static QueryTable TryFindOverlappingQueryTable(Microsoft.Office.Interop.Excel.Worksheet ws, ListObject lo)
    {
        if (ws == null || lo == null) return null;
        try
        {
            foreach (QueryTable qt in ws.QueryTables)
            {
                try
                {
                    Range resultRange = null;
                    try { resultRange = qt.ResultRange; } catch { }
                    if (resultRange == null) continue;

                    Microsoft.Office.Interop.Excel.Application app = ws.Application;

                    Range inter = null; try { inter = app.Intersect(resultRange, lo.Range); } catch { }
                    if (inter != null) return qt;
                }
                catch { }
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Each of three refresh paths runs only if the one before did not return, including when it
    /// threw.
    /// </summary>
    private static void RefreshListObject(Microsoft.Office.Interop.Excel.Workbook wb, ListObject lo, string queryName)
    {
        if (lo == null) return;

        try
        {
            var qt = lo.QueryTable;
            if (qt != null)
            {
                // Only an empty command text is replaced, so an existing one is kept; for query
                // "Sales" the new text is "SELECT * FROM [Sales]".
                if (string.IsNullOrEmpty(qt.CommandText as string))
                    qt.CommandText = "SELECT * FROM [" + queryName + "]";
                qt.CommandType = XlCmdType.xlCmdSql;
                // Overwrite mode, preserved formatting and fixed column widths refresh the data in
                // place without inserting cells or resizing columns.
                qt.RefreshStyle = XlCellInsertionMode.xlOverwriteCells;
                qt.PreserveFormatting = true;
                qt.AdjustColumnWidth = false;
                // Refresh(false) runs in the foreground, so the data is in place before the method
                // returns.
                qt.Refresh(false);
                return;
            }
        }
        catch { }

        try
        {
            // The cast of lo.Parent to Worksheet is inside the try, so a failed cast falls through
            // to the workbook-wide refresh.
            var overlappingQt = TryFindOverlappingQueryTable((Microsoft.Office.Interop.Excel.Worksheet)lo.Parent, lo);
            if (overlappingQt != null) { overlappingQt.Refresh(false); return; }
        }
        catch { }

        // This is the last resort, reached when the table has no usable QueryTable and no
        // overlapping one was refreshed.
        try { RefreshAllForQuery(wb, queryName); } catch { }
    }

    /// <summary>
    /// Refreshes in this order: data model, matching connection, matching query tables, matching
    /// pivots. Each step swallows its own failures so later steps still run. Does nothing for a
    /// null workbook or a blank query name.
    /// </summary>
    private static void RefreshAllForQuery(Microsoft.Office.Interop.Excel.Workbook wb, string queryName)
    {
        if (wb == null || string.IsNullOrWhiteSpace(queryName)) return;

        try
        {
            var m = wb.Model;
            if (m != null)
            {
                try { m.Refresh(); } catch { }
            }
        }
        catch { }

        // A null result means no connection was found, and only the connection refresh is skipped.
        WorkbookConnection conn = TryFindMashupConnectionForQuery(wb, queryName);
        try { if (conn != null) conn.Refresh(); } catch { }

        foreach (Microsoft.Office.Interop.Excel.Worksheet ws in wb.Worksheets)
        {
            try
            {
                foreach (QueryTable qt in ws.QueryTables)
                {
                    try
                    {
                        string cs = qt?.Connection as string;
                        if (!string.IsNullOrEmpty(cs) &&
                            cs.IndexOf("Provider=Microsoft.Mashup.OleDb.1", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            cs.IndexOf("Data Source=$Workbook$", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // This is the same Location rule as in the pivot search, so "Sales"
                            // does not match a connection for "Sales2".
                            if (cs.IndexOf("Location=\"" + queryName + "\"", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                cs.IndexOf("Location=" + queryName + ";", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                qt.Refresh(false);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        // Pivots are refreshed in a separate pass after all query tables, and every matching pivot
        // is refreshed rather than only the first.
        foreach (Microsoft.Office.Interop.Excel.Worksheet ws in wb.Worksheets)
        {
            try
            {
                foreach (PivotTable pt in (PivotTables)ws.PivotTables(Type.Missing))
                {
                    try
                    {
                        string pcConn = pt?.PivotCache()?.Connection as string;
                        if (!string.IsNullOrEmpty(pcConn) &&
                            pcConn.IndexOf("Provider=Microsoft.Mashup.OleDb.1", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            pcConn.IndexOf("Data Source=$Workbook$", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            if (pcConn.IndexOf("Location=\"" + queryName + "\"", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                pcConn.IndexOf("Location=" + queryName + ";", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // Like RefreshPivotTable, a failed cache refresh still lets
                                // RefreshTable run; a RefreshTable failure skips only this pivot.
                                try { pt.PivotCache().Refresh(); } catch { }
                                pt.RefreshTable();
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
    }

    private static WorkbookConnection TryFindMashupConnectionForQuery(Microsoft.Office.Interop.Excel.Workbook wb, string queryName)
    {
        // Forwards to the three-argument overload with null as the last argument.
        return TryFindMashupConnectionForQuery(wb, queryName, null);
    }
}
