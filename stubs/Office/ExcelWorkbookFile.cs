// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// The stand-in's own workbook file: plain XML holding what refresh on open and Manage read after
// a reopen: the sheets, tables, query tables, pivot caches and tables, charts (names and sources),
// connections, the data model, the workbook queries and the custom XML parts. Written by
// Workbook.Save/SaveAs, read by Workbooks.Open. It is not the .xlsx format.
using System.Collections.Generic;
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
                new XAttribute("activeSheet", wb.ActiveWorksheet?.Name ?? string.Empty));

            var caches = wb.PivotCacheList.List;
            foreach (var pc in caches)
                root.Add(new XElement("PivotCache",
                    new XAttribute("connectionName", pc.WorkbookConnection?.Name ?? string.Empty),
                    Text("Connection", pc.OwnConnection), Text("CommandText", pc.OwnCommandText)));

            // Cell values, formats, column widths and the protection flags are never written, so a
            // reopened workbook has empty cells, unlike a workbook saved and reopened in Excel.
            foreach (Worksheet ws in wb.Worksheets)
            {
                var se = new XElement("Sheet", new XAttribute("name", ws.Name), new XAttribute("visible", (int)ws.Visible));
                foreach (ListObject lo in ws.ListObjects)
                {
                    var le = new XElement("ListObject",
                        new XAttribute("name", lo.Name),
                        new XAttribute("row", lo.TopRow), new XAttribute("col", lo.LeftColumn),
                        new XAttribute("dataRows", lo.DataRows), new XAttribute("cols", lo.ColumnCount),
                        new XAttribute("showHeaders", lo.ShowHeaders));
                    if (lo.QueryTable != null) le.Add(QueryTableElement(lo.QueryTable));
                    se.Add(le);
                }
                foreach (QueryTable qt in ws.QueryTables)
                    se.Add(QueryTableElement(qt));
                foreach (PivotTable pt in ws.PivotTableList)
                    se.Add(new XElement("PivotTable", new XAttribute("name", pt.Name),
                        new XAttribute("row", pt.Row), new XAttribute("col", pt.Column),
                        new XAttribute("cache", caches.IndexOf(pt.PivotCache()))));
                foreach (ChartObject co in ws.ChartObjectList)
                {
                    var src = co.Chart.SourceRange;
                    se.Add(new XElement("ChartObject", new XAttribute("name", co.Name ?? string.Empty),
                        new XAttribute("sourceSheet", src?.Sheet.Name ?? string.Empty),
                        new XAttribute("source", src != null ? src.Address.ToString() : string.Empty)));
                }
                root.Add(se);
            }

            foreach (WorkbookConnection conn in wb.Connections)
                root.Add(new XElement("Connection", new XAttribute("name", conn.Name ?? string.Empty),
                    Text("Connection", (object)conn.OLEDBConnection.Connection),
                    Text("CommandText", (object)conn.OLEDBConnection.CommandText)));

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
            // Only files written by Save load here, so an .xlsx or any other file is rejected with
            // a COMException, where Excel's Workbooks.Open would read it.
            if (root == null || root.Name != RootName)
                throw new System.Runtime.InteropServices.COMException("'" + path + "' is not a stand-in workbook file.");

            var wb = new Workbook(app, System.IO.Path.GetFileName(path)) { FullName = path };

            foreach (var e in root.Elements("Connection"))
            {
                var conn = new WorkbookConnection((string)e.Attribute("name"));
                conn.OLEDBConnection.Connection = (string)e.Element("Connection");
                conn.OLEDBConnection.CommandText = (string)e.Element("CommandText");
                wb.Connections.Attach(conn);
            }

            foreach (var e in root.Elements("ModelTable"))
                wb.Model.ModelTables.Attach(new ModelTable((string)e.Attribute("name"),
                    wb.Connections.Find((string)e.Attribute("connection") ?? string.Empty)));

            foreach (var e in root.Elements("PivotCache"))
            {
                var pc = new PivotCache(wb.Connections.Find((string)e.Attribute("connectionName") ?? string.Empty));
                string own = (string)e.Element("Connection");
                if (own != null) pc.Connection = own;
                string cmd = (string)e.Element("CommandText");
                if (cmd != null) pc.CommandText = cmd;
                wb.PivotCacheList.Attach(pc);
            }

            int position = 0;
            var charts = new List<KeyValuePair<ChartObject, XElement>>();
            foreach (var se in root.Elements("Sheet"))
            {
                var ws = wb.Worksheets.Create((string)se.Attribute("name"), position++);
                foreach (var le in se.Elements("ListObject"))
                {
                    var lo = new ListObject(ws, (int)le.Attribute("row"), (int)le.Attribute("col"), (int)le.Attribute("dataRows"), (int)le.Attribute("cols"),
                        (bool)le.Attribute("showHeaders"));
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
                    ws.PivotTableList.Attach(new PivotTable(ws, cache, (string)pe.Attribute("name"), (int)pe.Attribute("row"), (int)pe.Attribute("col")));
                }
                foreach (var ce in se.Elements("ChartObject"))
                {
                    var co = new ChartObject { Name = (string)ce.Attribute("name") };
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
                new XAttribute("row", qt.DestRow), new XAttribute("col", qt.DestColumn));
            if (qt.WorkbookConnection != null)
            {
                e.Add(new XAttribute("connectionName", qt.WorkbookConnection.Name));
                return e;
            }
            e.Add(Text("Connection", (object)qt.Connection), Text("CommandText", (object)qt.CommandText));
            return e;
        }

        private static QueryTable ReadQueryTable(Worksheet ws, XElement e)
        {
            var qt = new QueryTable(ws, (int)e.Attribute("row"), (int)e.Attribute("col")) { Name = (string)e.Attribute("name") };
            string connectionName = (string)e.Attribute("connectionName");
            if (connectionName != null)
            {
                qt.WorkbookConnection = ws.Workbook.Connections.Find(connectionName);
                return qt;
            }
            qt.Connection = (string)e.Element("Connection");
            qt.CommandText = (string)e.Element("CommandText");
            return qt;
        }

        // A connection string or command text (the add-in sets text) as an element; none when null.
        private static XElement Text(string name, object value) => value == null ? null : new XElement(name, value.ToString());
    }
}
