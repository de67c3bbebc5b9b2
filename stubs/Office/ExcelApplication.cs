// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// Written from the add-in's calls: the application, its workbooks and the workbook events a host raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public interface AppEvents_Event
    {
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
    }

    /// <summary>The host application: its workbooks, the active objects and the workbook events.</summary>
    public class Application : AppEvents_Event
    {
        private Workbook _activeWorkbook;
        private int _bookCounter;

        public Application()
        {
            Workbooks = new Workbooks(this);
            Range = new RangeAccessor(ResolveRange);
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        public Workbooks Workbooks { get; }

        public bool DisplayAlerts { get; set; } = true;

        public bool ScreenUpdating { get; set; } = true;

        public Workbook ActiveWorkbook => _activeWorkbook;

        public dynamic ActiveSheet => _activeWorkbook?.ActiveSheet;

        public Range ActiveCell => _activeWorkbook?.ActiveSheet?.ActiveCell;

        public dynamic Selection => _activeWorkbook?.ActiveSheet?.SelectionRange;

        /// <summary>Application.Range["Sheet1!A1"] or ["A1"] (resolved on the active sheet).</summary>
        public RangeAccessor Range { get; }

        /// <summary>
        /// Answers InputBox calls (prompt, default) for a host; with none set, InputBox returns false,
        /// which is what Excel returns when the user cancels.
        /// </summary>
        public Func<string, object, object> InputBoxHandler { get; set; }

        public object InputBox(string Prompt, object Title = null, object Default = null, object Left = null,
            object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null)
        {
            return InputBoxHandler != null ? InputBoxHandler(Prompt, Default) : false;
        }

        /// <summary>The common part of two ranges on one sheet, or null when they do not overlap.</summary>
        public Range Intersect(Range Arg1, Range Arg2)
        {
            if (Arg1 == null || Arg2 == null) throw new COMException("Intersect needs two ranges.");
            return Interop.Excel.Range.IntersectOf(Arg1, Arg2);
        }

        /// <summary>Activates the range's sheet and selects the range.</summary>
        public void Goto(object Reference = null, object Scroll = null)
        {
            Range r = Reference as Range;
            if (r == null && Reference is string s) r = ResolveRange(s, null);
            if (r == null) throw new COMException("Goto needs a range.");
            r.Select();
        }

        internal string NextBookName() => "Book" + (++_bookCounter);

        internal void SetActiveWorkbook(Workbook wb)
        {
            if (ReferenceEquals(_activeWorkbook, wb)) return;
            _activeWorkbook = wb;
            if (wb != null) WorkbookActivate?.Invoke(wb);
        }

        internal void OnWorkbookOpen(Workbook wb) => WorkbookOpen?.Invoke(wb);

        internal bool OnWorkbookBeforeClose(Workbook wb)
        {
            bool cancel = false;
            WorkbookBeforeClose?.Invoke(wb, ref cancel);
            return cancel;
        }

        internal void OnWorkbookClosed(Workbook wb)
        {
            if (!ReferenceEquals(_activeWorkbook, wb)) return;
            _activeWorkbook = null;
            if (Workbooks.Count > 0) Workbooks[Workbooks.Count].Activate();
        }

        private Range ResolveRange(object cell1, object cell2)
        {
            if (cell1 is Range r1)
                return r1.Worksheet.Range[cell1, cell2];

            string address = Convert.ToString(cell1);
            if (string.IsNullOrWhiteSpace(address)) throw new COMException("Invalid range reference.");
            Worksheet ws;
            int bang = address.LastIndexOf('!');
            if (bang >= 0)
            {
                string sheetName = address.Substring(0, bang).Trim();
                if (sheetName.StartsWith("'") && sheetName.EndsWith("'") && sheetName.Length >= 2)
                    sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
                ws = _activeWorkbook?.FindSheet(sheetName);
                if (ws == null) throw new COMException("No sheet named " + sheetName + ".");
            }
            else
            {
                ws = _activeWorkbook?.ActiveSheet;
                if (ws == null) throw new COMException("No active sheet.");
            }
            return ws.Range[address, cell2];
        }
    }

    /// <summary>The open workbooks, 1-based.</summary>
    public class Workbooks : IEnumerable
    {
        private readonly Application _app;
        private readonly List<Workbook> _books = new List<Workbook>();

        internal Workbooks(Application app) { _app = app; }

        public Application Application => _app;

        public int Count => _books.Count;

        public Workbook this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    foreach (var b in _books)
                        if (string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)) return b;
                    throw new COMException("No workbook named " + name + ".");
                }
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > _books.Count) throw new COMException("Workbook index out of range.");
                return _books[i - 1];
            }
        }

        /// <summary>A new blank workbook with one sheet "Sheet1"; it becomes the active workbook.</summary>
        public Workbook Add(object Template = null)
        {
            var wb = new Workbook(_app, _app.NextBookName());
            wb.AddFirstSheet();
            _books.Add(wb);
            wb.Activate();
            return wb;
        }

        /// <summary>Loads a workbook file written by Workbook.Save/SaveAs, raises WorkbookOpen and activates it.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null)
        {
            string full = System.IO.Path.GetFullPath(Filename);
            foreach (var b in _books)
                if (string.Equals(b.FullName, full, StringComparison.OrdinalIgnoreCase))
                {
                    b.Activate();
                    return b;
                }

            var wb = WorkbookFile.Load(_app, full);
            _books.Add(wb);
            _app.OnWorkbookOpen(wb);
            wb.Activate();
            return wb;
        }

        internal void Remove(Workbook wb) => _books.Remove(wb);

        public IEnumerator GetEnumerator() => _books.GetEnumerator();
    }
}
