/*
 * Shows a fixed notice and a back button as a task pane page, and does nothing else.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TabWeaver
{
    /// <summary>
    /// Placeholder page for single sign-on, which is not available yet (its radio button on
    /// SetCredentialsForm is disabled with the same text as its tooltip).
    /// </summary>
    public class EnterSSOForm : Form, ITaskPanePage
    {
        public EnterSSOForm()
        {
            InitializeComponent();

            btnCancel.Click += (s, e) =>
            {
                // Leaves through the controller's back navigation; with no controller instance the
                // click does nothing.
                TaskPaneController.Instance?.NavigateBack();
            };
        }

        /// <summary>
        /// The pane shows this title and a back button while the page is current.
        /// </summary>
        public string PaneTitle => "Single Sign-On";
        public bool ShowBackButton => true;
        public void OnNavigatedTo() { }
        public void OnNavigatedFrom() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private Label lblComingSoon;
        private Button btnCancel;

        private void InitializeComponent()
        {
            lblComingSoon = new Label();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblComingSoon
            // 
            lblComingSoon.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblComingSoon.Font = new Font("Open Sans SemiBold", 9.900001F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblComingSoon.Location = new Point(0, 0);
            lblComingSoon.Margin = new Padding(0);
            lblComingSoon.Name = "lblComingSoon";
            lblComingSoon.Size = new Size(334, 40);
            lblComingSoon.TabIndex = 0;
            lblComingSoon.Text = "Single Sign-On - coming soon!";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnCancel.BackColor = SystemColors.ControlDarkDark;
            btnCancel.Cursor = Cursors.Hand;
            btnCancel.FlatStyle = FlatStyle.System;
            btnCancel.Font = new Font("SimSun", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnCancel.ForeColor = SystemColors.HighlightText;
            btnCancel.Location = new Point(0, 721);
            btnCancel.Margin = new Padding(8, 7, 8, 7);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(70, 30);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "<";
            btnCancel.UseVisualStyleBackColor = false;
            // 
            // EnterSSOForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(334, 751);
            Controls.Add(btnCancel);
            Controls.Add(lblComingSoon);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(8, 7, 8, 7);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EnterSSOForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Single Sign-On";
            ResumeLayout(false);
        }

        #endregion
    }
}
