using System.Windows.Forms;

namespace TabWeaver
{
    partial class SetCredentialsForm
    {
        private System.ComponentModel.IContainer components = null;

        private Label lblTCAddress;
        private TextBox txtSignInFailed;
        private Label lblAuthMethod;
        private TextBox txtSiteAddress;
        private GroupBox grpAuthMethod;
        private RadioButton rdoSSO;
        private RadioButton rdoPAT;
        private RadioButton rdoUsernamePassword;
        private Button btnContinue;
        private Label lblTCAExample;
        private Button btnCancel;
        private ToolTip toolTipSSO;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            lblTCAddress = new System.Windows.Forms.Label();
            txtSignInFailed = new System.Windows.Forms.TextBox();
            lblAuthMethod = new System.Windows.Forms.Label();
            txtSiteAddress = new System.Windows.Forms.TextBox();
            grpAuthMethod = new System.Windows.Forms.GroupBox();
            rdoUsernamePassword = new System.Windows.Forms.RadioButton();
            rdoSSO = new System.Windows.Forms.RadioButton();
            rdoPAT = new System.Windows.Forms.RadioButton();
            btnContinue = new System.Windows.Forms.Button();
            lblTCAExample = new System.Windows.Forms.Label();
            btnCancel = new System.Windows.Forms.Button();

            toolTipSSO = new ToolTip(components);

            grpAuthMethod.SuspendLayout();
            this.SuspendLayout();

