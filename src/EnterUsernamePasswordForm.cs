/*
 * Collects a user name and password and passes them to the sign-in page, optionally keeping them
 * on the device through CredentialStore. Load prefills both boxes and ticks the remember box when
 * stored credentials can be read. Continue stays disabled until both boxes hold non-whitespace
 * text; when pressed it saves or deletes the stored pair to match the box and navigates to
 * AuthorizationForm with the typed values.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TabWeaver
{
    public class EnterUsernamePasswordForm : Form, ITaskPanePage
    {
        /// <summary>
        /// Used only to pass through to AuthorizationForm.
        /// </summary>
        private readonly QueryType _queryType;

        public EnterUsernamePasswordForm(QueryType queryType = QueryType.Table)
        {
            _queryType = queryType;
            InitializeComponent();
            Load += EnterUsernamePasswordForm_Load;

            // Both boxes run the same check, so a change in either one updates Continue.
            txtUsername.TextChanged += (s, e) => ValidateForm();
            txtPassword.TextChanged += (s, e) => ValidateForm();

            btnContinue.Click += (s, e) =>
            {
                // The user name is trimmed; the password is passed on as typed.
                string username = txtUsername.Text.Trim();
                string password = txtPassword.Text;

                // Unticking the box deletes any stored user name and password when Continue is
                // pressed, so a credential saved earlier does not survive an opt-out.
                if (chkRememberMe.Checked)
                    CredentialStore.SaveCredentials(username, password);
                else
                    CredentialStore.DeleteCredentials();

                // The factory runs on navigation and captures these values, not the live
                // text boxes.
                TaskPaneController.Instance?.NavigateTo(() => new AuthorizationForm(username, password, _queryType));
            };
            
            btnCancel.Click += (s, e) =>
            {
                // Returns through the controller without saving or deleting anything.
                TaskPaneController.Instance?.NavigateBack();
            };
        }

        private void EnterUsernamePasswordForm_Load(object sender, EventArgs e)
        {
            (string, string)? stored = null;
            // Saved user name and password that can no longer be read (another profile, a changed
            // password, a damaged file) count as none, so new ones can be entered over them.
            try { stored = CredentialStore.LoadCredentials(); } catch { }
            if (stored.HasValue)
            {
                // Setting the text fires TextChanged, which already runs ValidateForm for these
                // values.
                txtUsername.Text = stored.Value.Item1;
                txtPassword.Text = stored.Value.Item2;
                chkRememberMe.Checked = true;
            }
            // When nothing is stored, no TextChanged fires, so this call sets the button state
            // directly.
            ValidateForm();
        }

        private void ValidateForm()
        {
            // A password of two spaces keeps Continue disabled, while " x " enables it and is sent
            // with its spaces, because only the user name is trimmed.
            btnContinue.Enabled = !string.IsNullOrWhiteSpace(txtUsername.Text)
                               && !string.IsNullOrWhiteSpace(txtPassword.Text);
        }

        public string PaneTitle => "Username & Password";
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
        private TextBox txtPassword;
        private Label lblPassword;
        private Label lblUsername;
        private TextBox txtUsername;
        private Button btnCancel;
        private Button btnContinue;
        private CheckBox chkRememberMe;

        private void InitializeComponent()
        {
            txtPassword = new TextBox();
            lblPassword = new Label();
            lblUsername = new Label();
            txtUsername = new TextBox();
            btnCancel = new Button();
            btnContinue = new Button();
            chkRememberMe = new CheckBox();
            SuspendLayout();
            // 
            // txtPassword
            // 
            txtPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtPassword.BorderStyle = BorderStyle.None;
            txtPassword.Font = new Font("Open Sans Light", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtPassword.Location = new Point(0, 81);
            txtPassword.Margin = new Padding(8, 7, 8, 7);
            txtPassword.Name = "txtPassword";
            txtPassword.Size = new Size(334, 17);
            txtPassword.TabIndex = 6;
            txtPassword.UseSystemPasswordChar = true;
            txtPassword.WordWrap = false;
            // 
            // lblPassword
            // 
            lblPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblPassword.AutoSize = true;
            lblPassword.Font = new Font("Open Sans SemiBold", 9.900001F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblPassword.Location = new Point(0, 58);
            lblPassword.Margin = new Padding(8, 0, 8, 0);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(282, 20);
            lblPassword.TabIndex = 5;
            lblPassword.Text = "Enter your password:";
            // 
            // lblUsername
            // 
            lblUsername.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblUsername.AutoSize = true;
            lblUsername.Font = new Font("Open Sans SemiBold", 9.900001F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblUsername.Location = new Point(0, 0);
            lblUsername.Margin = new Padding(0);
            lblUsername.Name = "lblUsername";
            lblUsername.Size = new Size(159, 20);
            lblUsername.TabIndex = 7;
            lblUsername.Text = "Enter your username:";
            // 
            // txtUsername
            // 
            txtUsername.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtUsername.BorderStyle = BorderStyle.None;
            txtUsername.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtUsername.Location = new Point(0, 22);
            txtUsername.Margin = new Padding(8, 7, 8, 7);
            txtUsername.Name = "txtUsername";
            txtUsername.Size = new Size(334, 17);
            txtUsername.TabIndex = 8;
            txtUsername.WordWrap = false;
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
            // EnterUsernamePasswordForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(334, 751);
            Controls.Add(chkRememberMe);
            Controls.Add(btnCancel);
            Controls.Add(btnContinue);
            Controls.Add(txtUsername);
            Controls.Add(lblUsername);
            Controls.Add(txtPassword);
            Controls.Add(lblPassword);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(8, 7, 8, 7);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EnterUsernamePasswordForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Enter Tableau Cloud Username and Password";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
