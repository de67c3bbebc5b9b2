/*
 * Drives the add-in's custom task pane as a page navigator over a TaskPaneHostControl. A single
 * Instance is created by Initialize, which must run before Instance or the navigation methods are
 * used; a later call replaces it. Each navigation method hands its work to RunOnUiThread, which
 * then pushes, pops or clears forms on the host and sets the pane's visibility. The controller
 * also remembers a workbook for callers that need the pane's current workbook.
 */
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver
{
    internal sealed partial class TaskPaneController
    {
        public static TaskPaneController Instance { get; private set; }

        private readonly Microsoft.Office.Tools.CustomTaskPane _taskPane;
        private readonly TaskPaneHostControl _host;
        private Excel.Workbook _workbook;

        /// <summary>
        /// Host events are wired here, so the back button and an emptied page stack reach this
        /// controller.
        /// </summary>
        private TaskPaneController(Microsoft.Office.Tools.CustomTaskPane taskPane, TaskPaneHostControl host, Excel.Workbook workbook)
        {
            _taskPane = taskPane;
            _host = host;
            _workbook = workbook;

            _host.BackRequested += Host_BackRequested;
            _host.AllViewsClosed += Host_AllViewsClosed;
        }

        internal Excel.Workbook Workbook => _workbook;

        internal Microsoft.Office.Tools.CustomTaskPane Pane => _taskPane;

        /// <summary>
        /// Only the pane and host are required, and the workbook may be null.
        /// </summary>
        public static void Initialize(Microsoft.Office.Tools.CustomTaskPane taskPane, TaskPaneHostControl host, Excel.Workbook workbook)
        {
            if (taskPane == null)
            {
                throw new ArgumentNullException(nameof(taskPane));
            }

            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            Instance = new TaskPaneController(taskPane, host, workbook);
        }

        /// <summary>
        /// Falls back to Excel's active workbook when there is no controller or it holds no
        /// workbook.
        /// </summary>
        public static Excel.Workbook GetActiveWorkbook()
        {
            return Instance?.Workbook ?? Globals.ThisAddIn?.Application?.ActiveWorkbook;
        }

        /// <summary>
        /// A null workbook is ignored, and the previous one is kept.
        /// </summary>
        internal void UpdateWorkbook(Excel.Workbook workbook)
        {
            if (workbook == null)
            {
                return;
            }

            _workbook = workbook;
        }

        private void Host_BackRequested(object sender, EventArgs e)
        {
            NavigateBack();
        }

        private void Host_AllViewsClosed(object sender, EventArgs e)
        {
            RunOnUiThread(() => _taskPane.Visible = false);
        }

        public void ShowRoot(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException(nameof(form));
            }

            RunOnUiThread(() => ShowRootInternal(form));
        }

        /// <summary>
        /// The factory is invoked on the UI thread, so the form is created there. A factory that
        /// returns null does nothing.
        /// </summary>
        public void ShowRoot(Func<Form> formFactory)
        {
            if (formFactory == null)
            {
                throw new ArgumentNullException(nameof(formFactory));
            }

            RunOnUiThread(() =>
            {
                var form = formFactory();
                if (form == null)
                {
                    return;
                }
                ShowRootInternal(form);
            });
        }

        public void NavigateTo(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException(nameof(form));
            }

            RunOnUiThread(() => NavigateToInternal(form));
        }

        public void NavigateTo(Func<Form> formFactory)
        {
            if (formFactory == null)
            {
                throw new ArgumentNullException(nameof(formFactory));
            }

            RunOnUiThread(() =>
            {
                var form = formFactory();
                if (form == null)
                {
                    return;
                }
                NavigateToInternal(form);
            });
        }

        /// <summary>
        /// Pop disposes the current form. The pane is hidden here when nothing is left, and the
        /// host's AllViewsClosed event also hides it.
        /// </summary>
        public void NavigateBack()
        {
            RunOnUiThread(() =>
            {
                _host.Pop();
                if (!_host.HasView)
                {
                    _taskPane.Visible = false;
                }
            });
        }

        public void ClosePane()
        {
            RunOnUiThread(() =>
            {
                _host.Clear();
                _taskPane.Visible = false;
            });
        }

        private void Push(Form form)
        {
            _host.Push(form);
        }

        /// <summary>
        /// Clearing first disposes every earlier page and empties the history, so the new root
        /// shows no back button.
        /// </summary>
        private void ShowRootInternal(Form form)
        {
            _host.Clear();
            Push(form);
            _taskPane.Visible = true;
        }

        private void NavigateToInternal(Form form)
        {
            Push(form);
            _taskPane.Visible = true;
        }

        /// <summary>
        /// The pane is shown only when a page is loaded, to avoid an empty pane.
        /// </summary>
        public void EnsureVisible()
        {
            RunOnUiThread(() =>
            {
                if (!_taskPane.Visible && _host.HasView)
                {
                    _taskPane.Visible = true;
                }
            });
        }

        /// <summary>
        /// When the host is missing or disposed the action is dropped silently. From another
        /// thread, BeginInvoke queues the action and returns before it runs; on the UI thread the
        /// action runs immediately.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            if (_host == null || _host.IsDisposed)
            {
                return;
            }

            if (_host.InvokeRequired)
            {
                _host.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
