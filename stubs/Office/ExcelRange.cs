// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// Written from the add-in's calls: rectangular ranges of a sheet with A1 addresses, the cell
// formatting the add-in snapshots and restores, Resize, Cut and Select.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Reached as Worksheet.Range[...] and Application.Range[...].</summary>
    public class RangeAccessor
    {
        private readonly Func<object, Range> _get;

        internal RangeAccessor(Func<object, Range> get) { _get = get; }

        public Range this[object Cell1] => _get(Cell1);
    }

    /// <summary>Range.Address[RowAbsolute, ColumnAbsolute, ReferenceStyle] (A1 style only); also reads as the absolute A1 text.</summary>
    public class RangeAddress
    {
        private readonly Range _range;

        internal RangeAddress(Range range) { _range = range; }

        public string this[bool RowAbsolute, bool ColumnAbsolute = true, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1]
        {
            get
            {
                string a = Range.CellName(_range.R1, _range.C1, RowAbsolute, ColumnAbsolute);
                // A whole-column or whole-row range is written out with both corners in this stub,
                // such as $A$1:$A$1048576, whereas Excel gives $A:$A.
                if (_range.R1 != _range.R2 || _range.C1 != _range.C2)
                    a += ":" + Range.CellName(_range.R2, _range.C2, RowAbsolute, ColumnAbsolute);
                return a;
            }
        }

        public override string ToString() => this[true, true, XlReferenceStyle.xlA1];
    }

    /// <summary>Range.Resize[RowSize, ColumnSize].</summary>
    public class RangeResize
    {
        private readonly Range _range;

        internal RangeResize(Range range) { _range = range; }

        public Range this[object RowSize, object ColumnSize = null]
        {
            get
            {
                int rows = Range.IsMissing(RowSize) ? _range.R2 - _range.R1 + 1 : Convert.ToInt32(RowSize);
                int cols = Range.IsMissing(ColumnSize) ? _range.C2 - _range.C1 + 1 : Convert.ToInt32(ColumnSize);
                if (rows < 1 || cols < 1) throw new COMException("Resize needs at least one row and one column.");
                return new Range(_range.Sheet, _range.R1, _range.C1, _range.R1 + rows - 1, _range.C1 + cols - 1);
            }
        }
    }

    /// <summary>One rectangular block of cells on a worksheet (rows and columns 1-based).</summary>
    public class Range
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        private enum Kind { Cells, Rows, Columns }

        internal readonly Worksheet Sheet;
        internal readonly int R1, C1, R2, C2;
        private readonly Kind _kind;

        internal Range(Worksheet sheet, int r1, int c1, int r2, int c2) : this(sheet, r1, c1, r2, c2, Kind.Cells) { }

        private Range(Worksheet sheet, int r1, int c1, int r2, int c2, Kind kind)
        {
            if (r1 < 1 || c1 < 1 || r2 > MaxRows || c2 > MaxColumns || r2 < r1 || c2 < c1)
                throw new COMException("The range is outside the sheet.");
            Sheet = sheet;
            R1 = r1; C1 = c1; R2 = r2; C2 = c2;
            _kind = kind;
        }

        public Worksheet Worksheet => Sheet;

        public Application Application => Sheet.Application;

        public int Row => R1;

        public int Column => C1;

        public Range Cells => new Range(Sheet, R1, C1, R2, C2);

        public Range Rows => new Range(Sheet, R1, C1, R2, C2, Kind.Rows);

        public Range Columns => new Range(Sheet, R1, C1, R2, C2, Kind.Columns);

        /// <summary>Cells, rows or columns counted, as Excel does for Range, Range.Rows and Range.Columns.</summary>
        public int Count => _kind == Kind.Rows ? R2 - R1 + 1 : _kind == Kind.Columns ? C2 - C1 + 1 : checked((int)CellCount);

        public dynamic CountLarge => _kind == Kind.Rows ? R2 - R1 + 1L : _kind == Kind.Columns ? C2 - C1 + 1L : CellCount;

        private long CellCount => (long)(R2 - R1 + 1) * (C2 - C1 + 1);

        /// <summary>The cell at (row, column) relative to this range's top-left cell.</summary>
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Convert.ToInt32(RowIndex);
                // Both indexes must convert to numbers here. Excel also accepts a column letter
                // such as "B" as ColumnIndex, which makes Convert.ToInt32 throw in this stub.
                int col = Convert.ToInt32(ColumnIndex);
                return new Range(Sheet, R1 + row - 1, C1 + col - 1, R1 + row - 1, C1 + col - 1);
            }
        }

        public RangeAddress Address => new RangeAddress(this);

        public RangeResize Resize => new RangeResize(this);

        /// <summary>
        /// This is always false in this stub, since it keeps no merged areas. In Excel, merged
        /// cells report true, and a range only partly merged gives null.
        /// </summary>
        public bool MergeCells => false;

        /// <summary>The cell's value: always empty, since nothing writes cell values (a refresh loads no data).</summary>
        public dynamic Value2 => null;

        public dynamic NumberFormat
        {
            get => GetFormat("NumberFormat", "General");
            set => SetFormat("NumberFormat", (object)value);
        }

        public dynamic HorizontalAlignment
        {
            get => GetFormat("HorizontalAlignment", 1);
            set => SetFormat("HorizontalAlignment", (object)value);
        }

        public dynamic VerticalAlignment
        {
            get => GetFormat("VerticalAlignment", -4107);
            set => SetFormat("VerticalAlignment", (object)value);
        }

        public dynamic WrapText
        {
            get => GetFormat("WrapText", false);
            set => SetFormat("WrapText", (object)value);
        }

        public dynamic ColumnWidth
        {
            // Only the first column's width is returned. Excel gives null when the columns of the
            // range differ in width.
            get => Sheet.GetColumnWidth(C1);
            set
            {
                for (int c = C1; c <= C2; c++) Sheet.SetColumnWidth(c, Convert.ToDouble(value));
            }
        }

        public Interior Interior => new Interior(this);

        public Font Font => new Font(this);

        public Borders Borders => new Borders(this);

        /// <summary>Activates the sheet (the stand-in keeps no selection).</summary>
        public object Select()
        {
            Sheet.Activate();
            return true;
        }

        /// <summary>
        /// Moves this block's values and formats to Destination (its top-left cell), together with the
        /// tables and query tables that lie inside the block.
        /// </summary>
        public object Cut(object Destination = null)
        {
            var dest = Destination as Range;
            // Excel's Cut without a destination puts the range on the clipboard; this stub throws
            // instead.
            if (dest == null) throw new COMException("Cut needs a destination range in the stand-in.");
            int dr = dest.R1 - R1, dc = dest.C1 - C1;
            var target = new Range(dest.Sheet, dest.R1, dest.C1, R2 + dr, C2 + dc);

            var moved = new List<KeyValuePair<long, Cell>>();
            foreach (var kv in Sheet.CellsIn(this)) moved.Add(kv);
            foreach (var kv in moved) Sheet.RemoveCell(kv.Key);
            foreach (var kv in Sheet.CellsIn(target)) Sheet.RemoveCell(kv.Key);
            foreach (var kv in moved)
            {
                Worksheet.SplitKey(kv.Key, out int r, out int c);
                dest.Sheet.PutCell(r + dr, c + dc, kv.Value);
            }

            Sheet.MoveObjectsInside(this, dest.Sheet, dr, dc);
            return true;
        }

        internal static bool IsMissing(object o) => o == null || o is System.Reflection.Missing;

        internal bool Contains(Range other) =>
            ReferenceEquals(Sheet, other.Sheet) && other.R1 >= R1 && other.R2 <= R2 && other.C1 >= C1 && other.C2 <= C2;

        internal static Range IntersectOf(Range a, Range b)
        {
            if (!ReferenceEquals(a.Sheet, b.Sheet)) throw new COMException("Intersect needs ranges on one sheet.");
            int r1 = Math.Max(a.R1, b.R1), r2 = Math.Min(a.R2, b.R2);
            int c1 = Math.Max(a.C1, b.C1), c2 = Math.Min(a.C2, b.C2);
            if (r1 > r2 || c1 > c2) return null;
            return new Range(a.Sheet, r1, c1, r2, c2);
        }

        /// <summary>
        /// Formats are read from the top-left cell only. Excel gives null for properties such as
        /// NumberFormat or Font.Bold when the cells of a range differ.
        /// </summary>
        internal object GetFormat(string key, object defaultValue) => Sheet.GetFormat(R1, C1, key) ?? defaultValue;

        internal void SetFormat(string key, object value)
        {
            for (int r = R1; r <= R2; r++)
                for (int c = C1; c <= C2; c++)
                    Sheet.SetFormat(r, c, key, value);
        }

        internal static string ColumnName(int column)
        {
            var sb = new StringBuilder();
            while (column > 0)
            {
                int m = (column - 1) % 26;
                sb.Insert(0, (char)('A' + m));
                column = (column - 1) / 26;
            }
            return sb.ToString();
        }

        internal static string CellName(int row, int column, bool rowAbsolute, bool columnAbsolute) =>
            (columnAbsolute ? "$" : "") + ColumnName(column) + (rowAbsolute ? "$" : "") + row.ToString(CultureInfo.InvariantCulture);

        /// <summary>Parses "A1", "$B$3", "A1:C4" (no sheet part). Returns false for anything else.</summary>
        internal static bool TryParseA1(string text, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = r2 = c2 = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            string[] parts = text.Trim().Split(':');
            if (parts.Length > 2) return false;
            if (!TryParseCell(parts[0], out r1, out c1)) return false;
            if (parts.Length == 1) { r2 = r1; c2 = c1; return true; }
            if (!TryParseCell(parts[1], out r2, out c2)) return false;
            if (r2 < r1) { int t = r1; r1 = r2; r2 = t; }
            if (c2 < c1) { int t = c1; c1 = c2; c2 = t; }
            return true;
        }

        private static bool TryParseCell(string text, out int row, out int col)
        {
            row = col = 0;
            int i = 0;
            string s = text.Trim().ToUpperInvariant();
            if (i < s.Length && s[i] == '$') i++;
            int start = i;
            while (i < s.Length && s[i] >= 'A' && s[i] <= 'Z')
            {
                col = col * 26 + (s[i] - 'A' + 1);
                i++;
                if (col > MaxColumns) return false;
            }
            if (i == start) return false;
            if (i < s.Length && s[i] == '$') i++;
            string digits = s.Substring(i);
            if (digits.Length == 0 || !int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out row)) return false;
            return row >= 1 && row <= MaxRows;
        }
    }

    /// <summary>Fill of a range (read from its first cell, written to every cell).</summary>
    public class Interior
    {
        private readonly Range _range;

        internal Interior(Range range) { _range = range; }

        public dynamic Color { get => _range.GetFormat("Interior.Color", 16777215); set => _range.SetFormat("Interior.Color", (object)value); }

        public dynamic Pattern { get => _range.GetFormat("Interior.Pattern", -4142); set => _range.SetFormat("Interior.Pattern", (object)value); }

        public dynamic PatternColor { get => _range.GetFormat("Interior.PatternColor", 0); set => _range.SetFormat("Interior.PatternColor", (object)value); }
    }

    /// <summary>Font of a range (read from its first cell, written to every cell).</summary>
    public class Font
    {
        private readonly Range _range;

        internal Font(Range range) { _range = range; }

        public dynamic Color { get => _range.GetFormat("Font.Color", 0); set => _range.SetFormat("Font.Color", (object)value); }

        public dynamic Bold { get => _range.GetFormat("Font.Bold", false); set => _range.SetFormat("Font.Bold", (object)value); }

        public dynamic Italic { get => _range.GetFormat("Font.Italic", false); set => _range.SetFormat("Font.Italic", (object)value); }

        public dynamic Underline { get => _range.GetFormat("Font.Underline", -4142); set => _range.SetFormat("Font.Underline", (object)value); }

        public dynamic Name { get => _range.GetFormat("Font.Name", "Calibri"); set => _range.SetFormat("Font.Name", (object)value); }

        public dynamic Size { get => _range.GetFormat("Font.Size", 11.0); set => _range.SetFormat("Font.Size", (object)value); }
    }

    /// <summary>The borders of a range, by XlBordersIndex.</summary>
    public class Borders
    {
        private readonly Range _range;

        internal Borders(Range range) { _range = range; }

        public Border this[XlBordersIndex Index] => new Border(_range, "Border" + (int)Index + ".");
    }

    public class Border
    {
        private readonly Range _range;
        private readonly string _prefix;

        internal Border(Range range, string prefix) { _range = range; _prefix = prefix; }

        public dynamic LineStyle { get => _range.GetFormat(_prefix + "LineStyle", -4142); set => _range.SetFormat(_prefix + "LineStyle", (object)value); }

        public dynamic Weight { get => _range.GetFormat(_prefix + "Weight", 2); set => _range.SetFormat(_prefix + "Weight", (object)value); }

        public dynamic Color { get => _range.GetFormat(_prefix + "Color", 0); set => _range.SetFormat(_prefix + "Color", (object)value); }
    }

    /// <summary>What the sheet stores for one cell: its formatting.</summary>
    internal sealed class Cell
    {
        public Dictionary<string, object> Format;
    }
}
