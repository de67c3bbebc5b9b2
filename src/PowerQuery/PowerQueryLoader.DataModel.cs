/*
 * Puts a workbook's Power Query connection into the Excel Data Model. It first looks up or creates
 * the mashup connection for the query, then checks the model's tables for that connection and adds
 * it only when none is found, refreshing the model in both cases. A model table counts as a match
 * by object identity, by connection name, or by an OLE DB mashup connection string that names the
 * query. The file also holds table load options, a set of snapshot fields for cell formats, and
 * helpers that make names unique or sanitized.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver.PowerQuery
{
    public static partial class PowerQueryLoader
    {
        public class TableLoadSettings
        {
            public bool ShowHeaders { get; set; } = true;
            public string TableStyle { get; set; } = string.Empty;
            public Excel.XlYesNoGuess YesNoGuess { get; set; } = Excel.XlYesNoGuess.xlYes; // Force headers for predictable behavior
            public bool PreserveCellFormatting { get; set; } = false;
            public bool? ShowTableStyleRowStripes { get; set; }
            public bool? ShowTableStyleColumnStripes { get; set; }
            public bool? ShowTableStyleFirstColumn { get; set; }
            public bool? ShowTableStyleLastColumn { get; set; }
        }

        private sealed partial class CellFormatSnapshot
        {
            private readonly object _numberFormat;
            private readonly object _interiorColor;
            private readonly object _interiorPattern;
            private readonly object _interiorPatternColor;
            private readonly object _fontColor;
            private readonly object _fontBold;
            private readonly object _fontItalic;
            private readonly object _fontUnderline;
            private readonly object _fontName;
            private readonly object _fontSize;
            private readonly object _horizontalAlignment;
            private readonly object _verticalAlignment;
            private readonly object _wrapText;
            private readonly object _columnWidth;
        }

        /// <summary>
        /// Adds a workbook query connection to the Excel Data Model (Power Pivot) if it isn't already there.
        /// Returns true if the workbook is connected to the Data Model after the operation.
        /// </summary>
        public static bool EnsureQueryInDataModel(Excel.Workbook wb, string queryName, string previousQueryName = null)
        {
            if (wb == null) throw new ArgumentNullException(nameof(wb));
            if (string.IsNullOrWhiteSpace(queryName)) throw new ArgumentNullException(nameof(queryName));

            // The previous query name is passed only to the lookup; when the lookup returns null,
            // a new connection is created for the current name.
            Excel.WorkbookConnection conn = TryFindMashupConnectionForQuery(wb, queryName, previousQueryName)
                ?? EnsureMashupConnectionForQuery(wb, queryName);

            Excel.Model model = null;
            // Reading wb.Model can throw, and any failure is treated as having no model, so the
            // method returns false.
            try
            {
                model = wb.Model;
            }
            catch
            {
                model = null;
            }

            if (model == null) return false;

            // Check existing ModelTables for this workbook connection
            if (IsConnectionInDataModel(model, conn, queryName))
            {
                try
                {
                    // A failed refresh is ignored; the result stays true because the connection is
                    // already in the model.
                    model.Refresh();
                }
                catch
                {
                }
                return true;
            }

            // Add connection to the Data Model
            try
            {
                // If AddConnection throws, the method returns false, but a failed refresh after a
                // successful add still returns true.
                model.AddConnection(conn);
                try
                {
                    model.Refresh();
                }
                catch
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsConnectionInDataModel(Excel.Model model, Excel.WorkbookConnection conn, string queryName)
        {
            // If the table list itself can't be enumerated, the outer catch falls through to
            // false; the inner catch skips only the one table that failed.
            try
            {
                foreach (Excel.ModelTable mt in model.ModelTables)
                {
                    try
                    {
                        var src = mt.SourceWorkbookConnection;
                        if (src == null) continue;

                        if (ReferenceEquals(src, conn)) return true;

                        // Names are compared case-insensitively, and a blank source name never
                        // matches.
                        if (!string.IsNullOrWhiteSpace(src.Name) && string.Equals(src.Name, conn.Name, StringComparison.OrdinalIgnoreCase))
                            return true;

                        if (src.Type == Excel.XlConnectionType.xlConnectionTypeOLEDB && src.OLEDBConnection != null)
                        {
                            var oleConn = (src.OLEDBConnection.Connection ?? string.Empty).ToString();
                            // The string must carry the mashup provider or a $Workbook$ data
                            // source and also name the query as a delimited Location. For query
                            // Sales, Location="Sales" and Location=Sales; both match, but
                            // Location=SalesEU; does not.
                            if ((oleConn.IndexOf("Provider=Microsoft.Mashup.OleDb.1", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                 oleConn.IndexOf("Data Source=$Workbook$", StringComparison.OrdinalIgnoreCase) >= 0) &&
                                (oleConn.IndexOf("Location=\"" + queryName + "\"", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                 oleConn.IndexOf("Location=" + queryName + ";", StringComparison.OrdinalIgnoreCase) >= 0))
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return false;
        }


        /// <summary>
        /// A blank base name comes back unchanged without calling exists. Otherwise suffixes _2
        /// through _999 are tried in order: with Table and Table_2 taken, the result is Table_3. If
        /// all of them exist, baseName is returned.
        /// </summary>
        private static string EnsureUniqueName(Func<string, bool> exists, string baseName)
        {
            if (string.IsNullOrWhiteSpace(baseName)) return baseName;
            if (!exists(baseName)) return baseName;

            for (int i = 2; i < 1000; i++)
            {
                var candidate = $"{baseName}_{i}";
                if (!exists(candidate)) return candidate;
            }

            return baseName;
        }

        /// <summary>
        /// Null or empty input becomes Item. Each of the eight listed characters becomes an
        /// underscore, so "Q1: Sales/EU" becomes "Q1__Sales_EU", and a name of only spaces becomes
        /// all underscores.
        /// </summary>
        private static string SanitizeName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "Item";
            foreach (var c in new[] { ' ', ':', '\\', '/', '?', '*', '[', ']' })
            {
                name = name.Replace(c.ToString(), "_");
            }
            return name;
        }

    }
}
