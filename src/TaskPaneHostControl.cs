/*
 * A UserControl that shows a stack of Forms one at a time as pages, beneath a header with a back
 * button and a title. Push hides the current page and keeps it in a history stack. Pop disposes
 * the current page and restores the previous one, and Clear disposes all pages. Pages that
 * implement ITaskPanePage receive navigated-to and navigated-from calls and may supply the title
 * and whether the back button appears. The control only raises BackRequested and AllViewsClosed;
 * acting on them is left to its owner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TabWeaver
{
    internal sealed class TaskPaneHostControl : UserControl
    {
        private readonly Panel _headerPanel;
        private readonly Button _btnBack;
        private readonly Label _lblTitle;
        private readonly Panel _contentPanel;
        /// <summary>
        /// The current page is held in _current and is not in the stack. The stack holds only
        /// hidden earlier pages.
        /// </summary>
        private readonly Stack<TaskPaneEntry> _history = new Stack<TaskPaneEntry>();
        private TaskPaneEntry _current;

        public TaskPaneHostControl()
        {
            Dock = DockStyle.Fill;
            BackColor = SystemColors.Menu;

            _headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 64
            };

            _btnBack = new Button
            {
                Text = "‹",
                AutoSize = false,
                Width = 32,
                Height = 64,
                FlatStyle = FlatStyle.Flat,
                TabStop = false,
                Margin = new Padding(0, 4, 0, 0),
                Padding = new Padding(0, 5, 0, 10),
                Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 18F, FontStyle.Bold)
            };
            _btnBack.FlatAppearance.BorderSize = 0;
            _btnBack.Click += (s, e) => BackRequested?.Invoke(this, EventArgs.Empty);

            _lblTitle = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 12F, FontStyle.Bold)
            };

            var headerLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2
            };
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            headerLayout.Controls.Add(_btnBack, 0, 0);
            headerLayout.Controls.Add(_lblTitle, 1, 0);
            _headerPanel.Controls.Add(headerLayout);

            _contentPanel = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                Padding = new Padding(0)
            };

            // Docking is laid out from the last-added control, so the header added second takes
            // the top edge first and the content panel fills the rest.
            Controls.Add(_contentPanel);
            Controls.Add(_headerPanel);

            UpdateHeader();
        }

        internal event EventHandler BackRequested;
        internal event EventHandler AllViewsClosed;

        internal bool HasView => _current != null || _history.Count > 0;

        internal void Push(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException(nameof(form));
            }

            // The previous page is removed from the panel but not disposed, so Pop can show it
            // again with its state intact.
            if (_current != null)
            {
                (_current.Form as ITaskPanePage)?.OnNavigatedFrom();
                _current.Form.Visible = false;
                _contentPanel.Controls.Remove(_current.Form);
                _history.Push(_current);
            }

            PrepareForHosting(form);
            _contentPanel.Controls.Add(form);
            form.Show();

            // The back-button choice is made after the previous page has gone onto the history, so
            // the first page pushed never gets a back button.
            _current = new TaskPaneEntry(form, ShouldShowBackButton(form));
            (_current.Form as ITaskPanePage)?.OnNavigatedTo();
            UpdateHeader();
        }

        /// <summary>
        /// The removed page is disposed, not kept. When no earlier page exists, AllViewsClosed is
        /// raised and the header is cleared to an empty title.
        /// </summary>
        internal void Pop()
        {
            if (_current != null)
            {
                (_current.Form as ITaskPanePage)?.OnNavigatedFrom();
                _contentPanel.Controls.Remove(_current.Form);
                _current.Form.Dispose();
                _current = null;
            }

            if (_history.Count > 0)
            {
                _current = _history.Pop();
                _contentPanel.Controls.Add(_current.Form);
                _current.Form.Visible = true;
                (_current.Form as ITaskPanePage)?.OnNavigatedTo();
            }
            else
            {
                AllViewsClosed?.Invoke(this, EventArgs.Empty);
            }

            UpdateHeader();
        }

        /// <summary>
        /// Clear disposes every page but does not raise AllViewsClosed. History pages receive
        /// OnNavigatedFrom again even though they already got it when they were hidden.
        /// </summary>
        internal void Clear()
        {
            if (_current != null)
            {
                (_current.Form as ITaskPanePage)?.OnNavigatedFrom();
                _contentPanel.Controls.Remove(_current.Form);
                _current.Form.Dispose();
                _current = null;
            }

            while (_history.Count > 0)
            {
                var entry = _history.Pop();
                (entry.Form as ITaskPanePage)?.OnNavigatedFrom();
                entry.Form.Dispose();
            }

            UpdateHeader();
        }

        /// <summary>
        /// TopLevel must be false before a Form can be added as a child control. The minimum scroll
        /// size makes scrollbars appear when the pane is narrower than 318 or shorter than 600.
        /// </summary>
        private void PrepareForHosting(Form form)
        {
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            form.AutoScroll = true;
            form.AutoScrollMinSize = new Size(318, 600);
            form.AutoScrollMargin = new Size(8, 8);
            form.Margin = new Padding(0);
        }

        /// <summary>
        /// Pages that do not implement ITaskPanePage show the back button whenever there is
        /// history.
        /// </summary>
        private bool ShouldShowBackButton(Form form)
        {
            if (_history.Count == 0)
            {
                return false;
            }

            var page = form as ITaskPanePage;
            return page == null || page.ShowBackButton;
        }

        /// <summary>
        /// The title prefers a non-blank PaneTitle, then the form's Text, and is empty when no page
        /// is shown. The back button needs both history and the flag stored for the current page.
        /// </summary>
        private void UpdateHeader()
        {
            var title = _current?.Form.Text ?? string.Empty;
            if (_current?.Form is ITaskPanePage taskPanePage && !string.IsNullOrWhiteSpace(taskPanePage.PaneTitle))
            {
                title = taskPanePage.PaneTitle;
            }

            _lblTitle.Text = title;
            _btnBack.Visible = _history.Count > 0 && (_current?.ShowBackButton ?? false);
        }

        /// <summary>
        /// Pairs a hosted form with the back-button choice fixed when it was pushed.
        /// </summary>
        private sealed class TaskPaneEntry
        {
            public TaskPaneEntry(Form form, bool showBack)
            {
                Form = form;
                ShowBackButton = showBack;
            }

            public Form Form { get; }
            public bool ShowBackButton { get; }
        }
    }
}
