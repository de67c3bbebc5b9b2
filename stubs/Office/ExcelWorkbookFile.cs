// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// The stand-in's own workbook file: plain XML holding the sheets (cell formats, column widths),
// tables, query tables, pivot caches and tables, charts, connections, the data model, the
// workbook queries and the custom XML parts. Written by Workbook.Save/SaveAs, read by
// Workbooks.Open. It is not the .xlsx format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    internal static class WorkbookFile
    {
        private const string RootName = "ExcelStandInWorkbook";

        internal static void Save(Workbook wb, string path)
        {
            var root = new XElement(RootName, new XAttribute("version", "1"),
                new XAttribute("activeSheet", wb.ActiveWorksheet?.Name ?? string.Empty),
                new XAttribute("protectStructure", wb.ProtectStructure));

            var caches = wb.PivotCacheList.List;
            foreach (var pc in caches)
            {
                var e = new XElement("PivotCache",
                    new XAttribute("connectionName", pc.WorkbookConnection?.Name ?? string.Empty));
                AddTyped(e, "Connection", pc.OwnConnection);
                AddTyped(e, "CommandText", pc.OwnCommandText);
                root.Add(e);
            }

            foreach (Worksheet ws in wb.Worksheets)
            {
                var se = new XElement("Sheet", new XAttribute("name", ws.Name), new XAttribute("visible", (int)ws.Visible),
                    new XAttribute("protectContents", ws.ProtectContents));
                foreach (var kv in ws.ColumnWidths())
                    se.Add(new XElement("Column", new XAttribute("index", kv.Key), new XAttribute("width", Num(kv.Value))));
                foreach (var kv in ws.AllCells().OrderBy(k => k.Key))
                {
                    Worksheet.SplitKey(kv.Key, out int r, out int c);
                    var ce = new XElement("Cell", new XAttribute("row", r), new XAttribute("col", c));
                    if (kv.Value.Format != null)
                        foreach (var f in kv.Value.Format)
                        {
                            var fe = new XElement("Format", new XAttribute("key", f.Key));
                            SetTyped(fe, f.Value);
                            ce.Add(fe);
                        }
                    se.Add(ce);
                }
                foreach (ListObject lo in ws.ListObjects)
                {
                    var le = new XElement("ListObject",
                        new XAttribute("name", lo.Name),
                        new XAttribute("row", lo.TopRow), new XAttribute("col", lo.LeftColumn),
                        new XAttribute("dataRows", lo.DataRows), new XAttribute("cols", lo.ColumnCount),
                        new XAttribute("showHeaders", lo.ShowHeaders),
                        new XAttribute("rowStripes", lo.ShowTableStyleRowStripes),
                        new XAttribute("columnStripes", lo.ShowTableStyleColumnStripes),
                        new XAttribute("firstColumn", lo.ShowTableStyleFirstColumn),
                        new XAttribute("lastColumn", lo.ShowTableStyleLastColumn));
                    AddTyped(le, "TableStyle", (object)lo.TableStyle);
                    if (lo.QueryTable != null) le.Add(QueryTableElement(lo.QueryTable));
                    se.Add(le);
                }
                foreach (QueryTable qt in ws.QueryTables)
                    se.Add(QueryTableElement(qt));
                foreach (PivotTable pt in ws.PivotTableList)
                    se.Add(new XElement("PivotTable", new XAttribute("name", pt.Name),
                        new XAttribute("row", pt.Row), new XAttribute("col", pt.Column),
                        new XAttribute("cache", caches.IndexOf(pt.PivotCache())),
                        new XAttribute("nullString", pt.NullString ?? string.Empty),
                        new XAttribute("hasAutoFormat", pt.HasAutoFormat)));
                foreach (ChartObject co in ws.ChartObjectList)
                {
                    var src = co.Chart.SourceRange;
                    se.Add(new XElement("ChartObject", new XAttribute("name", co.Name ?? string.Empty),
                        new XAttribute("chartType", (int)co.Chart.ChartType),
                        new XAttribute("hasPivotFields", co.Chart.HasPivotFields),
                        new XAttribute("showAllFieldButtons", co.Chart.ShowAllFieldButtons),
                        new XAttribute("sourceSheet", src?.Sheet.Name ?? string.Empty),
                        new XAttribute("source", src != null ? src.Address.ToString() : string.Empty)));
                }
                root.Add(se);
            }

            foreach (WorkbookConnection conn in wb.Connections)
            {
                var e = new XElement("Connection", new XAttribute("name", conn.Name ?? string.Empty));
                var o = conn.OLEDBConnection;
                AddTyped(e, "Connection", (object)o.Connection);
                AddTyped(e, "CommandText", (object)o.CommandText);
                e.Add(new XAttribute("backgroundQuery", o.BackgroundQuery),
                    new XAttribute("refreshOnFileOpen", o.RefreshOnFileOpen),
                    new XAttribute("savePassword", o.SavePassword));
                root.Add(e);
            }

            foreach (ModelTable mt in wb.Model.ModelTables)
                root.Add(new XElement("ModelTable", new XAttribute("name", mt.Name ?? string.Empty),
                    new XAttribute("connection", mt.SourceWorkbookConnection?.Name ?? string.Empty)));

            foreach (WorkbookQuery q in wb.Queries)
                root.Add(new XElement("Query", new XAttribute("name", q.Name),
                    new XElement("Formula", q.Formula ?? string.Empty)));

            foreach (CustomXMLPart part in wb.CustomXMLParts)
                root.Add(new XElement("CustomXmlPart", part.XML));

            new XDocument(root).Save(path);
        }

        internal static Workbook Load(Application app, string path)
        {
            XElement root = XDocument.Load(path).Root;
            if (root == null || root.Name != RootName)
                throw new System.Runtime.InteropServices.COMException("'" + path + "' is not a stand-in workbook file.");

            var wb = new Workbook(app, System.IO.Path.GetFileName(path)) { FullName = path };
            wb.ProtectStructure = (bool?)root.Attribute("protectStructure") ?? false;

            foreach (var e in root.Elements("Connection"))
            {
                var conn = new WorkbookConnection((string)e.Attribute("name"));
                conn.OLEDBConnection.Connection = GetTyped(e, "Connection");
                conn.OLEDBConnection.CommandText = GetTyped(e, "CommandText");
                conn.OLEDBConnection.BackgroundQuery = (bool?)e.Attribute("backgroundQuery") ?? true;
                conn.OLEDBConnection.RefreshOnFileOpen = (bool?)e.Attribute("refreshOnFileOpen") ?? false;
                conn.OLEDBConnection.SavePassword = (bool?)e.Attribute("savePassword") ?? false;
                wb.Connections.Attach(conn);
            }

            foreach (var e in root.Elements("ModelTable"))
                wb.Model.ModelTables.Attach(new ModelTable((string)e.Attribute("name"),
                    wb.Connections.Find((string)e.Attribute("connection") ?? string.Empty)));

            foreach (var e in root.Elements("PivotCache"))
            {
                var pc = new PivotCache(wb.Connections.Find((string)e.Attribute("connectionName") ?? string.Empty));
                object own = GetTyped(e, "Connection");
                if (own != null) pc.Connection = own;
                object cmd = GetTyped(e, "CommandText");
                if (cmd != null) pc.CommandText = cmd;
                wb.PivotCacheList.Attach(pc);
            }

            int position = 0;
            var charts = new List<KeyValuePair<ChartObject, XElement>>();
            foreach (var se in root.Elements("Sheet"))
            {
                var ws = wb.Worksheets.Create((string)se.Attribute("name"), position++);
                ws.ProtectContents = (bool?)se.Attribute("protectContents") ?? false;
                foreach (var ce in se.Elements("Column"))
                    ws.SetColumnWidth((int)ce.Attribute("index"), double.Parse((string)ce.Attribute("width"), CultureInfo.InvariantCulture));
                foreach (var ce in se.Elements("Cell"))
                {
                    var cell = new Cell();
                    foreach (var fe in ce.Elements("Format"))
                    {
                        if (cell.Format == null) cell.Format = new Dictionary<string, object>();
                        cell.Format[(string)fe.Attribute("key")] = ReadTyped(fe);
                    }
                    ws.PutCell((int)ce.Attribute("row"), (int)ce.Attribute("col"), cell);
                }
                foreach (var le in se.Elements("ListObject"))
                {
                    var lo = new ListObject(ws, (int)le.Attribute("row"), (int)le.Attribute("col"), (int)le.Attribute("dataRows"), (int)le.Attribute("cols"),
                        (bool)le.Attribute("showHeaders"))
                    {
                        ShowTableStyleRowStripes = (bool)le.Attribute("rowStripes"),
                        ShowTableStyleColumnStripes = (bool)le.Attribute("columnStripes"),
                        ShowTableStyleFirstColumn = (bool)le.Attribute("firstColumn"),
                        ShowTableStyleLastColumn = (bool)le.Attribute("lastColumn"),
                        TableStyle = GetTyped(le, "TableStyle")
                    };
                    lo.Restore((string)le.Attribute("name"), (bool)le.Attribute("showHeaders"));
                    var qe = le.Element("QueryTable");
                    if (qe != null)
                    {
                        lo.QueryTable = ReadQueryTable(ws, qe);
                        lo.QueryTable.ListObject = lo;
                    }
                    ws.ListObjects.Attach(lo);
                }
                foreach (var qe in se.Elements("QueryTable"))
                    ws.QueryTables.Attach(ReadQueryTable(ws, qe));
                foreach (var pe in se.Elements("PivotTable"))
                {
                    int ci = (int)pe.Attribute("cache");
                    var cache = ci >= 0 && ci < wb.PivotCacheList.Count ? wb.PivotCacheList.List[ci] : null;
                    ws.PivotTableList.Attach(new PivotTable(ws, cache, (string)pe.Attribute("name"), (int)pe.Attribute("row"), (int)pe.Attribute("col"))
                    {
                        NullString = (string)pe.Attribute("nullString"),
                        HasAutoFormat = (bool)pe.Attribute("hasAutoFormat")
                    });
                }
                foreach (var ce in se.Elements("ChartObject"))
                {
                    var co = new ChartObject { Name = (string)ce.Attribute("name") };
                    co.Chart.ChartType = (XlChartType)(int)ce.Attribute("chartType");
                    co.Chart.HasPivotFields = (bool)ce.Attribute("hasPivotFields");
                    co.Chart.ShowAllFieldButtons = (bool)ce.Attribute("showAllFieldButtons");
                    ws.ChartObjectList.Attach(co);
                    charts.Add(new KeyValuePair<ChartObject, XElement>(co, ce));
                }
            }
            // Visibility and chart sources are set once every sheet exists.
            foreach (var se in root.Elements("Sheet"))
            {
                var ws = wb.FindSheet((string)se.Attribute("name"));
                var vis = (XlSheetVisibility)(int)se.Attribute("visible");
                if (vis != XlSheetVisibility.xlSheetVisible) ws.Visible = vis;
            }
            foreach (var kv in charts)
            {
                string sheet = (string)kv.Value.Attribute("sourceSheet");
                string source = (string)kv.Value.Attribute("source");
                var ws = string.IsNullOrEmpty(sheet) ? null : wb.FindSheet(sheet);
                if (ws != null && !string.IsNullOrEmpty(source)) kv.Key.Chart.SetSourceData(ws.Range[source]);
            }

            wb.ActiveWorksheet = wb.FindSheet((string)root.Attribute("activeSheet") ?? string.Empty);
            if (wb.ActiveWorksheet == null || wb.ActiveWorksheet.Visible != XlSheetVisibility.xlSheetVisible)
                wb.ActiveWorksheet = wb.Worksheets.Cast<Worksheet>().FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible);

            foreach (var e in root.Elements("Query"))
                wb.Queries.Add((string)e.Attribute("name"), (string)e.Element("Formula") ?? string.Empty);

            foreach (var e in root.Elements("CustomXmlPart"))
                wb.CustomXMLParts.Add((string)e);

            return wb;
        }

        private static XElement QueryTableElement(QueryTable qt)
        {
            var e = new XElement("QueryTable", new XAttribute("name", qt.Name ?? string.Empty),
                new XAttribute("row", qt.DestRow), new XAttribute("col", qt.DestColumn),
                new XAttribute("commandType", (int)qt.CommandType), new XAttribute("refreshStyle", (int)qt.RefreshStyle),
                new XAttribute("adjustColumnWidth", qt.AdjustColumnWidth), new XAttribute("rowNumbers", qt.RowNumbers),
                new XAttribute("preserveFormatting", qt.PreserveFormatting), new XAttribute("enableEditing", qt.EnableEditing));
            if (qt.WorkbookConnection != null)
            {
                e.Add(new XAttribute("connectionName", qt.WorkbookConnection.Name));
                return e;
            }
            AddTyped(e, "Connection", (object)qt.Connection);
            AddTyped(e, "CommandText", (object)qt.CommandText);
            return e;
        }

        private static QueryTable ReadQueryTable(Worksheet ws, XElement e)
        {
            var qt = new QueryTable(ws, (int)e.Attribute("row"), (int)e.Attribute("col"))
            {
                Name = (string)e.Attribute("name"),
                CommandType = (XlCmdType)(int)e.Attribute("commandType"),
                RefreshStyle = (XlCellInsertionMode)(int)e.Attribute("refreshStyle"),
                AdjustColumnWidth = (bool)e.Attribute("adjustColumnWidth"),
                RowNumbers = (bool)e.Attribute("rowNumbers"),
                PreserveFormatting = (bool)e.Attribute("preserveFormatting"),
                EnableEditing = (bool)e.Attribute("enableEditing")
            };
            string connectionName = (string)e.Attribute("connectionName");
            if (connectionName != null)
            {
                qt.WorkbookConnection = ws.Workbook.Connections.Find(connectionName);
                return qt;
            }
            qt.Connection = GetTyped(e, "Connection");
            qt.CommandText = GetTyped(e, "CommandText");
            return qt;
        }

        private static string Num(double d) => d.ToString("R", CultureInfo.InvariantCulture);

        // Values keep their type: <Name t="s|i|d|b|dt">text</Name>; a missing element is null.
        private static void AddTyped(XElement parent, string name, object value)
        {
            if (value == null) return;
            var e = new XElement(name);
            SetTyped(e, value);
            parent.Add(e);
        }

        private static object GetTyped(XElement parent, string name)
        {
            var e = parent.Element(name);
            return e == null ? null : ReadTyped(e);
        }

        private static void SetTyped(XElement e, object value)
        {
            switch (value)
            {
                case null: e.SetAttributeValue("t", "null"); break;
                case string s: e.SetAttributeValue("t", "s"); e.Value = s; break;
                case bool b: e.SetAttributeValue("t", "b"); e.Value = b ? "true" : "false"; break;
                case int i: e.SetAttributeValue("t", "i"); e.Value = i.ToString(CultureInfo.InvariantCulture); break;
                case DateTime dt: e.SetAttributeValue("t", "dt"); e.Value = dt.ToString("o", CultureInfo.InvariantCulture); break;
                case IConvertible c when value is double || value is float || value is decimal || value is long || value is short:
                    e.SetAttributeValue("t", "d"); e.Value = Convert.ToDouble(c, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture); break;
                default: e.SetAttributeValue("t", "s"); e.Value = Convert.ToString(value, CultureInfo.InvariantCulture); break;
            }
        }

        private static object ReadTyped(XElement e)
        {
            string text = e.Value;
            switch ((string)e.Attribute("t"))
            {
                case "null": return null;
                case "b": return text == "true";
                case "i": return int.Parse(text, CultureInfo.InvariantCulture);
                case "d": return double.Parse(text, CultureInfo.InvariantCulture);
                case "dt": return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default: return text;
            }
        }
    }
}
