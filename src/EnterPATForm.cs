/*
 * A task-pane page that collects a token name and secret, prefills both from the credential store
 * when a saved pair can be read, and enables Continue only while both fields hold non-whitespace
 * text. Continue saves or deletes the stored pair according to the checkbox, then navigates to
 * AuthorizationForm with the trimmed values and the query type given at construction. Cancel
 * navigates back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TabWeaver
{
    public class EnterPATForm : Form, ITaskPanePage
    {
        /// <summary>
        /// Not used on this page; it is forwarded unchanged to AuthorizationForm and defaults to
        /// Table.
        /// </summary>
        private readonly QueryType _queryType;

        public string PAToken { get; private set; }
        public string PATName { get; private set; }
        public bool RememberMe => chkRememberMe.Checked;

        public EnterPATForm(QueryType queryType = QueryType.Table)
        {
            _queryType = queryType;
            InitializeComponent();
            Load += EnterPATForm_Load;

            txtPATName.TextChanged += (s, e) => ValidateForm();
            txtToken.TextChanged += (s, e) => ValidateForm();

            btnContinue.Click += (s, e) =>
            {
                // The enable check guarantees non-whitespace text, so neither trimmed value is
                // empty here.
                string patName = txtPATName.Text.Trim();
                string patToken = txtToken.Text.Trim();

                // Unchecking clears any pair saved earlier, not just this one.
                if (chkRememberMe.Checked)
                    CredentialStore.SavePAT(patName, patToken);
                else
                    CredentialStore.DeletePAT();

                // Takes a factory rather than a form; with no controller instance the click only
                // updates the store.
                TaskPaneController.Instance?.NavigateTo(() => new AuthorizationForm(patName, patToken, _queryType));
            };
            
            btnCancel.Click += (s, e) =>
            {
                TaskPaneController.Instance?.NavigateBack();
            };
        }

        private void EnterPATForm_Load(object sender, EventArgs e)
        {
            (string, string)? stored = null;
            // A saved token that can no longer be read (another profile, a changed password, a
            // damaged file) counts as none, so a new one can be entered over it.
            try { stored = CredentialStore.LoadPAT(); } catch { }
            if (stored.HasValue)
            {
                txtPATName.Text = stored.Value.Item1;
                txtToken.Text = stored.Value.Item2;
                chkRememberMe.Checked = true;
            }
            // Covers the no-saved-pair case, where no TextChanged fires to run the check.
            ValidateForm();
        }

        private void ValidateForm()
        {
            btnContinue.Enabled = !string.IsNullOrWhiteSpace(txtPATName.Text)
                               && !string.IsNullOrWhiteSpace(txtToken.Text);
        }

        public string PaneTitle => "Personal Access Token";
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
        private TextBox txtToken;
        private Label lblToken;
        private Label lblPATName;
        private TextBox txtPATName;
        private Button btnCancel;
        private Button btnContinue;
        private CheckBox chkRememberMe;

        private void InitializeComponent()
        {
            txtToken = new TextBox();
            lblToken = new Label();
            lblPATName = new Label();
            txtPATName = new TextBox();
            btnCancel = new Button();
            btnContinue = new Button();
            chkRememberMe = new CheckBox();
            SuspendLayout();
            // 
            // txtToken
            // 
            txtToken.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtToken.BorderStyle = BorderStyle.None;
            txtToken.Font = new Font("Open Sans Light", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtToken.Location = new Point(0, 81);
            txtToken.Margin = new Padding(8, 7, 8, 7);
            txtToken.Name = "txtToken";
            txtToken.Size = new Size(334, 17);
            txtToken.TabIndex = 6;
            txtToken.UseSystemPasswordChar = true;
            txtToken.WordWrap = false;
            // 
            // lblToken
            // 
            lblToken.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblToken.AutoSize = true;
            lblToken.Font = new Font("Open Sans SemiBold", 9.900001F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblToken.Location = new Point(0, 58);
            lblToken.Margin = new Padding(8, 0, 8, 0);
            lblToken.Name = "lblToken";
            lblToken.Size = new Size(282, 20);
            lblToken.TabIndex = 5;
            lblToken.Text = "Enter your PAT (Personal Access Token):";
            // 
            // lblPATName
            // 
            lblPATName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblPATName.AutoSize = true;
            lblPATName.Font = new Font("Open Sans SemiBold", 9.900001F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblPATName.Location = new Point(0, 0);
            lblPATName.Margin = new Padding(0);
            lblPATName.Name = "lblPATName";
            lblPATName.Size = new Size(159, 20);
            lblPATName.TabIndex = 7;
            lblPATName.Text = "Enter your PAT Name:";
            // 
            // txtPATName
            // 
            txtPATName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtPATName.BorderStyle = BorderStyle.None;
            txtPATName.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtPATName.Location = new Point(0, 22);
            txtPATName.Margin = new Padding(8, 7, 8, 7);
            txtPATName.Name = "txtPATName";
            txtPATName.Size = new Size(334, 17);
            txtPATName.TabIndex = 8;
            txtPATName.WordWrap = false;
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
            btnCancel.TabIndex = 10;
            btnCancel.Text = "<";
            btnCancel.UseVisualStyleBackColor = false;
            // 
            // btnContinue
            // 
            btnContinue.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnContinue.BackColor = SystemColors.MenuHighlight;
            btnContinue.Cursor = Cursors.Hand;
            btnContinue.Enabled = false;
            btnContinue.FlatStyle = FlatStyle.System;
            btnContinue.Font = new Font("Open Sans", 9.900001F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnContinue.ForeColor = SystemColors.HighlightText;
            btnContinue.Location = new Point(264, 721);
            btnContinue.Margin = new Padding(8, 7, 8, 7);
            btnContinue.Name = "btnContinue";
            btnContinue.Size = new Size(70, 30);
            btnContinue.TabIndex = 9;
            btnContinue.Text = "Continue";
            btnContinue.UseVisualStyleBackColor = false;
            // 
            // chkRememberMe
            // 
            chkRememberMe.AutoSize = true;
            chkRememberMe.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkRememberMe.Location = new Point(0, 106);
            chkRememberMe.Margin = new Padding(8, 7, 8, 7);
            chkRememberMe.Name = "chkRememberMe";
            chkRememberMe.Size = new Size(189, 21);
            chkRememberMe.TabIndex = 11;
            chkRememberMe.Text = "Remember me on this device";
            chkRememberMe.UseVisualStyleBackColor = true;
            // 
            // EnterPATForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(334, 751);
            Controls.Add(chkRememberMe);
            Controls.Add(btnCancel);
            Controls.Add(btnContinue);
            Controls.Add(txtPATName);
            Controls.Add(lblPATName);
            Controls.Add(txtToken);
            Controls.Add(lblToken);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(8, 7, 8, 7);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EnterPATForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Enter Tableau Cloud PAT Details";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
