/*
 * Finds or creates the OLE DB mashup connection for a named query, finds or creates worksheets,
 * and turns address strings into ranges that can then be selected. The connection helper scans
 * existing workbook connections by canonical name or by connection string, and adds a new
 * connection only when none matches. The range and worksheet lookups treat a blank address as A1,
 * and the Try-prefixed helpers return null instead of throwing. TrySelectRange activates the
 * range's sheet, tries Goto on the application and falls back to Select.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver.PowerQuery
{
    public static partial class PowerQueryLoader
    {
        // Find (or create) Mashup connection for the query
        private static Excel.WorkbookConnection EnsureMashupConnectionForQuery(Excel.Workbook wb, string queryName)
        {
            // Example: query "Sales" gives the name "Query - Sales"; a connection with this name
            // is reused whatever its connection string says.
            string canonicalName = "Query - " + queryName;

            // 1) Reuse canonical connection if present
            foreach (Excel.WorkbookConnection conn in wb.Connections)
            {
                // A failure while reading one connection is ignored so the scan goes on to the
                // next connection.
                try
                {
                    if (string.Equals(conn.Name, canonicalName, StringComparison.OrdinalIgnoreCase))
                        return conn;

                    if (conn.Type == Excel.XlConnectionType.xlConnectionTypeOLEDB &&
                        conn.OLEDBConnection != null)
                    {
                        var oledb = conn.OLEDBConnection;
                        // A null connection string becomes empty, so the marker checks below
                        // simply fail.
                        var src = (oledb.Connection ?? string.Empty).ToString();

                        var hasMashupProvider = src.IndexOf("Provider=Microsoft.Mashup.OleDb.1", StringComparison.OrdinalIgnoreCase) >= 0;
                        var hasWorkbookDataSource = src.IndexOf("Data Source=$Workbook$", StringComparison.OrdinalIgnoreCase) >= 0;
                        // Matches both the quoted and the unquoted Location form, because either
                        // may appear in an existing mashup connection string. The unquoted form is
                        // matched with its ";", so a longer query name that begins with this one
                        // does not match.
                        var hasLocationForThisQuery = src.IndexOf($"Location=\"{queryName}\"", StringComparison.OrdinalIgnoreCase) >= 0
                                                   || src.IndexOf($"Location={queryName};", StringComparison.OrdinalIgnoreCase) >= 0;

                        // All three markers must be present (mashup provider, workbook data source
                        // and this query's Location) before a connection without the canonical
                        // name is reused.
                        if ((hasMashupProvider && hasWorkbookDataSource) && hasLocationForThisQuery)
                            return conn;
                    }
                }
                catch
                {
                    // non-OLEDB or parse issue -> ignore
                }
            }

            // 2) Create one (simple SQL includes the actual query name)
            string oleDbConnStr = $"OLEDB;Provider=Microsoft.Mashup.OleDb.1;Data Source=$Workbook$;Location={queryName};Extended Properties=\"\"";
            // The brackets let query names with spaces work as a table reference.
            string simpleSql = $"SELECT * FROM [{queryName}]";

            Excel.WorkbookConnection newConn;
            // If Add2 throws, Add is tried with the same values; if Add also throws, the exception
            // leaves this method.
            try
            {
                newConn = wb.Connections.Add2(
                    canonicalName,
                    $"Power Query connection for '{queryName}'",
                    oleDbConnStr,
                    simpleSql,
                    Excel.XlCmdType.xlCmdSql,
                    Type.Missing,
                    Type.Missing
                );
            }
            catch
            {
                newConn = wb.Connections.Add(
                    canonicalName,
                    $"Power Query connection for '{queryName}'",
                    oleDbConnStr,
                    simpleSql,
                    Excel.XlCmdType.xlCmdSql
                );
            }

            // Only OLE DB connections get these settings: refresh runs in the foreground, not when
            // the file opens, and no password is saved.
            if (newConn != null && newConn.Type == Excel.XlConnectionType.xlConnectionTypeOLEDB)
            {
                var oledb = newConn.OLEDBConnection;
                oledb.BackgroundQuery = false;
                oledb.RefreshOnFileOpen = false;
                oledb.SavePassword = false;
            }

            return newConn;
        }

        /// <summary>
        /// A blank name always adds a new sheet; a given name reuses a sheet that matches
        /// case-insensitively, or else adds one and renames it.
        /// </summary>
        private static Excel.Worksheet GetOrCreateWorksheet(Excel.Workbook wb, string nameOrNull)
        {
            // Always create a *new* unique worksheet when name is not given
            if (string.IsNullOrWhiteSpace(nameOrNull))
                return (Excel.Worksheet)wb.Worksheets.Add();

            // If a name IS provided, reuse if it already exists
            foreach (Excel.Worksheet ws in wb.Worksheets)
            {
                if (string.Equals(ws.Name, nameOrNull, StringComparison.OrdinalIgnoreCase))
                    return ws;
            }
            var created = (Excel.Worksheet)wb.Worksheets.Add(); // let Excel assign (e.g., "Sheet2") and then rename
            try
            {
                // If Excel rejects the name, the new sheet keeps its default name, so callers
                // cannot assume the returned sheet carries the requested name.
                created.Name = nameOrNull;
            }
            catch
            {
                // If rename fails, keep the default (e.g., "Sheet2")
            }
            return created;
        }

        /// <summary>
        /// Unlike TryResolveRange, an invalid address throws here instead of returning null.
        /// </summary>
        private static Excel.Range ResolveTopLeft(Excel.Worksheet ws, string topLeftAddress)
        {
            if (string.IsNullOrWhiteSpace(topLeftAddress))
                topLeftAddress = "A1";
            return ws.Range[topLeftAddress];
        }

        /// <summary>
        /// Prefers the first data-body cell; when the table has no body or reading it fails, falls
        /// back to the first cell of the whole table range.
        /// </summary>
        private static Excel.Range TryGetFirstDataCell(Excel.ListObject lo)
        {
            if (lo == null) return null;
            Excel.Range rng = null;
            try { rng = lo.DataBodyRange?.Cells[1, 1] as Excel.Range; } catch { rng = null; }
            if (rng != null) return rng;
            try { rng = lo.Range?.Cells[1, 1] as Excel.Range; } catch { rng = null; }
            return rng;
        }

        /// <summary>
        /// Looks only and never creates; returns null for a null workbook, a blank name or no
        /// match.
        /// </summary>
        private static Excel.Worksheet TryFindWorksheetByName(Excel.Workbook wb, string worksheetName)
        {
            if (wb == null || string.IsNullOrWhiteSpace(worksheetName))
                return null;

            foreach (Excel.Worksheet ws in wb.Worksheets)
            {
                try
                {
                    // Errors are caught per sheet, so one unreadable sheet does not stop the
                    // search.
                    if (string.Equals(ws.Name, worksheetName, StringComparison.OrdinalIgnoreCase))
                        return ws;
                }
                catch
                {
                    // ignore worksheet enumeration errors
                }
            }

            return null;
        }

        private static Excel.Range TryResolveRange(Excel.Worksheet worksheet, string address)
        {
            if (worksheet == null) return null;
            // Same A1 default as ResolveTopLeft, but a bad address yields null here.
            if (string.IsNullOrWhiteSpace(address)) address = "A1";

            try
            {
                return worksheet.Range[address];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Best effort: every failure is swallowed and nothing is reported to the caller.
        /// </summary>
        private static void TrySelectRange(Excel.Range range)
        {
            if (range == null) return;

            Excel.Worksheet targetWorksheet = null;
            Excel.Application app = null;

            try { targetWorksheet = range.Worksheet; } catch { targetWorksheet = null; }
            // Uses the worksheet's application when the sheet is known, otherwise the range's own.
            try { app = (targetWorksheet != null ? targetWorksheet.Application : null) ?? range.Application; } catch { app = null; }

            if (targetWorksheet != null)
            {
                // Activating first makes the target sheet visible before Goto or Select runs.
                try { targetWorksheet.Activate(); } catch { }
            }

            if (app != null)
            {
                try
                {
                    // Goto with scroll set to true brings the range to the top-left of the window;
                    // on success Select is skipped.
                    app.Goto(range, true);
                    return;
                }
                catch { }
            }

            // Reached when no application was found or Goto threw.
            try { range.Select(); } catch { }
        }
    }
}
