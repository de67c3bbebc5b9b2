// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// Written from the add-in's calls: the application, its workbooks and the workbook events a host raises.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Forms = System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);

    /// <summary>The host application: its workbooks, the active objects and the workbook events.</summary>
    public class Application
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

        public Workbooks Workbooks { get; }

        public bool DisplayAlerts { get; set; } = true;

        public Workbook ActiveWorkbook => _activeWorkbook;

        public dynamic ActiveSheet => _activeWorkbook?.ActiveSheet;

        /// <summary>Application.Range["Sheet1!A1"] or ["A1"] (resolved on the active sheet).</summary>
        public RangeAccessor Range { get; }

        /// <summary>
        /// Asks for a cell address in a small modal prompt (the add-in asks with Type 8, a range): the
        /// Range of the address typed on OK, or false on Cancel, which is what Excel returns then.
        /// </summary>
        public object InputBox(string Prompt, object Title = null, object Default = null, object Left = null,
            object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null)
        {
            using (var prompt = new Forms.Form { Text = Convert.ToString(Title), ClientSize = new Size(340, 104) })
            {
                var address = new Forms.TextBox { Text = Convert.ToString(Default), Location = new Point(12, 36), Width = 316 };
                var ok = new Forms.Button { Text = "OK", DialogResult = Forms.DialogResult.OK, Location = new Point(172, 70) };
                var cancel = new Forms.Button { Text = "Cancel", DialogResult = Forms.DialogResult.Cancel, Location = new Point(253, 70) };
                prompt.Controls.AddRange(new Forms.Control[] { new Forms.Label { Text = Prompt, Location = new Point(12, 12), AutoSize = true }, address, ok, cancel });
                prompt.FormBorderStyle = Forms.FormBorderStyle.FixedDialog;
                prompt.AcceptButton = ok;
                prompt.CancelButton = cancel;
                return prompt.ShowDialog() == Forms.DialogResult.OK ? ResolveRange(address.Text) : (object)false;
            }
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

        private Range ResolveRange(object cell1)
        {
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
            return ws.Range[address];
        }
    }

    /// <summary>Adds and opens workbooks.</summary>
    public class Workbooks
    {
        private readonly Application _app;

        internal Workbooks(Application app) { _app = app; }

        /// <summary>A new blank workbook with one sheet "Sheet1"; it becomes the active workbook.</summary>
        public Workbook Add(object Template = null)
        {
            var wb = new Workbook(_app, _app.NextBookName());
            wb.AddFirstSheet();
            wb.Activate();
            return wb;
        }

        /// <summary>Loads a workbook file written by Workbook.Save/SaveAs, raises WorkbookOpen and activates it.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null)
        {
            var wb = WorkbookFile.Load(_app, System.IO.Path.GetFullPath(Filename));
            _app.OnWorkbookOpen(wb);
            wb.Activate();
            return wb;
        }
    }
}
