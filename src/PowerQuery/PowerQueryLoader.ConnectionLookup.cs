/*
 * Finds the Excel workbook connection behind a Power Query query, first by its connection name and
 * then by reading its OLE DB connection string. It also offers a case-insensitive literal string
 * replace.
 */
using System;
using System.Text.RegularExpressions;

namespace TabWeaver.PowerQuery
{
    public static partial class PowerQueryLoader
    {
        /// <summary>
        /// Finds the native PQ connection name (Query - &lt;Name&gt;) that corresponds to the query.
        /// </summary>
        static Microsoft.Office.Interop.Excel.WorkbookConnection TryFindMashupConnectionForQuery(
            Microsoft.Office.Interop.Excel.Workbook wb,
            string queryName,
            string alternateQueryName)
        {
            const StringComparison c = StringComparison.OrdinalIgnoreCase;
            string canonicalName = "Query - " + queryName;
            // A blank alternate query name turns off both alternate checks below.
            string alternateConnectionName = string.IsNullOrWhiteSpace(alternateQueryName)
                ? null
                : ("Query - " + alternateQueryName);

            // Each connection is checked against the canonical name, then the alternate name, then
            // its connection string, and the first match in the collection wins.
            foreach (Microsoft.Office.Interop.Excel.WorkbookConnection conn in wb.Connections)
            {
                // If reading one connection's properties throws, that connection is skipped and
                // the search goes on.
                try
                {
                    if (string.Equals(conn.Name, canonicalName, c))
                        return conn;
                    if (!string.IsNullOrWhiteSpace(alternateConnectionName) && string.Equals(conn.Name, alternateConnectionName, c))
                        return conn;
                    if (conn.Type == Microsoft.Office.Interop.Excel.XlConnectionType.xlConnectionTypeOLEDB && conn.OLEDBConnection != null)
                    {
                        var ocs = (conn.OLEDBConnection.Connection ?? string.Empty).ToString();
                        // A query named Sales matches Location="Sales" or Location=Sales; in the
                        // connection string, but only with the mashup provider and $Workbook$ data
                        // source.
                        if (ocs.IndexOf("Provider=Microsoft.Mashup.OleDb.1", StringComparison.OrdinalIgnoreCase) >= 0
                            && ocs.IndexOf("Data Source=$Workbook$", StringComparison.OrdinalIgnoreCase) >= 0
                            && (ocs.IndexOf("Location=\"" + queryName + "\"", StringComparison.OrdinalIgnoreCase) >= 0
                                || ocs.IndexOf("Location=" + queryName + ";", StringComparison.OrdinalIgnoreCase) >= 0))
                            return conn;
                        // The alternate name is matched only in the quoted Location form.
                        if (!string.IsNullOrWhiteSpace(alternateQueryName)
                            && ocs.IndexOf("Location=\"" + alternateQueryName + "\"", StringComparison.OrdinalIgnoreCase) >= 0)
                            return conn;
                    }
                }
                catch { }
            }

            return null;
        }

        private static string ReplaceIgnoreCase(string input, string oldValue, string newValue)
        {
            // An empty pattern would match at every position, so the input is returned unchanged.
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(oldValue))
                return input;

            string replacement = newValue ?? string.Empty;
            // Escaping makes oldValue literal, and the match evaluator inserts the replacement
            // as-is, so '$' is not read as a substitution token.
            return Regex.Replace(input, Regex.Escape(oldValue), _ => replacement, RegexOptions.IgnoreCase);
        }
    }
}
