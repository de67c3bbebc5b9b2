/*
 * Restores saved formatting onto an Excel cell: number format, fill, font, alignment, wrapping,
 * column width and borders. Only fields holding a non-null value are written, so a null field
 * leaves that property of the target cell as it is. Column width and each border are written
 * inside their own try blocks, so a failure there is silently dropped and the remaining borders
 * are still applied.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver.PowerQuery
{
    public static partial class PowerQueryLoader
    {
        private sealed partial class CellFormatSnapshot
        {
            public void Apply(Excel.Range cell)
            {
                // A null cell returns before any property is touched.
                if (cell is null) return;

                if (_numberFormat != null) cell.NumberFormat = _numberFormat;

                if (_interiorColor != null) cell.Interior.Color = _interiorColor;
                if (_interiorPattern != null) cell.Interior.Pattern = _interiorPattern;
                if (_interiorPatternColor != null) cell.Interior.PatternColor = _interiorPatternColor;

                if (_fontColor != null) cell.Font.Color = _fontColor;
                if (_fontBold != null) cell.Font.Bold = _fontBold;
                if (_fontItalic != null) cell.Font.Italic = _fontItalic;
                if (_fontUnderline != null) cell.Font.Underline = _fontUnderline;
                if (_fontName != null) cell.Font.Name = _fontName;
                if (_fontSize != null) cell.Font.Size = _fontSize;

                if (_horizontalAlignment != null) cell.HorizontalAlignment = _horizontalAlignment;
                if (_verticalAlignment != null) cell.VerticalAlignment = _verticalAlignment;
                if (_wrapText != null) cell.WrapText = _wrapText;

                // Best-effort: setting the column width can throw.
                try
                {
                    if (_columnWidth != null) cell.ColumnWidth = _columnWidth;
                }
                catch
                {
                    // ignore
                }

                // Each entry's key indexes the cell's Borders collection; a failure on one border
                // skips only that border.
                foreach (var kvp in _borders)
                {
                    try
                    {
                        kvp.Value.Apply(cell.Borders[kvp.Key]);
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }

            /// <summary>
            /// Holds the line style, weight and colour read from one border; a null border yields
            /// all three as null.
            /// </summary>
            private sealed class BorderSnapshot
            {
                private readonly object _lineStyle;
                private readonly object _weight;
                private readonly object _color;

                public BorderSnapshot(Excel.Border border)
                {
                    _lineStyle = border?.LineStyle;
                    _weight = border?.Weight;
                    _color = border?.Color;
                }

                public void Apply(Excel.Border border)
                {
                    // A captured line style whose string form is "-4142" skips the whole border,
                    // and this check runs before the null check on the target.
                    if (_lineStyle?.ToString() == "-4142") return;
                    if (border is null) return;

                    // Each property is written only when it was captured as non-null.
                    if (_lineStyle != null) border.LineStyle = _lineStyle;
                    if (_weight != null) border.Weight = _weight;
                    if (_color != null) border.Color = _color;
                }
            }
        }
    }
}