            // lblTCAddress
            lblTCAddress.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblTCAddress.Font = new System.Drawing.Font("Open Sans SemiBold", 9.9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblTCAddress.Location = new System.Drawing.Point(0, 0);
            lblTCAddress.Margin = new System.Windows.Forms.Padding(0);
            lblTCAddress.Name = "lblTCAddress";
            lblTCAddress.Size = new System.Drawing.Size(840, 62);
            lblTCAddress.TabIndex = 0;
            lblTCAddress.Text = "Enter your Tableau Cloud address";

            // txtSignInFailed
            txtSignInFailed.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtSignInFailed.BackColor = System.Drawing.SystemColors.Menu;
            txtSignInFailed.BorderStyle = System.Windows.Forms.BorderStyle.None;
            txtSignInFailed.Font = new System.Drawing.Font("Open Sans", 11.1F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            txtSignInFailed.ForeColor = System.Drawing.Color.Maroon;
            txtSignInFailed.Location = new System.Drawing.Point(0, 609);
            txtSignInFailed.Margin = new System.Windows.Forms.Padding(20, 18, 20, 18);
            txtSignInFailed.Multiline = true;
            txtSignInFailed.Name = "txtSignInFailed";
            txtSignInFailed.ReadOnly = true;
            txtSignInFailed.Size = new System.Drawing.Size(840, 168);
            txtSignInFailed.TabIndex = 6;
            txtSignInFailed.Visible = false;

            // lblAuthMethod
            lblAuthMethod.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblAuthMethod.Font = new System.Drawing.Font("Open Sans SemiBold", 9.9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblAuthMethod.Location = new System.Drawing.Point(0, 250);
            lblAuthMethod.Margin = new System.Windows.Forms.Padding(20, 0, 20, 0);
            lblAuthMethod.Name = "lblAuthMethod";
            lblAuthMethod.Size = new System.Drawing.Size(840, 55);
            lblAuthMethod.TabIndex = 1;
            lblAuthMethod.Text = "Choose an Authentication Method";

            // txtSiteAddress
            txtSiteAddress.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtSiteAddress.BorderStyle = System.Windows.Forms.BorderStyle.None;
            txtSiteAddress.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            txtSiteAddress.Location = new System.Drawing.Point(0, 85);
            txtSiteAddress.Margin = new System.Windows.Forms.Padding(20, 18, 20, 18);
            txtSiteAddress.Name = "txtSiteAddress";
            txtSiteAddress.Size = new System.Drawing.Size(835, 41);
            txtSiteAddress.TabIndex = 0;

            // grpAuthMethod
            grpAuthMethod.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            grpAuthMethod.Controls.Add(rdoUsernamePassword);
            grpAuthMethod.Controls.Add(rdoSSO);
            grpAuthMethod.Controls.Add(rdoPAT);
            grpAuthMethod.Location = new System.Drawing.Point(-68, 267);
            grpAuthMethod.Margin = new System.Windows.Forms.Padding(0);
            grpAuthMethod.Name = "grpAuthMethod";
            grpAuthMethod.Padding = new System.Windows.Forms.Padding(70, 0, 70, 0);
            grpAuthMethod.Size = new System.Drawing.Size(942, 290);
            grpAuthMethod.TabIndex = 3;
            grpAuthMethod.TabStop = false;

            // rdoUsernamePassword
            rdoUsernamePassword.AutoSize = true;
            rdoUsernamePassword.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            rdoUsernamePassword.Location = new System.Drawing.Point(90, 60);
            rdoUsernamePassword.Margin = new System.Windows.Forms.Padding(20, 18, 20, 18);
            rdoUsernamePassword.Name = "rdoUsernamePassword";
            rdoUsernamePassword.Size = new System.Drawing.Size(373, 48);
            rdoUsernamePassword.TabIndex = 0;
            rdoUsernamePassword.TabStop = true;
            rdoUsernamePassword.Text = "Username && Password";
            rdoUsernamePassword.UseVisualStyleBackColor = true;

            // rdoSSO
            rdoSSO.AutoSize = true;
            rdoSSO.Enabled = false; // Until SSO authentication is added.
            rdoSSO.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            rdoSSO.Location = new System.Drawing.Point(90, 200);
            rdoSSO.Margin = new System.Windows.Forms.Padding(20, 18, 20, 18);
            rdoSSO.Name = "rdoSSO";
            rdoSSO.Size = new System.Drawing.Size(111, 48);
            rdoSSO.TabIndex = 2;
            rdoSSO.TabStop = true;
            rdoSSO.Text = "SSO";
            toolTipSSO.SetToolTip(rdoSSO, "Single Sign-On - coming soon!");
            rdoSSO.UseVisualStyleBackColor = true;

            // rdoPAT
            rdoPAT.AutoSize = true;
            rdoPAT.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            rdoPAT.Location = new System.Drawing.Point(90, 130);
            rdoPAT.Margin = new System.Windows.Forms.Padding(20, 18, 20, 18);
            rdoPAT.Name = "rdoPAT";
            rdoPAT.Size = new System.Drawing.Size(452, 48);
            rdoPAT.TabIndex = 1;
            rdoPAT.TabStop = true;
            rdoPAT.Text = "PAT (Personal Access Token)";
            rdoPAT.UseVisualStyleBackColor = true;

            // btnContinue
            btnContinue.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnContinue.BackColor = System.Drawing.SystemColors.MenuHighlight;
            btnContinue.Cursor = System.Windows.Forms.Cursors.Hand;
            btnContinue.Enabled = false;
            btnContinue.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnContinue.Font = new System.Drawing.Font("Open Sans", 9.9F);
            btnContinue.ForeColor = System.Drawing.SystemColors.HighlightText;
            btnContinue.Location = new System.Drawing.Point(660, 1802);
            btnContinue.Margin = new System.Windows.Forms.Padding(20, 18, 20, 18);
            btnContinue.Name = "btnContinue";
            btnContinue.Size = new System.Drawing.Size(175, 75);
            btnContinue.TabIndex = 3;
            btnContinue.Text = "Continue";
            btnContinue.UseVisualStyleBackColor = false;

            // lblTCAExample
            lblTCAExample.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblTCAExample.Font = new System.Drawing.Font("Open Sans Light", 6.9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            lblTCAExample.Location = new System.Drawing.Point(-6, 144);
            lblTCAExample.Margin = new System.Windows.Forms.Padding(20, 0, 20, 0);
            lblTCAExample.Name = "lblTCAExample";
            lblTCAExample.Size = new System.Drawing.Size(840, 103);
            lblTCAExample.TabIndex = 4;
            lblTCAExample.Text = "Example: 10ay.online.tableau.com/#/site/MyTableauSiteName/home";

            // btnCancel
            btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            btnCancel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnCancel.Font = new System.Drawing.Font("Open Sans", 9.9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            btnCancel.ForeColor = System.Drawing.SystemColors.HighlightText;
            btnCancel.Location = new System.Drawing.Point(0, 1802);
            btnCancel.Margin = new System.Windows.Forms.Padding(20, 18, 20, 18);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(175, 75);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += new System.EventHandler(this.btnCancel_Click);


            // toolTipSSO
            toolTipSSO.ShowAlways = true;

            // SetCredentialsForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(240F, 240F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Menu;
            this.ClientSize = new System.Drawing.Size(835, 1878);
            this.Controls.Add(lblAuthMethod);
            this.Controls.Add(btnCancel); 
            this.Controls.Add(lblTCAExample);
            this.Controls.Add(btnContinue);
            this.Controls.Add(grpAuthMethod);
            this.Controls.Add(txtSiteAddress);
            this.Controls.Add(txtSignInFailed);
            this.Controls.Add(lblTCAddress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(20, 18, 20, 18);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetCredentialsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Set Credentials";
            grpAuthMethod.ResumeLayout(false);
            grpAuthMethod.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion


    }
}
