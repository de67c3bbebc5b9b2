/*
 * Records one Excel cell's formatting into a snapshot: number format, fill, font, alignment, text
 * wrapping, column width and borders. Each property is kept only when it is present and differs
 * from the constant it is compared with, so the snapshot holds just the settings that depart from
 * those values. Each captured border is stored by its index, wrapped in a BorderSnapshot. Reads
 * that may throw are guarded so that one failing property does not stop the rest of the capture.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace TabWeaver.PowerQuery
{
    public static partial class PowerQueryLoader
    {
        private sealed partial class CellFormatSnapshot
        {
            /// <summary>
            /// Only borders whose line style differs from the compared constant get an entry, so an
            /// empty dictionary means no border was captured.
            /// </summary>
            private readonly Dictionary<XlBordersIndex, BorderSnapshot> _borders = new Dictionary<XlBordersIndex, BorderSnapshot>();

            public CellFormatSnapshot(Range cell)
            {
                // A null cell yields a snapshot with nothing recorded instead of throwing.
                if (cell == null)
                {
                    return;
                }

                if (cell.NumberFormat != null)
                {
                    _numberFormat = cell.NumberFormat;
                }

                // Fill colour, pattern and pattern colour are each kept only when non-null and
                // unequal to their own constant, so a cell matching all three leaves these fields
                // unassigned.
                if (cell.Interior.Color != null && cell.Interior.Color != 16777215)
                {
                    _interiorColor = cell.Interior.Color;
                }

                if (cell.Interior.Pattern != null && cell.Interior.Pattern != -4142)
                {
                    _interiorPattern = cell.Interior.Pattern;
                }

                if (cell.Interior.PatternColor != null && cell.Interior.PatternColor != 0)
                {
                    _interiorPatternColor = cell.Interior.PatternColor;
                }

                if (cell.Font.Color != null && cell.Font.Color != 0)
                {
                    _fontColor = cell.Font.Color;
                }

                // Bold and italic are stored only when the property compares equal to true, so
                // false or a null result leaves the field unassigned.
                if (cell.Font.Bold == true)
                {
                    _fontBold = cell.Font.Bold;
                }

                if (cell.Font.Italic == true)
                {
                    _fontItalic = cell.Font.Italic;
                }

                if (cell.Font.Underline != null & cell.Font.Underline != -4142)
                {
                    _fontUnderline = cell.Font.Underline;
                }

                if (cell.Font.Name != null)
                {
                    _fontName = cell.Font.Name;
                }

                if (cell.Font.Size != null)
                {
                    _fontSize = cell.Font.Size;
                }

                if (cell.HorizontalAlignment != null && cell.HorizontalAlignment != 1)
                {
                    _horizontalAlignment = cell.HorizontalAlignment;
                }

                if (cell.VerticalAlignment != null && cell.VerticalAlignment != -4107)
                {
                    _verticalAlignment = cell.VerticalAlignment;
                }

                if (cell.WrapText == true)
                {
                    _wrapText = cell.WrapText;
                }

                // Any exception from reading the column width is swallowed and the width stays
                // unassigned.
                try
                {
                    if (cell.ColumnWidth != null)
                    {
                        _columnWidth = cell.ColumnWidth;
                    }
                }
                catch
                {
                }

                // Every XlBordersIndex value is tried, and one that throws for this cell is
                // skipped so the loop goes on to the next.
                foreach (XlBordersIndex xlBordersIndex in Enum.GetValues(typeof(XlBordersIndex)))
                {
                    try
                    {
                        Border border = cell.Borders[xlBordersIndex];
                        if (border.LineStyle != -4142)
                        {
                            _borders[xlBordersIndex] = new BorderSnapshot(border);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
