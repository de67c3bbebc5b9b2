// Plays Excel's part for the TabWeaver add-in, on the Excel/VSTO stand-in of stubs/Office, and no
// more: it creates the application and a workbook (the file named on the command line, opened
// with WorkbookOpen, or a new one saved there), starts the add-in through ThisAddIn, shows the
// ribbon's groups and buttons and the add-in's task pane in one window, raises the buttons'
// clicks, and writes the workbook back at exit (Workbook.Save writes it as well).
//
//   ExcelHost.exe [workbook.xml]
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var path = args.Length > 0 ? Path.GetFullPath(args[0]) : null;

            var excel = new Excel.Application();
            var factory = new Microsoft.Office.Tools.Excel.ApplicationFactory();
            var services = new ServiceContainer();
            services.AddService(typeof(Excel.Application), excel);

            using (var window = new HostWindow())
            {
                factory.CustomTaskPaneAdded += window.AddTaskPane;
                var addIn = new TabWeaver.ThisAddIn(factory, services);
                addIn.Initialize();
                window.AddRibbons(addIn.LoadRibbons());
                addIn.FinishInitialization();

                // The workbook comes after startup, as when a file starts Excel, so the add-in
                // hears its WorkbookOpen; and once the window shows, so what the add-in tells then
                // appears over it.
                Excel.Workbook workbook = null;
                window.Shown += (s, e) =>
                {
                    if (path != null && File.Exists(path))
                    {
                        workbook = excel.Workbooks.Open(path);
                    }
                    else
                    {
                        workbook = excel.Workbooks.Add();
                        if (path != null)
                        {
                            workbook.SaveAs(path);
                        }
                    }

                    window.Text = workbook.Name + " - Excel (stand-in) - TabWeaver";
                };
                Application.Run(window);

                addIn.OnShutdown();
                if (path != null && workbook != null)
                {
                    workbook.Save();
                }
            }
        }
    }

    /// <summary>The ribbon's groups along the top, the task pane on the right when it is visible.</summary>
    internal sealed class HostWindow : Form
    {
        private readonly FlowLayoutPanel _ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 116, Padding = new Padding(4) };
        private readonly ToolTip _tips = new ToolTip { ShowAlways = true };
        private readonly Timer _timer = new Timer { Interval = 250 };
        // Each keeps one shown control in step with the add-in's object (label, enabled, tip, visible).
        private readonly List<Action> _updates = new List<Action>();

        public HostWindow()
        {
            Size = new Size(1000, 760);
            Controls.Add(new Label { Dock = DockStyle.Fill, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle });
            Controls.Add(_ribbon);
            _timer.Tick += (s, e) => UpdateControls();
            _timer.Start();
        }

        public void AddRibbons(IEnumerable<RibbonBase> ribbons)
        {
            foreach (var group in ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups))
            {
                // Sizes are set by hand: Mono's GroupBox does not size itself to its contents.
                var box = new GroupBox { Height = 104 };
                var items = new FlowLayoutPanel { Location = new Point(6, 18), Height = 80, WrapContents = false };
                foreach (var ribbonButton in group.Items.OfType<RibbonButton>())
                {
                    var large = ribbonButton.ControlSize == Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
                    var button = new Button
                    {
                        Size = new Size(large ? 84 : 92, 74),
                        Image = ribbonButton.ShowImage ? ribbonButton.Image : null,
                        TextImageRelation = TextImageRelation.ImageAboveText
                    };
                    button.Click += (s, e) => ribbonButton.PerformClick();
                    items.Controls.Add(button);
                    _updates.Add(() =>
                    {
                        button.Text = ribbonButton.Label;
                        button.Enabled = ribbonButton.Enabled;
                        button.Visible = ribbonButton.Visible;
                        var tip = ribbonButton.SuperTip ?? ribbonButton.ScreenTip ?? string.Empty;
                        if (_tips.GetToolTip(button) != tip)
                        {
                            _tips.SetToolTip(button, tip);
                        }
                    });
                }

                items.Width = items.Controls.Cast<Control>().Sum(c => c.Width + c.Margin.Horizontal);
                box.Width = items.Width + 12;
                box.Controls.Add(items);
                _updates.Add(() => box.Text = group.Label);
                _ribbon.Controls.Add(box);
            }

            UpdateControls();
        }

        public void AddTaskPane(CustomTaskPane pane)
        {
            var frame = new Panel { Dock = DockStyle.Right, Visible = false, BorderStyle = BorderStyle.FixedSingle };
            pane.Control.Dock = DockStyle.Fill;
            frame.Controls.Add(pane.Control);
            frame.Controls.Add(new Label { Dock = DockStyle.Top, Text = pane.Title, Height = 22, Padding = new Padding(4, 4, 0, 0) });
            Controls.Add(frame);
            // Docked before the ribbon and the sheet, so it takes the right edge below the ribbon.
            Controls.SetChildIndex(frame, 1);
            _updates.Add(() =>
            {
                frame.Width = pane.Width;
                frame.Visible = pane.Visible;
            });
        }

        private void UpdateControls()
        {
            foreach (var update in _updates)
            {
                update();
            }
        }
    }
}
