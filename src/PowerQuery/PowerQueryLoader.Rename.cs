/*
 * Renames every reference to a Power Query inside an Excel workbook by rewriting connection text
 * in three passes: workbook OLE DB connections, then worksheet query tables, then pivot caches.
 * Each pass rewrites the quoted and unquoted "Location=" forms in the connection string, then any
 * bracketed member token in the command text. Only the first pass also renames the connection
 * itself. Each item sits in its own try block, so a COM error on one item is swallowed and the
 * loop moves on.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;


namespace TabWeaver.PowerQuery
{
    public static partial class PowerQueryLoader
    {
    // Retarget workbook connections, query tables and pivot caches that reference the old query name
    // so they switch to the renamed query everywhere.

   public static void RetargetArtifactsForQueryRename(Excel.Workbook wb, string oldQueryName, string newQueryName)
{
    if (wb == null) return;
    if (string.IsNullOrWhiteSpace(oldQueryName) || string.IsNullOrWhiteSpace(newQueryName)) return;
    // The comparison ignores case, so a rename that only changes casing, such as "sales" to
    // "Sales", returns without touching anything.
    if (string.Equals(oldQueryName, newQueryName, StringComparison.OrdinalIgnoreCase)) return;

    // OLE DB "Location=" patterns (quoted and unquoted)
    string locQ_old = "Location=\"" + oldQueryName + "\"";
    // For old "Sales" and new "Orders", Location="Sales" becomes Location="Orders".
    string locQ_new = "Location=\"" + newQueryName + "\"";

    // The unquoted form keeps its ";" so "Location=Sales2;" never matches an old name of Sales,
    // even after an earlier loop has already rewritten the shared connection string.
    string locU_old = "Location=" + oldQueryName + ";";
    string locU_new = "Location=" + newQueryName + ";";

    // M member tokens baked into workbook queries
    string memToken_old = "[" + oldQueryName + "]";
    // Command text such as one containing [Sales] becomes [Orders].
    string memToken_new = "[" + newQueryName + "]";

    // WORKBOOK connections (OLE DB)
    foreach (Microsoft.Office.Interop.Excel.WorkbookConnection wbc in wb.Connections)
    {
        // Steps run in order with no rollback, so an exception after the connection string is
        // written leaves that string changed but later steps undone.
        try
        {
            if (wbc.Type != Microsoft.Office.Interop.Excel.XlConnectionType.xlConnectionTypeOLEDB || wbc.OLEDBConnection == null)
                continue;

            var oc = wbc.OLEDBConnection;
            var connStr = oc.Connection?.ToString() ?? string.Empty;
            // Connections that do not use the Mashup OLE DB provider are skipped.
            if (connStr.IndexOf("Provider=Microsoft.Mashup.OleDb.1", StringComparison.OrdinalIgnoreCase) < 0)
                continue;

            bool usesWorkbook = connStr.IndexOf("Data Source=$Workbook$", StringComparison.OrdinalIgnoreCase) >= 0;
            bool hasOldLoc =
                connStr.IndexOf(locQ_old, StringComparison.OrdinalIgnoreCase) >= 0 ||
                connStr.IndexOf(locU_old, StringComparison.OrdinalIgnoreCase) >= 0;

            // A connection is rewritten only if it reads from $Workbook$ and names the old query
            // in one of the two Location forms.
            if (!(usesWorkbook && hasOldLoc))
                continue;

            // Retarget connection string
            string newConn = connStr;
            // The quoted pattern is replaced first, then the unquoted one; each call only matches
            // its own form.
            newConn = ReplaceIgnoreCase(newConn, locQ_old, locQ_new);
            newConn = ReplaceIgnoreCase(newConn, locU_old, locU_new);
            oc.Connection = newConn;

            // Update any embedded M rowsource references ([OldName] -> [NewName])
            string cmd = oc.CommandText as string;
            // The "as string" cast yields null for a non-string CommandText, which the null check
            // then skips.
            if (!string.IsNullOrEmpty(cmd) && cmd.IndexOf(memToken_old, StringComparison.OrdinalIgnoreCase) >= 0)
                oc.CommandText = ReplaceIgnoreCase(cmd, memToken_old, memToken_new);

            // Retarget WorkbookConnection name: "Query - OldName" -> "Query - NewName"
            // (only if a similarly named one doesn't already exist)
            string oldWBConnName = "Query - " + oldQueryName;
            string newWBConnName = "Query - " + newQueryName;
            // Only a connection whose name exactly matches "Query - " plus the old name is
            // renamed, ignoring case.
            if (string.Equals(wbc.Name, oldWBConnName, StringComparison.OrdinalIgnoreCase))
            {
                bool newNameExists = false;
                // All connections are scanned for the target name. If one already has it, this
                // connection keeps its old name rather than clashing.
                foreach (Microsoft.Office.Interop.Excel.WorkbookConnection c2 in wb.Connections)
                {
                    if (string.Equals(c2.Name, newWBConnName, StringComparison.OrdinalIgnoreCase))
                    {
                        newNameExists = true;
                        break;
                    }
                }
                if (!newNameExists)
                {
                    // A failed name assignment is ignored; the connection and command changes
                    // already made stay in place.
                    try { wbc.Name = newWBConnName; } catch { /* readonly in some contexts */ }
                }
            }
        }
        catch { /* ignore */ }
    }

    // CLASSIC QueryTables
    foreach (Microsoft.Office.Interop.Excel.Worksheet ws in wb.Worksheets)
    {
        try
        {
            foreach (Microsoft.Office.Interop.Excel.QueryTable qt in ws.QueryTables)
            {
                try
                {
                    // Connection and CommandText are read and written through late binding on the
                    // query table.
                    dynamic q = qt;
                    string conn = q.Connection as string;
                    if (string.IsNullOrEmpty(conn)) continue;

                    // This pass does not check the provider or $Workbook$. Any query table whose
                    // connection holds an old Location pattern is rewritten.
                    if (conn.IndexOf(locQ_old, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        conn.IndexOf(locU_old, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        conn = ReplaceIgnoreCase(conn, locQ_old, locQ_new);
                        conn = ReplaceIgnoreCase(conn, locU_old, locU_new);
                        q.Connection = conn;

                        string cmd = q.CommandText as string;
                        if (!string.IsNullOrEmpty(cmd) && cmd.IndexOf(memToken_old, StringComparison.OrdinalIgnoreCase) >= 0)
                            q.CommandText = ReplaceIgnoreCase(cmd, memToken_old, memToken_new);
                    }
                }
                catch { }
            }
        }
        catch { }
    }

    // PIVOT CACHES
    foreach (Microsoft.Office.Interop.Excel.Worksheet ws in wb.Worksheets)
    {
        try
        {
            foreach (PivotTable pt in ws.PivotTables())
            {
                try
                {
                    // If the pivot table or its cache is null, conn becomes null and the item is
                    // skipped.
                    dynamic pcache = pt?.PivotCache();
                    string conn = pcache?.Connection as string;
                    if (string.IsNullOrEmpty(conn)) continue;

                    if (conn.IndexOf(locQ_old, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        conn.IndexOf(locU_old, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        conn = ReplaceIgnoreCase(conn, locQ_old, locQ_new);
                        conn = ReplaceIgnoreCase(conn, locU_old, locU_new);
                        // The updated string is written back to the shared pivot cache, so every
                        // pivot table using that cache sees it.
                        pcache.Connection = conn;

                        string cmd = pcache.CommandText as string;
                        // Same token swap as the other passes, applied only when the old bracketed
                        // name is present.
                        if (!string.IsNullOrEmpty(cmd) && cmd.IndexOf(memToken_old, StringComparison.OrdinalIgnoreCase) >= 0)
                            pcache.CommandText = ReplaceIgnoreCase(cmd, memToken_old, memToken_new);
                    }
                }
                catch { }
            }
        }
        catch { }
    }
 }
 
 }
    }
