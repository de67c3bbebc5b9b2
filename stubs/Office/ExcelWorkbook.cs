// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// Written from the add-in's calls: workbooks, their sheets (add, delete, name, visibility)
// and the cells a sheet stores.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>A workbook: sheets, custom XML parts, connections, queries, pivot caches and the data model.</summary>
    public class Workbook
    {
        internal Workbook(Application app, string name)
        {
            Application = app;
            Name = name;
            Worksheets = new Sheets(this);
            Connections = new Connections();
            Queries = new Queries();
            Model = new Model();
        }

        public Application Application { get; }

        public string Name { get; internal set; }

        /// <summary>The file path; for a workbook never saved, its name.</summary>
        public string FullName { get => _fullName ?? Name; internal set => _fullName = value; }

        private string _fullName;

        public Sheets Worksheets { get; }

        public dynamic ActiveSheet => ActiveWorksheet;

        internal Worksheet ActiveWorksheet { get; set; }

        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLParts();

        public Connections Connections { get; }

        /// <summary>The workbook's Power Query queries (the add-in reaches them through dynamic).</summary>
        public Queries Queries { get; }

        public Model Model { get; }

        internal PivotCaches PivotCacheList { get; } = new PivotCaches();

        public PivotCaches PivotCaches() => PivotCacheList;

        /// <summary>
        /// Excel's Workbook.ProtectStructure is read-only and changes only through Protect and
        /// Unprotect; this one can be set directly.
        /// </summary>
        public bool ProtectStructure { get; set; }

        /// <summary>Writes the workbook to its file (the stand-in's own XML format). A workbook never saved needs SaveAs.</summary>
        public void Save()
        {
            // A workbook never saved throws here, unlike Excel, which saves it under its name in
            // the default file folder.
            if (_fullName == null)
                throw new COMException("The workbook has no file yet: use SaveAs(path).");
            WorkbookFile.Save(this, FullName);
        }

        public void SaveAs(object Filename = null, object FileFormat = null)
        {
            string path = System.IO.Path.GetFullPath(Convert.ToString(Filename));
            WorkbookFile.Save(this, path);
            FullName = path;
            Name = System.IO.Path.GetFileName(path);
        }

        /// <summary>Makes this the active workbook (raises WorkbookActivate when it was not).</summary>
        public void Activate() => Application.SetActiveWorkbook(this);

        internal void AddFirstSheet()
        {
            var ws = Worksheets.Create("Sheet1", 0);
            ActiveWorksheet = ws;
        }

        internal Worksheet FindSheet(string name)
        {
            foreach (Worksheet ws in Worksheets)
                if (string.Equals(ws.Name, name, StringComparison.OrdinalIgnoreCase)) return ws;
            return null;
        }

        internal IEnumerable<ListObject> AllListObjects()
        {
            foreach (Worksheet ws in Worksheets)
                foreach (ListObject lo in ws.ListObjects)
                    yield return lo;
        }
    }

    /// <summary>The worksheets of a workbook, in tab order.</summary>
    public class Sheets : IEnumerable
    {
        private readonly Workbook _wb;
        private readonly List<Worksheet> _sheets = new List<Worksheet>();
        private int _counter;

        internal Sheets(Workbook wb) { _wb = wb; }

        /// <summary>A sheet by name.</summary>
        public dynamic this[object Index]
        {
            get
            {
                // Every index is looked up as a name, so an integer such as 1 finds only a sheet
                // named "1", unlike Excel, where a number picks a sheet by its 1-based position.
                var ws = _wb.FindSheet(Convert.ToString(Index));
                if (ws == null) throw new COMException("No sheet named " + Index + ".");
                return ws;
            }
        }

        /// <summary>Adds a sheet named SheetN before the active sheet and activates it.</summary>
        public dynamic Add()
        {
            int pos = _wb.ActiveWorksheet != null ? _sheets.IndexOf(_wb.ActiveWorksheet) : _sheets.Count;
            if (pos < 0) pos = _sheets.Count;

            string name;
            do { name = "Sheet" + (++_counter); } while (_wb.FindSheet(name) != null);
            var ws = Create(name, pos);
            ws.Activate();
            return ws;
        }

        internal Worksheet Create(string name, int position)
        {
            var ws = new Worksheet(_wb, name);
            _sheets.Insert(position, ws);
            if (name.StartsWith("Sheet", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(name.Substring(5), out int n) && n > _counter) _counter = n;
            return ws;
        }

        internal void Remove(Worksheet ws) => _sheets.Remove(ws);

        public IEnumerator GetEnumerator() => new List<Worksheet>(_sheets).GetEnumerator();
    }

    /// <summary>A worksheet: cells, tables, query tables, pivot tables and charts.</summary>
    public class Worksheet
    {
        private readonly Dictionary<long, Cell> _cells = new Dictionary<long, Cell>();
        private readonly Dictionary<int, double> _columnWidths = new Dictionary<int, double>();
        private string _name;
        private XlSheetVisibility _visible = XlSheetVisibility.xlSheetVisible;

        internal Worksheet(Workbook wb, string name)
        {
            Workbook = wb;
            _name = name;
            Range = new RangeAccessor(ResolveRange);
            ListObjects = new ListObjects(this);
            QueryTables = new QueryTables(this);
            PivotTableList = new PivotTables();
            ChartObjectList = new ChartObjects();
        }

        internal Workbook Workbook { get; private set; }

        public Application Application => Workbook.Application;

        public dynamic Parent => Workbook;

        /// <summary>The sheet name; Excel's rules apply (1-31 characters, none of : \ / ? * [ ], unique).</summary>
        public string Name
        {
            get => _name;
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(new[] { ':', '\\', '/', '?', '*', '[', ']' }) >= 0
                    || value.StartsWith("'") || value.EndsWith("'"))
                    throw new COMException("The sheet name '" + value + "' is not valid.");
                var other = Workbook.FindSheet(value);
                if (other != null && !ReferenceEquals(other, this))
                    throw new COMException("A sheet named '" + value + "' already exists.");
                _name = value;
            }
        }

        /// <summary>Visibility; the last visible sheet cannot be hidden.</summary>
        public XlSheetVisibility Visible
        {
            get => _visible;
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible && _visible == XlSheetVisibility.xlSheetVisible && VisibleSheetCount() <= 1)
                    throw new COMException("A workbook must contain at least one visible worksheet.");
                _visible = value;
                if (value != XlSheetVisibility.xlSheetVisible && ReferenceEquals(Workbook.ActiveWorksheet, this))
                    Workbook.ActiveWorksheet = FirstVisibleSheet();
            }
        }

        /// <summary>
        /// Excel's Worksheet.ProtectContents is read-only and changes only through Protect and
        /// Unprotect; this one can be set directly.
        /// </summary>
        public bool ProtectContents { get; set; }

        public RangeAccessor Range { get; }

        public Range Cells => new Range(this, 1, 1, Interop.Excel.Range.MaxRows, Interop.Excel.Range.MaxColumns);

        public ListObjects ListObjects { get; }

        public QueryTables QueryTables { get; }

        internal PivotTables PivotTableList { get; }

        internal ChartObjects ChartObjectList { get; }

        /// <summary>The PivotTables collection (the add-in passes no index).</summary>
        public dynamic PivotTables(object Index = null) => PivotTableList;

        /// <summary>The ChartObjects collection (the add-in passes no index).</summary>
        public dynamic ChartObjects(object Index = null) => ChartObjectList;

        /// <summary>Makes this the active sheet of its workbook and its workbook the active one.</summary>
        public void Activate()
        {
            if (_visible != XlSheetVisibility.xlSheetVisible)
                throw new COMException("A hidden sheet cannot be activated.");
            Workbook.ActiveWorksheet = this;
            Workbook.Activate();
        }

        /// <summary>Removes the sheet with everything on it; the last visible sheet cannot be deleted.</summary>
        public bool Delete()
        {
            if (_visible == XlSheetVisibility.xlSheetVisible && VisibleSheetCount() <= 1)
                throw new COMException("A workbook must contain at least one visible worksheet.");
            var wb = Workbook;
            wb.Worksheets.Remove(this);
            if (ReferenceEquals(wb.ActiveWorksheet, this)) wb.ActiveWorksheet = FirstVisibleSheet(wb);
            // This always returns true and never asks for confirmation, while Excel prompts before
            // deleting when Application.DisplayAlerts is true.
            return true;
        }

        private int VisibleSheetCount()
        {
            int n = 0;
            foreach (Worksheet ws in Workbook.Worksheets)
                if (ws._visible == XlSheetVisibility.xlSheetVisible) n++;
            return n;
        }

        private Worksheet FirstVisibleSheet() => FirstVisibleSheet(Workbook);

        private static Worksheet FirstVisibleSheet(Workbook wb)
        {
            foreach (Worksheet ws in wb.Worksheets)
                if (ws._visible == XlSheetVisibility.xlSheetVisible) return ws;
            return null;
        }

        private Range ResolveRange(object cell)
        {
            string text = Convert.ToString(cell) ?? string.Empty;
            int bang = text.LastIndexOf('!');
            if (bang >= 0)
            {
                string sheet = text.Substring(0, bang).Trim();
                if (sheet.Length >= 2 && sheet.StartsWith("'") && sheet.EndsWith("'"))
                    sheet = sheet.Substring(1, sheet.Length - 2).Replace("''", "'");
                if (!string.Equals(sheet, _name, StringComparison.OrdinalIgnoreCase))
                    throw new COMException("The reference is on another sheet.");
                text = text.Substring(bang + 1);
            }
            if (!Interop.Excel.Range.TryParseA1(text, out int r1, out int c1, out int r2, out int c2))
                throw new COMException("'" + text + "' is not a valid cell reference.");
            return new Range(this, r1, c1, r2, c2);
        }

        // ---- cell store ----

        internal static long Key(int row, int col) => (long)row * (Interop.Excel.Range.MaxColumns + 1) + col;

        internal static void SplitKey(long key, out int row, out int col)
        {
            row = (int)(key / (Interop.Excel.Range.MaxColumns + 1));
            col = (int)(key % (Interop.Excel.Range.MaxColumns + 1));
        }

        internal object GetFormat(int row, int col, string key) =>
            _cells.TryGetValue(Key(row, col), out var c) && c.Format != null && c.Format.TryGetValue(key, out var v) ? v : null;

        internal void SetFormat(int row, int col, string key, object value)
        {
            long k = Key(row, col);
            if (!_cells.TryGetValue(k, out var cell)) _cells[k] = cell = new Cell();
            if (cell.Format == null) cell.Format = new Dictionary<string, object>();
            cell.Format[key] = value;
        }

        internal IEnumerable<KeyValuePair<long, Cell>> CellsIn(Range r)
        {
            var list = new List<KeyValuePair<long, Cell>>();
            foreach (var kv in _cells)
            {
                SplitKey(kv.Key, out int row, out int col);
                if (row >= r.R1 && row <= r.R2 && col >= r.C1 && col <= r.C2) list.Add(kv);
            }
            return list;
        }

        internal void RemoveCell(long key) => _cells.Remove(key);

        internal void PutCell(int row, int col, Cell cell) => _cells[Key(row, col)] = cell;

        internal void ClearCells(Range r)
        {
            foreach (var kv in CellsIn(r)) _cells.Remove(kv.Key);
        }

        internal double GetColumnWidth(int col) => _columnWidths.TryGetValue(col, out var w) ? w : 8.43;

        internal void SetColumnWidth(int col, double width) => _columnWidths[col] = width;

        /// <summary>Moves the tables and sheet query tables that lie inside 'block' by (dr, dc), onto 'target'.</summary>
        internal void MoveObjectsInside(Range block, Worksheet target, int dr, int dc)
        {
            foreach (ListObject lo in new List<object>(ListObjects.Items()).ConvertAll(o => (ListObject)o))
            {
                if (!block.Contains(lo.Range)) continue;
                lo.MoveBy(dr, dc);
                lo.QueryTable?.MoveTo(target, dr, dc);
                if (!ReferenceEquals(target, this))
                {
                    ListObjects.Remove(lo);
                    lo.Sheet = target;
                    target.ListObjects.Attach(lo);
                }
            }
            foreach (QueryTable qt in new List<object>(QueryTables.Items()).ConvertAll(o => (QueryTable)o))
            {
                var rr = qt.ResultRange;
                if (rr == null || !block.Contains(rr)) continue;
                qt.MoveTo(target, dr, dc);
                if (!ReferenceEquals(target, this))
                {
                    QueryTables.Remove(qt);
                    target.QueryTables.Attach(qt);
                }
            }
        }
    }
}
