/*
 * Paints dropdown-style pill cells, builds field list items, maps a definition to a query type,
 * and turns typed or picked text into a validated single-value output cell. Text from
 * txtSingleValueCell goes through TryNormalizeSingleValueCellInput, which calls
 * TryResolveSingleValueCell. That method parses the address with TryParseRangeAddress and runs the
 * single-cell, merge, protection, table and overwrite checks. AssignSingleValueCell then stores
 * the result in _singleValueWorksheetName and _singleValueCellAddress. When a query is being
 * edited, _editingQueryId, _originalQueryName and the original sheet and address fields let it
 * reuse its own cell or table without being blocked or prompted. The picker button feeds an Excel
 * range selection into the same validation path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver
{
    public partial class QueryBuilderForm : Form, ITaskPanePage
    {
        /// <summary>
        /// Draws a value box with a downward chevron on its right, like a closed dropdown: a
        /// filled, black-bordered rectangle inset from the cell, the text to the left of the arrow,
        /// and a V drawn in the text color. Colors come from the selection or normal style as
        /// isSelected says; an empty back color becomes white and an empty fore color black. A null
        /// Graphics draws nothing.
        /// </summary>
        private void DrawPill(Graphics graphics, Rectangle bounds, string text, DataGridViewCellStyle style, bool isSelected)
        {
            if (graphics == null)
            {
                return;
            }

            // Insets 4 px on the left and right and 2 px on the top and bottom. A cell too small
            // for that, such as one 6 px wide (giving width -2), instead uses the bounds shrunk by
            // one pixel, never less than 1x1.
            var pillBounds = Rectangle.Inflate(bounds, -4, -2);
            if (pillBounds.Width < 1 || pillBounds.Height < 1)
            {
                pillBounds = new Rectangle(bounds.Left, bounds.Top, Math.Max(1, bounds.Width - 1), Math.Max(1, bounds.Height - 1));
            }

            var backColor = isSelected ? style.SelectionBackColor : style.BackColor;
            if (backColor.IsEmpty)
            {
                backColor = Color.White;
            }

            var foreColor = isSelected ? style.SelectionForeColor : style.ForeColor;
            if (foreColor.IsEmpty)
            {
                foreColor = Color.Black;
            }

            using (var fillBrush = new SolidBrush(backColor))
            {
                graphics.FillRectangle(fillBrush, pillBounds);
            }

            using (var borderPen = new Pen(Color.Black))
            {
                graphics.DrawRectangle(borderPen, pillBounds);
            }

            const int horizontalPadding = 6;
            // arrowHeight ends up 6 when the pill is at least 12 px tall, otherwise 4. For height
            // 20, min(14, 6) = 6 and it stays. For height 10, min(4, 6) = 4, so it becomes max(4,
            // 0) = 4.
            int arrowHeight = Math.Min(pillBounds.Height - 6, 6);
            if (arrowHeight < 6)
            {
                arrowHeight = Math.Max(4, pillBounds.Height - 10);
            }

            // halfWidth equals arrowHeight here (4 or 6), so the arrow area is 18 px wide for a 6
            // px arrow and 14 px for a 4 px one.
            int halfWidth = Math.Max(4, Math.Min(6, arrowHeight));
            var arrowWidth = halfWidth * 2 + horizontalPadding;
            var textLeft = pillBounds.Left + 8;
            // Text starts 8 px inside the pill and must stop before the arrow area. A 100 px pill
            // with an 18 px arrow area leaves 74 px; a negative width is clamped to 0.
            var maxTextWidth = pillBounds.Width - arrowWidth - 8;
            if (maxTextWidth < 0)
            {
                maxTextWidth = 0;
            }

            var textBounds = new Rectangle(textLeft, pillBounds.Top, maxTextWidth, pillBounds.Height);

            TextRenderer.DrawText(
                graphics,
                text,
                style.Font,
                textBounds,
                foreColor,
                TextFormatFlags.VerticalCenter);

            // The arrow's right end sits 6 px inside the border. With Right = 100 and halfWidth =
            // 6, the tip is at x 88 and the V spans 82 to 94, vertically centered in the pill.
            var arrowTip = pillBounds.Right - horizontalPadding - halfWidth;
            var arrowTop = pillBounds.Top + (pillBounds.Height - arrowHeight) / 2;

            var leftPoint = new PointF(arrowTip - halfWidth, arrowTop);
            var bottomPoint = new PointF(arrowTip, arrowTop + arrowHeight);
            var rightPoint = new PointF(arrowTip + halfWidth, arrowTop);

            // The smoothing mode is saved and restored, so anti-aliasing applies only to the arrow
            // and the caller's Graphics keeps its previous setting.
            var previousSmoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            using (var arrowPen = new Pen(foreColor, 1.5f))
            {
                arrowPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                arrowPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                graphics.DrawLines(arrowPen, new[] { leftPoint, bottomPoint, rightPoint });
            }

            graphics.SmoothingMode = previousSmoothing;
        }

        /// <summary>
        /// Shows the field caption and keeps the FieldRecord in Tag. The upper-cased data type is
        /// used as the image key, so a null data type leaves ImageKey null. A null field returns
        /// null rather than an item.
        /// </summary>
        private ListViewItem CreateListViewItem(FieldRecord field)
        {
            if (field == null)
            {
                return null;
            }

            return new ListViewItem(field.FieldCaption)
            {
                Tag = field,
                ImageKey = field.DataType?.ToUpperInvariant()
            };
        }

        /// <summary>
        /// Maps a definition to a concrete query type. Null falls back to Table. Table, the obsolete
        /// Auto value and any unknown value resolve by SingleFieldMode: List when set, otherwise
        /// Table, as Manage lists them.
        /// </summary>
        private static QueryType DetermineQueryType(QueryDefinition definition)
        {
            if (definition == null)
            {
                return QueryType.Table;
            }

            if (definition.QueryType == QueryType.SingleValue)
            {
                return QueryType.SingleValue;
            }

            if (definition.QueryType == QueryType.List)
            {
                return QueryType.List;
            }

#pragma warning disable CS0618 // Type or member is obsolete
            // Auto is compared under a warning suppression because the enum member is marked
            // obsolete.
            if (definition.QueryType == QueryType.Auto)
            {
                return definition.SingleFieldMode ? QueryType.List : QueryType.Table;
            }

            return definition.SingleFieldMode ? QueryType.List : QueryType.Table;
#pragma warning restore CS0618
        }

        private static string GetQueryTypeTitle(QueryType type)
        {
            // Any value other than List or SingleValue, Table included, gets the table title.
            switch (type)
            {
                case QueryType.List:
                    return "Name your List";
                case QueryType.SingleValue:
                    return "Name your Single Value";
                default:
                    return "Name your Table";
            }
        }

        /// <summary>
        /// Returns the trimmed name box text, or an empty string for null or blank text, so callers
        /// get a non-null result. The owned-table check uses it to match the current name.
        /// </summary>
        private string GetFullQueryName()
        {
            var name = txtQueryName.Text?.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            return name;
        }

        private void SetQueryNameFromFull(string queryName)
        {
            // Null is stored as an empty string.
            txtQueryName.Text = queryName ?? string.Empty;
        }

        /// <summary>
        /// Only the first selected field row is read. No selected row, or a null or whitespace
        /// aggregation value, counts as no aggregation.
        /// </summary>
        private bool HasSingleValueAggregationSelected()
        {
            var selectedRow = GetSelectedFieldRows().FirstOrDefault();
            if (selectedRow == null)
            {
                return false;
            }

            var aggregation = selectedRow.Cells[SelectedFieldColumnIndex_Aggregation].Value?.ToString();
            return !string.IsNullOrWhiteSpace(aggregation);
        }

        /// <summary>
        /// Outside SingleValue mode this succeeds without touching any state. Otherwise it resolves
        /// the trimmed text and commits the sheet and address only if resolution succeeds.
        /// showErrors controls the message boxes, and interactive turns on the overwrite
        /// confirmation.
        /// </summary>
        private bool TryNormalizeSingleValueCellInput(bool showErrors, bool interactive)
        {
            if (_queryType != QueryType.SingleValue)
            {
                return true;
            }

            var raw = txtSingleValueCell.Text?.Trim();

            if (!TryResolveSingleValueCell(raw, showErrors, interactive, out var sheetName, out var address))
            {
                return false;
            }

            return AssignSingleValueCell(sheetName, address);
        }

        /// <summary>
        /// Rejects a blank sheet or address without changing state. Otherwise it stores both and
        /// rewrites the text box to the canonical sheet-qualified form, assigning Text only when it
        /// differs.
        /// </summary>
        private bool AssignSingleValueCell(string worksheetName, string cellAddress)
        {
            if (string.IsNullOrWhiteSpace(worksheetName) || string.IsNullOrWhiteSpace(cellAddress))
            {
                return false;
            }

            _singleValueWorksheetName = worksheetName;
            _singleValueCellAddress = cellAddress;

            var formatted = FormatSheetQualifiedAddress(worksheetName, cellAddress);
            if (!string.Equals(txtSingleValueCell.Text, formatted, StringComparison.Ordinal))
            {
                txtSingleValueCell.Text = formatted;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: non-blank input; an Excel application
        /// and active workbook; a parsable address; exactly one cell; not merged; workbook
        /// structure not protected; sheet contents not protected; not inside a table other than
        /// this query's own; and, when interactive, consent to overwrite existing data. Each
        /// failure shows its message only when showErrors is set and returns false. On success the
        /// out values hold the sheet name and absolute A1 address, and the text box shows that
        /// form.
        /// </summary>
        private bool TryResolveSingleValueCell(string input, bool showErrors, bool interactive, out string worksheetName, out string cellAddress)
        {
            worksheetName = null;
            cellAddress = null;

            // Outside SingleValue mode this reports success with both out values left null.
            if (_queryType != QueryType.SingleValue)
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(input))
            {
                if (showErrors)
                {
                    MessageBox.Show("Please choose a cell for the single value output.", "TabWeaver",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                return false;
            }

            var app = Globals.ThisAddIn?.Application;
            var workbook = TaskPaneController.GetActiveWorkbook();

            if (app == null || workbook == null)
            {
                if (showErrors)
                {
                    MessageBox.Show("Excel is not available. Please ensure a workbook is open.", "TabWeaver",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }

            Excel.Worksheet worksheet;
            Excel.Range cell;

            // A thrown error and a false parse result both end in the same catch, so every
            // unresolvable address gets the same message.
            try
            {
                if (!TryParseRangeAddress(app, input, out worksheet, out cell))
                {
                    throw new InvalidOperationException();
                }
            }
            catch
            {
                if (showErrors)
                {
                    MessageBox.Show("The specified cell address could not be resolved. Please enter a valid cell reference (e.g., Sheet1!A1).",
                        "TabWeaver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }

            // CountLarge is read through dynamic so its object value can be compared with 1. A
            // multi-cell range such as A1:B2 counts 4 and is rejected.
            var invalidSelection = cell == null;
            if (!invalidSelection && (dynamic)cell.CountLarge != 1)
            {
                invalidSelection = true;
            }

            if (invalidSelection)
            {
                if (showErrors)
                {
                    MessageBox.Show("Please select exactly one cell.", "TabWeaver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }

            // MergeCells is read through dynamic and is true when the cell belongs to a merged
            // area.
            if (((dynamic)cell).MergeCells)
            {
                if (showErrors)
                {
                    MessageBox.Show("The selected cell is merged. Please choose an unmerged cell.", "TabWeaver",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }

            if (workbook.ProtectStructure)
            {
                if (showErrors)
                {
                    MessageBox.Show("The workbook is protected. Unprotect the workbook before configuring a single value output.",
                        "TabWeaver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }

            if (worksheet.ProtectContents)
            {
                if (showErrors)
                {
                    MessageBox.Show("The worksheet is protected. Unprotect the worksheet before configuring a single value output.",
                        "TabWeaver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }

            // A cell inside any Excel table is refused unless the query being edited owns that
            // table, so re-saving a query does not reject its own location.
            if (IsCellWithinTable(app, worksheet, cell) && !IsCellWithinOwnedSingleValueTable(app, worksheet, cell))
            {
                if (showErrors)
                {
                    MessageBox.Show("The selected cell resides inside an existing Excel table. Please choose a cell outside of any table.",
                        "TabWeaver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return false;
            }

            // The overwrite prompt is skipped when an edited query keeps its original cell.
            var skipOverwritePrompt = ShouldSkipSingleValueOverwritePrompt(worksheet, cell);

            if (interactive && !skipOverwritePrompt)
            {
                try
                {
                    // Value2 gives the raw content. Null and whitespace-only strings count as
                    // empty and raise no prompt. In the prompt, No is the default button, and any
                    // answer other than Yes aborts.
                    dynamic existingValue = cell.Value2;
                    if (existingValue != null && !(existingValue is string str && string.IsNullOrWhiteSpace(str)))
                    {
                        var sheetQualified = FormatSheetQualifiedAddress(worksheet.Name, cell.Address[true, true, Excel.XlReferenceStyle.xlA1]);
                        var result = MessageBox.Show(
                            $"Cell {sheetQualified} already contains data. Overwrite it?",
                            "Overwrite Cell?",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button2);

                        if (result != DialogResult.Yes)
                        {
                            return false;
                        }
                    }
                }
                catch
                {
                    // If value inspection fails, continue without warning.
                }
            }

            // The out values are set only after every check has passed. The address is absolute
            // A1, such as $B$3.
            worksheetName = worksheet.Name;
            cellAddress = cell.Address[true, true, Excel.XlReferenceStyle.xlA1];
            txtSingleValueCell.Text = FormatSheetQualifiedAddress(worksheetName, cellAddress);

            return true;
        }

        /// <summary>
        /// Returns true only when editing an existing SingleValue query whose saved sheet and
        /// address match the target, ignoring case. For example, a saved Data and $B$2 match a
        /// target on sheet Data whose address reads $B$2. A missing value, or a COM failure reading
        /// the sheet name or address, gives false, so the prompt is shown.
        /// </summary>
        private bool ShouldSkipSingleValueOverwritePrompt(Excel.Worksheet worksheet, Excel.Range cell)
        {
            if (_queryType != QueryType.SingleValue)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(_editingQueryId))
            {
                return false;
            }

            if (worksheet == null || cell == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(_originalSingleValueWorksheetName) || string.IsNullOrWhiteSpace(_originalSingleValueCellAddress))
            {
                return false;
            }

            string targetSheet = null;
            string targetAddress = null;

            try
            {
                targetSheet = worksheet.Name;
            }
            catch
            {
                // ignore and fall back to null
            }

            try
            {
                targetAddress = cell.Address[true, true, Excel.XlReferenceStyle.xlA1];
            }
            catch
            {
                // ignore and fall back to null
            }

            if (string.IsNullOrWhiteSpace(targetSheet) || string.IsNullOrWhiteSpace(targetAddress))
            {
                return false;
            }

            return string.Equals(targetSheet, _originalSingleValueWorksheetName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(targetAddress, _originalSingleValueCellAddress, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// First asks Excel to resolve the whole text through Application.Range and succeeds if
        /// that yields a cell with a sheet. If it throws or yields no sheet, the text is split into
        /// sheet and cell parts. The sheet is looked up in the task pane's active workbook, falling
        /// back to the application's active workbook, or the active sheet is used when there is no
        /// sheet part. The cell part is then resolved on that sheet.
        /// </summary>
        private static bool TryParseRangeAddress(Excel.Application app, string input, out Excel.Worksheet worksheet, out Excel.Range cell)
        {
            worksheet = null;
            cell = null;

            if (app == null || string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            try
            {
                cell = app.Range[input];
                worksheet = cell?.Worksheet;
            }
            catch
            {
                cell = null;
            }

            if (cell != null && worksheet != null)
            {
                return true;
            }

            // Manual parse for "Sheet!A1" style addresses
            string sheetName = null;
            string cellAddress = input;
            // The split uses the last '!', so a quoted sheet name containing '!' stays whole:
            // 'A!B'!C3 gives the sheet 'A!B' and the cell C3.
            var exclamationIndex = input.LastIndexOf('!');
            if (exclamationIndex >= 0)
            {
                sheetName = input.Substring(0, exclamationIndex);
                cellAddress = input.Substring(exclamationIndex + 1);
            }

            Excel.Worksheet candidate = null;
            var workbook = TaskPaneController.GetActiveWorkbook() ?? app.ActiveWorkbook;

            if (!string.IsNullOrWhiteSpace(sheetName))
            {
                // Removes the surrounding quotes (the closing one only if present) and undoubles
                // apostrophes, so 'Q1''s Data' becomes Q1's Data. This reverses the quoting done
                // by FormatSheetQualifiedAddress.
                var normalized = sheetName.Trim();
                if (normalized.StartsWith("'", StringComparison.Ordinal))
                {
                    normalized = normalized.Substring(1);
                    if (normalized.EndsWith("'", StringComparison.Ordinal))
                    {
                        normalized = normalized.Substring(0, normalized.Length - 1);
                    }

                    normalized = normalized.Replace("''", "'");
                }

                try
                {
                    // The Worksheets indexer throws for an unknown name; the catch treats that as
                    // no sheet found.
                    candidate = workbook?.Worksheets[normalized] as Excel.Worksheet;
                }
                catch
                {
                    candidate = null;
                }
            }
            else
            {
                // If the active sheet is not a worksheet, the cast yields null and the parse
                // fails.
                candidate = app.ActiveSheet as Excel.Worksheet;
            }

            if (candidate == null)
            {
                return false;
            }

            try
            {
                // The cell part is resolved relative to the chosen sheet and may name more than
                // one cell. The caller checks the count.
                cell = candidate.Range[cellAddress];
                worksheet = candidate;
                return cell != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks each ListObject on the sheet and returns true at the first whose full range
        /// intersects the cell. A COM error during enumeration gives false.
        /// </summary>
        private static bool IsCellWithinTable(Excel.Application app, Excel.Worksheet worksheet, Excel.Range cell)
        {
            if (worksheet == null || cell == null)
            {
                return false;
            }

            try
            {
                foreach (Excel.ListObject table in worksheet.ListObjects)
                {
                    if (app.Intersect(table.Range, cell) != null)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // If table enumeration fails, treat the cell as outside any table.
            }

            return false;
        }

        /// <summary>
        /// Treats a table under the cell as this query's own output when its QueryTable connection
        /// contains "Location=" plus the original or current query name, or its command text
        /// contains either name, case-insensitively. This applies only while editing a SingleValue
        /// query. With no names available, it returns false.
        /// </summary>
        private bool IsCellWithinOwnedSingleValueTable(Excel.Application app, Excel.Worksheet worksheet, Excel.Range cell)
        {
            if (_queryType != QueryType.SingleValue)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(_editingQueryId))
            {
                return false;
            }

            if (worksheet == null || cell == null)
            {
                return false;
            }

            // The case-insensitive set keeps a single entry when the name has not changed.
            var queryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (!string.IsNullOrWhiteSpace(_originalQueryName))
            {
                queryNames.Add(_originalQueryName);
            }

            var fullName = GetFullQueryName();
            if (!string.IsNullOrWhiteSpace(fullName))
            {
                queryNames.Add(fullName);
            }

            if (queryNames.Count == 0)
            {
                return false;
            }

            try
            {
                foreach (Excel.ListObject table in worksheet.ListObjects)
                {
                    Excel.Range tableRange = null;

                    // Each property read has its own guard, so a failure on one table or property
                    // skips that test and moves on to the next.
                    try
                    {
                        tableRange = table.Range;
                    }
                    catch
                    {
                        // If retrieving range fails, attempt other checks.
                    }

                    if (tableRange != null)
                    {
                        Excel.Range intersection = null;

                        try
                        {
                            intersection = app.Intersect(tableRange, cell);
                        }
                        catch
                        {
                            // Ignore intersection errors and continue with heuristics.
                        }

                        if (intersection != null)
                        {
                            string connection = null;
                            try
                            {
                                // Connection and CommandText are kept only when they are strings.
                                // A failed read leaves them null, and that test is skipped.
                                connection = table.QueryTable?.Connection as string;
                            }
                            catch
                            {
                                // Ignore query table access issues.
                            }

                            if (!string.IsNullOrEmpty(connection))
                            {
                                foreach (var name in queryNames)
                                {
                                    // A case-insensitive substring test: the name Sales matches
                                    // any connection containing Location=Sales.
                                    if (connection.IndexOf("Location=" + name, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        return true;
                                    }
                                }
                            }

                            string commandText = null;
                            try
                            {
                                commandText = table.QueryTable?.CommandText as string;
                            }
                            catch
                            {
                                // Ignore query table access issues.
                            }

                            if (!string.IsNullOrWhiteSpace(commandText))
                            {
                                foreach (var name in queryNames)
                                {
                                    if (commandText.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Errors enumerating tables shouldn't break single value validation.
            }

            return false;
        }

        /// <summary>
        /// Quotes the sheet name when it contains a space, '!' or apostrophe, doubling apostrophes.
        /// Q1's Data with $B$2 gives 'Q1''s Data'!$B$2, and Sheet1 with $A$1 gives Sheet1!$A$1. A
        /// blank sheet returns just the address (empty for null), and a blank address returns just
        /// the sheet part.
        /// </summary>
        private static string FormatSheetQualifiedAddress(string sheetName, string cellAddress)
        {
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                return cellAddress ?? string.Empty;
            }

            var needsQuotes = sheetName.Contains(" ") || sheetName.Contains("!") || sheetName.Contains("'");
            var normalized = sheetName;

            if (needsQuotes)
            {
                normalized = "'" + sheetName.Replace("'", "''") + "'";
            }

            if (!string.IsNullOrWhiteSpace(cellAddress))
            {
                return normalized + "!" + cellAddress;
            }

            return normalized;
        }

        /// <summary>
        /// Opens Excel's InputBox with Type 8, which returns a Range for a selection or false on
        /// cancel. The default is A1 on the active sheet. When it closes, the form is shown and
        /// activated again. The picked range is then written to the text box and run through the
        /// full validation with messages and the overwrite prompt.
        /// </summary>
        private void btnPickSingleValueCell_Click(object sender, EventArgs e)
        {
            if (_queryType != QueryType.SingleValue)
            {
                return;
            }

            var app = Globals.ThisAddIn?.Application;
            if (app == null)
            {
                MessageBox.Show("Excel is not available.", "TabWeaver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                var initialCell = ((Excel.Worksheet)app.ActiveSheet).Range["A1"];
                var defaultAddress = FormatSheetQualifiedAddress(((Excel.Worksheet)app.ActiveSheet).Name, initialCell.Address[true, true, Excel.XlReferenceStyle.xlA1]);

                object inputResult = app.InputBox(
                    Prompt: "Select a cell",
                    Title: "We'll place your single value in this cell",
                    Default: defaultAddress,
                    Type: 8);

                Show();
                Activate();

                // Cancel returns false and ends here. Any result that is neither false nor a Range
                // falls through and changes nothing.
                switch (inputResult)
                {
                    case false:
                        return;
                    case Excel.Range cell:
                        var sheetName = cell.Worksheet?.Name;
                        var cellAddress = cell.Address[true, true, Excel.XlReferenceStyle.xlA1];
                        txtSingleValueCell.Text = FormatSheetQualifiedAddress(sheetName, cellAddress);

                        // Run standard validation which will show any relevant error messages
                        if (TryNormalizeSingleValueCellInput(showErrors: true, interactive: true))
                        {
                            // The continue button is re-evaluated only after the picked cell
                            // validates.
                            ValidateContinueButtonEnabled();
                        }
                        break;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // A COM error from Excel during the pick still brings the form back to the front.
                Show();
                Activate();
            }
        }

    }
}
