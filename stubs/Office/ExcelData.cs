// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// Written from the add-in's calls: workbook queries, connections, the data model, tables, query
// tables, pivot caches and tables, and chart objects. They keep what the add-in sets on them.
// Excel's query engine is not rebuilt: a refresh loads no data and only records that it ran
// (RefreshCount on a refreshed connection or pivot table).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Shared list plumbing for the named collections below.</summary>
    public abstract class ExcelCollection<T> : IEnumerable where T : class
    {
        internal ExcelCollection() { }

        internal readonly List<T> List = new List<T>();

        public int Count => List.Count;

        internal abstract string NameOf(T item);

        internal T Find(string name)
        {
            foreach (var item in List)
                if (string.Equals(NameOf(item), name, StringComparison.OrdinalIgnoreCase)) return item;
            return null;
        }

        internal IEnumerable<object> Items() => List.ToArray();

        internal void Attach(T item) => List.Add(item);

        internal void Remove(T item) => List.Remove(item);

        public IEnumerator GetEnumerator() => List.ToArray().GetEnumerator();
    }

    // ───────────── Power Query queries ─────────────

    /// <summary>Workbook.Queries: Add(name, formula), Count, enumeration.</summary>
    public class Queries : ExcelCollection<WorkbookQuery>
    {
        internal override string NameOf(WorkbookQuery item) => item.Name;

        /// <summary>Adds a query; a name already used by another query is refused, as Excel does.</summary>
        public WorkbookQuery Add(string Name, string Formula)
        {
            if (string.IsNullOrWhiteSpace(Name)) throw new COMException("A query needs a name.");
            if (Find(Name) != null) throw new COMException("A query with the name '" + Name + "' already exists.");
            var q = new WorkbookQuery(this, Name, Formula);
            List.Add(q);
            return q;
        }
    }

    public class WorkbookQuery
    {
        private readonly Queries _owner;
        private string _name;

        internal WorkbookQuery(Queries owner, string name, string formula)
        {
            _owner = owner;
            _name = name;
            Formula = formula;
        }

        /// <summary>The query name; renaming to a name another query holds is refused.</summary>
        public string Name
        {
            get => _name;
            set
            {
                if (string.IsNullOrWhiteSpace(value)) throw new COMException("A query needs a name.");
                var other = _owner.Find(value);
                if (other != null && !ReferenceEquals(other, this))
                    throw new COMException("A query with the name '" + value + "' already exists.");
                _name = value;
            }
        }

        /// <summary>The M script.</summary>
        public string Formula { get; set; }

        public void Delete() => _owner.Remove(this);
    }

    // ───────────── Connections ─────────────

    public class Connections : ExcelCollection<WorkbookConnection>
    {
        internal override string NameOf(WorkbookConnection item) => item.Name;

        public WorkbookConnection Add(string Name, string Description, object ConnectionString, object CommandText,
            object lCmdtype = null, object CreateModelConnection = null, object ImportRelationships = null)
        {
            return Add2(Name, Description, ConnectionString, CommandText, lCmdtype, CreateModelConnection, ImportRelationships);
        }

        /// <summary>Adds an OLE DB connection (the connection string starts with OLEDB;), the only kind the add-in makes.</summary>
        public WorkbookConnection Add2(string Name, string Description, object ConnectionString, object CommandText,
            object lCmdtype = null, object CreateModelConnection = null, object ImportRelationships = null)
        {
            string cs = Convert.ToString(ConnectionString) ?? string.Empty;
            if (!cs.StartsWith("OLEDB;", StringComparison.OrdinalIgnoreCase))
                throw new COMException("The connection string is not one the stand-in knows.");

            var conn = new WorkbookConnection(Name);
            conn.OLEDBConnection.Connection = cs;
            conn.OLEDBConnection.CommandText = Range.IsMissing(CommandText) ? null : CommandText;
            List.Add(conn);
            return conn;
        }
    }

    /// <summary>An OLE DB workbook connection.</summary>
    public class WorkbookConnection
    {
        internal WorkbookConnection(string name)
        {
            Name = name;
            OLEDBConnection = new OLEDBConnection();
        }

        public string Name { get; set; }

        public XlConnectionType Type => XlConnectionType.xlConnectionTypeOLEDB;

        public OLEDBConnection OLEDBConnection { get; }

        /// <summary>How many times Refresh ran (the stand-in loads no data).</summary>
        public int RefreshCount { get; private set; }

        public void Refresh() => RefreshCount++;
    }

    public class OLEDBConnection
    {
        public dynamic Connection { get; set; }

        public dynamic CommandText { get; set; }

        public bool BackgroundQuery { get; set; } = true;

        public bool RefreshOnFileOpen { get; set; }

        public bool SavePassword { get; set; }
    }

    // ───────────── Data model ─────────────

    public class Model
    {
        public ModelTables ModelTables { get; } = new ModelTables();

        /// <summary>Refreshes (loads nothing into) the data model.</summary>
        public void Refresh()
        {
        }

        /// <summary>Adds a model table fed by the connection.</summary>
        public WorkbookConnection AddConnection(WorkbookConnection ConnectionToDataSource)
        {
            if (ConnectionToDataSource == null) throw new COMException("AddConnection needs a connection.");
            ModelTables.Attach(new ModelTable(ConnectionToDataSource.Name, ConnectionToDataSource));
            return ConnectionToDataSource;
        }
    }

    public class ModelTables : ExcelCollection<ModelTable>
    {
        internal override string NameOf(ModelTable item) => item.Name;
    }

    public class ModelTable
    {
        internal ModelTable(string name, WorkbookConnection source)
        {
            Name = name;
            SourceWorkbookConnection = source;
        }

        public string Name { get; }

        public WorkbookConnection SourceWorkbookConnection { get; }
    }

    // ───────────── Tables (ListObjects) and query tables ─────────────

    public class ListObjects : ExcelCollection<ListObject>
    {
        private readonly Worksheet _ws;

        internal ListObjects(Worksheet ws) { _ws = ws; }

        internal override string NameOf(ListObject item) => item.Name;

        /// <summary>
        /// Adds a table. xlSrcExternal: Source is the connection string, the table (one empty data row,
        /// one column) starts at Destination and gets a QueryTable. xlSrcRange: Source is the range.
        /// XlListObjectHasHeaders xlNo shows no header row; otherwise the first row is the header.
        /// </summary>
        public ListObject Add(XlListObjectSourceType SourceType, object Source, object LinkSource,
            XlYesNoGuess XlListObjectHasHeaders, object Destination)
        {
            bool headers = XlListObjectHasHeaders != XlYesNoGuess.xlNo;
            ListObject lo;
            if (SourceType == XlListObjectSourceType.xlSrcExternal)
            {
                var dest = Destination as Range ?? throw new COMException("An external table needs a destination cell.");
                if (!ReferenceEquals(dest.Sheet, _ws)) throw new COMException("The destination is on another sheet.");
                string cs = Source as string;
                if (string.IsNullOrEmpty(cs)) throw new COMException("An external table needs a connection string.");
                lo = new ListObject(_ws, dest.R1, dest.C1, 1, 1, headers);
                // The table's query table reads through a workbook connection: the one with the same
                // connection string, else a new one.
                var conn = _ws.Workbook.Connections.List.Find(c =>
                    string.Equals(Convert.ToString(c.OLEDBConnection?.Connection), cs, StringComparison.OrdinalIgnoreCase));
                if (conn == null)
                {
                    string name = "Connection";
                    for (int n = 1; _ws.Workbook.Connections.Find(name) != null; n++) name = "Connection" + n;
                    conn = _ws.Workbook.Connections.Add2(name, string.Empty, cs, null);
                }
                lo.QueryTable = new QueryTable(_ws, dest.R1, dest.C1) { ListObject = lo, WorkbookConnection = conn };
            }
            else if (SourceType == XlListObjectSourceType.xlSrcRange)
            {
                var src = Source as Range ?? throw new COMException("A range table needs a source range.");
                if (!ReferenceEquals(src.Sheet, _ws)) throw new COMException("The source is on another sheet.");
                int height = src.R2 - src.R1 + 1;
                int dataRows = headers ? Math.Max(1, height - 1) : height;
                lo = new ListObject(_ws, src.R1, src.C1, dataRows, src.C2 - src.C1 + 1, headers);
            }
            else
            {
                throw new COMException("The stand-in makes tables from a range or an external source only.");
            }

            foreach (ListObject other in List)
                if (Range.IntersectOf(other.Range, lo.Range) != null)
                    throw new COMException("A table cannot overlap another table.");

            lo.SetDefaultName();
            List.Add(lo);
            return lo;
        }
    }

    public class ListObject
    {
        private int _row, _col, _dataRows, _cols;
        private bool _showHeaders;
        private string _name;

        internal ListObject(Worksheet ws, int row, int col, int dataRows, int cols, bool showHeaders)
        {
            Sheet = ws;
            _row = row; _col = col; _dataRows = dataRows; _cols = cols;
            _showHeaders = showHeaders;
        }

        internal Worksheet Sheet { get; set; }

        internal int TopRow => _row;
        internal int LeftColumn => _col;
        internal int DataRows => _dataRows;
        internal int ColumnCount => _cols;

        public dynamic Parent => Sheet;

        /// <summary>Table names are unique in the workbook.</summary>
        public string Name
        {
            get => _name;
            set
            {
                if (string.IsNullOrWhiteSpace(value) || value.IndexOf(' ') >= 0)
                    throw new COMException("The table name '" + value + "' is not valid.");
                foreach (var lo in Sheet.Workbook.AllListObjects())
                    if (!ReferenceEquals(lo, this) && string.Equals(lo.Name, value, StringComparison.OrdinalIgnoreCase))
                        throw new COMException("A table named '" + value + "' already exists.");
                _name = value;
            }
        }

        /// <summary>The whole table: the header row (when shown) and the data rows.</summary>
        public Range Range => new Range(Sheet, _row, _col, _row + (_showHeaders ? 1 : 0) + _dataRows - 1, _col + _cols - 1);

        public Range DataBodyRange
        {
            get
            {
                int top = _row + (_showHeaders ? 1 : 0);
                return new Range(Sheet, top, _col, top + _dataRows - 1, _col + _cols - 1);
            }
        }

        /// <summary>Set for tables made from an external source.</summary>
        public QueryTable QueryTable { get; internal set; }

        /// <summary>Hiding the header row leaves the data rows where they are.</summary>
        public bool ShowHeaders
        {
            get => _showHeaders;
            set
            {
                if (value == _showHeaders) return;
                if (value)
                {
                    if (_row == 1) throw new COMException("There is no room for a header row above the table.");
                    _row--;
                }
                else
                {
                    Sheet.ClearCells(new Range(Sheet, _row, _col, _row, _col + _cols - 1));
                    _row++;
                }
                _showHeaders = value;
            }
        }

        public bool ShowTableStyleRowStripes { get; set; } = true;

        public bool ShowTableStyleColumnStripes { get; set; }

        public bool ShowTableStyleFirstColumn { get; set; }

        public bool ShowTableStyleLastColumn { get; set; }

        /// <summary>The table style name ("" for none).</summary>
        public dynamic TableStyle { get; set; } = "TableStyleMedium2";

        /// <summary>Removes the table and clears its cells.</summary>
        public void Delete()
        {
            Sheet.ClearCells(Range);
            Sheet.ListObjects.Remove(this);
        }

        internal void SetDefaultName()
        {
            int n = 1;
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var lo in Sheet.Workbook.AllListObjects()) if (lo.Name != null) used.Add(lo.Name);
            while (used.Contains("Table" + n)) n++;
            _name = "Table" + n;
        }

        internal void MoveBy(int dr, int dc)
        {
            _row += dr;
            _col += dc;
        }

        internal void Restore(string name, bool showHeaders)
        {
            _name = name;
            _showHeaders = showHeaders;
        }
    }

    public class QueryTables : ExcelCollection<QueryTable>
    {
        private readonly Worksheet _ws;

        internal QueryTables(Worksheet ws) { _ws = ws; }

        internal override string NameOf(QueryTable item) => item.Name;

        /// <summary>Adds a query table whose results go to Destination.</summary>
        public QueryTable Add(object Connection, Range Destination, object Sql = null)
        {
            if (Destination == null || !ReferenceEquals(Destination.Sheet, _ws)) throw new COMException("The destination must be a cell of this sheet.");
            var qt = new QueryTable(_ws, Destination.R1, Destination.C1) { Connection = Connection };
            if (!Range.IsMissing(Sql)) qt.CommandText = Sql;
            qt.Name = "ExternalData_" + (List.Count + 1);
            List.Add(qt);
            return qt;
        }
    }

    public class QueryTable
    {
        private Worksheet _sheet;
        private int _row, _col;

        internal QueryTable(Worksheet ws, int row, int col)
        {
            _sheet = ws;
            _row = row;
            _col = col;
        }

        internal int DestRow => _row;
        internal int DestColumn => _col;

        public string Name { get; set; }

        /// <summary>Set for a table's query table: Connection and CommandText are then the connection's.</summary>
        public WorkbookConnection WorkbookConnection { get; internal set; }

        private object _connection, _commandText;

        public dynamic Connection
        {
            get => WorkbookConnection != null ? WorkbookConnection.OLEDBConnection.Connection : _connection;
            set { if (WorkbookConnection != null) WorkbookConnection.OLEDBConnection.Connection = value; else _connection = value; }
        }

        public dynamic CommandText
        {
            get => WorkbookConnection != null ? WorkbookConnection.OLEDBConnection.CommandText : _commandText;
            set { if (WorkbookConnection != null) WorkbookConnection.OLEDBConnection.CommandText = value; else _commandText = value; }
        }

        public XlCmdType CommandType { get; set; } = XlCmdType.xlCmdSql;

        public bool AdjustColumnWidth { get; set; } = true;

        public XlCellInsertionMode RefreshStyle { get; set; }

        public bool RowNumbers { get; set; }

        public bool PreserveFormatting { get; set; } = true;

        public bool EnableEditing { get; set; } = true;

        /// <summary>Set when the query table belongs to a table.</summary>
        public ListObject ListObject { get; internal set; }

        /// <summary>Where the results are: the table's data rows, or the destination cell.</summary>
        public Range ResultRange => ListObject != null ? ListObject.DataBodyRange : new Range(_sheet, _row, _col, _row, _col);

        /// <summary>Refreshes (loads nothing into) the query table.</summary>
        public bool Refresh(object BackgroundQuery = null) => true;

        internal void MoveTo(Worksheet target, int dr, int dc)
        {
            _sheet = target;
            _row += dr;
            _col += dc;
        }
    }

    // ───────────── Pivot caches and tables ─────────────

    public class PivotCaches : ExcelCollection<PivotCache>
    {
        internal override string NameOf(PivotCache item) => null;

        /// <summary>A cache over a workbook connection (xlExternal).</summary>
        public PivotCache Create(XlPivotTableSourceType SourceType, object SourceData = null, object Version = null)
        {
            var cache = new PivotCache(SourceData as WorkbookConnection);
            List.Add(cache);
            return cache;
        }
    }

    public class PivotCache
    {
        private object _connection, _commandText;

        internal PivotCache(WorkbookConnection connection)
        {
            WorkbookConnection = connection;
        }

        /// <summary>The workbook connection the cache reads.</summary>
        public WorkbookConnection WorkbookConnection { get; }

        /// <summary>The connection string: what was set, else that of the workbook connection.</summary>
        public dynamic Connection
        {
            get => _connection ?? WorkbookConnection?.OLEDBConnection?.Connection;
            set => _connection = value;
        }

        public dynamic CommandText
        {
            get => _commandText ?? WorkbookConnection?.OLEDBConnection?.CommandText;
            set => _commandText = value;
        }

        internal object OwnConnection => _connection;
        internal object OwnCommandText => _commandText;

        /// <summary>Refreshes (loads nothing into) the cache.</summary>
        public void Refresh()
        {
        }

        /// <summary>Places a pivot table on the destination's sheet.</summary>
        public PivotTable CreatePivotTable(object TableDestination, object TableName = null, object ReadData = null, object DefaultVersion = null)
        {
            Range dest = TableDestination as Range;
            if (dest == null) throw new COMException("A pivot table needs a destination.");
            var pts = dest.Sheet.PivotTableList;
            string name = TableName as string;
            if (string.IsNullOrEmpty(name))
            {
                int n = 1;
                while (pts.Find("PivotTable" + n) != null) n++;
                name = "PivotTable" + n;
            }
            else if (pts.Find(name) != null)
            {
                throw new COMException("A pivot table named '" + name + "' already exists on the sheet.");
            }
            var pt = new PivotTable(dest.Sheet, this, name, dest.R1, dest.C1);
            pts.Attach(pt);
            return pt;
        }
    }

    public class PivotTables : ExcelCollection<PivotTable>
    {
        internal override string NameOf(PivotTable item) => item.Name;
    }

    public class PivotTable
    {
        private readonly PivotCache _cache;
        private string _name;

        internal PivotTable(Worksheet ws, PivotCache cache, string name, int row, int col)
        {
            Sheet = ws;
            _cache = cache;
            _name = name;
            Row = row;
            Column = col;
        }

        internal Worksheet Sheet { get; }
        internal int Row { get; }
        internal int Column { get; }

        public dynamic Parent => Sheet;

        /// <summary>Pivot table names are unique on their sheet.</summary>
        public string Name
        {
            get => _name;
            set
            {
                var other = Sheet.PivotTableList.Find(value);
                if (string.IsNullOrWhiteSpace(value) || (other != null && !ReferenceEquals(other, this)))
                    throw new COMException("The pivot table name '" + value + "' is not valid or already used.");
                _name = value;
            }
        }

        public PivotCache PivotCache() => _cache;

        public string NullString { get; set; } = string.Empty;

        public bool HasAutoFormat { get; set; } = true;

        /// <summary>The pivot table's cells: its top-left cell, since the stand-in loads no data.</summary>
        public Range TableRange2 => new Range(Sheet, Row, Column, Row, Column);

        /// <summary>How many times RefreshTable ran (the stand-in loads no data).</summary>
        public int RefreshCount { get; private set; }

        public bool RefreshTable()
        {
            RefreshCount++;
            return true;
        }
    }

    // ───────────── Charts ─────────────

    public class ChartObjects : ExcelCollection<ChartObject>
    {
        private int _counter;

        internal override string NameOf(ChartObject item) => item.Name;

        public ChartObject Add(double Left, double Top, double Width, double Height)
        {
            var co = new ChartObject { Name = "Chart " + (++_counter) };
            List.Add(co);
            return co;
        }
    }

    public class ChartObject
    {
        public string Name { get; set; }

        public Chart Chart { get; } = new Chart();
    }

    public class Chart
    {
        public XlChartType ChartType { get; set; } = XlChartType.xlColumnClustered;

        public bool HasPivotFields { get; set; }

        public bool ShowAllFieldButtons { get; set; } = true;

        /// <summary>The source range given to SetSourceData.</summary>
        public Range SourceRange { get; private set; }

        /// <summary>Set when the source range is a pivot table's: the chart is then a pivot chart.</summary>
        public PivotLayout PivotLayout { get; private set; }

        public void SetSourceData(Range Source, object PlotBy = null)
        {
            SourceRange = Source ?? throw new COMException("SetSourceData needs a range.");
            PivotLayout = null;
            foreach (PivotTable pt in Source.Sheet.PivotTableList)
                if (Range.IntersectOf(pt.TableRange2, Source) != null)
                {
                    PivotLayout = new PivotLayout(pt);
                    break;
                }
        }
    }

    public class PivotLayout
    {
        internal PivotLayout(PivotTable pt) { PivotTable = pt; }

        public PivotTable PivotTable { get; }
    }
}
