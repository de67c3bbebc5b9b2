using System.Windows.Forms;

namespace TabWeaver
{
    partial class AboutForm
    {
        private System.ComponentModel.IContainer components = null;

        private Label lblTitle;
        private Label lblVersion;
        private Label lblStatus;
        private Label lblLicenseType;
        private TextBox txtStatusMessage;
        private Label lblLicenseKey;
        private TextBox txtLicenseKey;
        private Button btnActivate;
        private CheckBox chkCheckUpdatesOnStartup;
        private Button btnClose;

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
            lblTitle = new System.Windows.Forms.Label();
            lblVersion = new System.Windows.Forms.Label();
            lblStatus = new System.Windows.Forms.Label();
            lblLicenseType = new System.Windows.Forms.Label();
            txtStatusMessage = new System.Windows.Forms.TextBox();
            lblLicenseKey = new System.Windows.Forms.Label();
            txtLicenseKey = new System.Windows.Forms.TextBox();
            btnActivate = new System.Windows.Forms.Button();
            chkCheckUpdatesOnStartup = new System.Windows.Forms.CheckBox();
            btnClose = new System.Windows.Forms.Button();

            this.SuspendLayout();

            // lblTitle
            lblTitle.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblTitle.Font = new System.Drawing.Font("Open Sans SemiBold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblTitle.Location = new System.Drawing.Point(12, 12);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new System.Drawing.Size(296, 28);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "TabWeaver";

            // lblVersion
            lblVersion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblVersion.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblVersion.Location = new System.Drawing.Point(12, 44);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new System.Drawing.Size(296, 22);
            lblVersion.TabIndex = 1;
            lblVersion.Text = "Version";

            // lblStatus
            lblStatus.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblStatus.Font = new System.Drawing.Font("Open Sans SemiBold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblStatus.Location = new System.Drawing.Point(12, 80);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(296, 22);
            lblStatus.TabIndex = 2;
            lblStatus.Text = "Status:";

            // lblLicenseType
            lblLicenseType.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblLicenseType.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblLicenseType.Location = new System.Drawing.Point(12, 104);
            lblLicenseType.Name = "lblLicenseType";
            lblLicenseType.Size = new System.Drawing.Size(296, 22);
            lblLicenseType.TabIndex = 3;
            lblLicenseType.Text = "License type:";

            // txtStatusMessage
            txtStatusMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtStatusMessage.BackColor = System.Drawing.SystemColors.Menu;
            txtStatusMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            txtStatusMessage.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            txtStatusMessage.Location = new System.Drawing.Point(12, 130);
            txtStatusMessage.Multiline = true;
            txtStatusMessage.Name = "txtStatusMessage";
            txtStatusMessage.ReadOnly = true;
            txtStatusMessage.Size = new System.Drawing.Size(296, 70);
            txtStatusMessage.TabIndex = 4;
            txtStatusMessage.TabStop = false;

            // lblLicenseKey
            lblLicenseKey.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblLicenseKey.Font = new System.Drawing.Font("Open Sans SemiBold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblLicenseKey.Location = new System.Drawing.Point(12, 212);
            lblLicenseKey.Name = "lblLicenseKey";
            lblLicenseKey.Size = new System.Drawing.Size(296, 22);
            lblLicenseKey.TabIndex = 5;
            lblLicenseKey.Text = "License key";

            // txtLicenseKey
            txtLicenseKey.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtLicenseKey.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            txtLicenseKey.Location = new System.Drawing.Point(12, 238);
            txtLicenseKey.Name = "txtLicenseKey";
            txtLicenseKey.Size = new System.Drawing.Size(296, 24);
            txtLicenseKey.TabIndex = 6;

            // btnActivate
            btnActivate.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnActivate.BackColor = System.Drawing.SystemColors.MenuHighlight;
            btnActivate.Cursor = System.Windows.Forms.Cursors.Hand;
            btnActivate.Enabled = false;
            btnActivate.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnActivate.Font = new System.Drawing.Font("Open Sans", 9F);
            btnActivate.ForeColor = System.Drawing.SystemColors.HighlightText;
            btnActivate.Location = new System.Drawing.Point(218, 270);
            btnActivate.Name = "btnActivate";
            btnActivate.Size = new System.Drawing.Size(90, 30);
            btnActivate.TabIndex = 7;
            btnActivate.Text = "Activate";
            btnActivate.UseVisualStyleBackColor = false;

            // chkCheckUpdatesOnStartup
            chkCheckUpdatesOnStartup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            chkCheckUpdatesOnStartup.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            chkCheckUpdatesOnStartup.Location = new System.Drawing.Point(12, 318);
            chkCheckUpdatesOnStartup.Name = "chkCheckUpdatesOnStartup";
            chkCheckUpdatesOnStartup.Size = new System.Drawing.Size(296, 24);
            chkCheckUpdatesOnStartup.TabIndex = 8;
            chkCheckUpdatesOnStartup.Text = "Check for updates on startup";
            chkCheckUpdatesOnStartup.UseVisualStyleBackColor = true;

            // btnClose
            btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnClose.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            btnClose.Cursor = System.Windows.Forms.Cursors.Hand;
            btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnClose.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            btnClose.ForeColor = System.Drawing.SystemColors.HighlightText;
            btnClose.Location = new System.Drawing.Point(218, 360);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(90, 30);
            btnClose.TabIndex = 9;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = false;

            // AboutForm
            this.AcceptButton = btnActivate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Menu;
            this.CancelButton = btnClose;
            this.ClientSize = new System.Drawing.Size(320, 402);
            this.Controls.Add(lblTitle);
            this.Controls.Add(lblVersion);
            this.Controls.Add(lblStatus);
            this.Controls.Add(lblLicenseType);
            this.Controls.Add(txtStatusMessage);
            this.Controls.Add(lblLicenseKey);
            this.Controls.Add(txtLicenseKey);
            this.Controls.Add(btnActivate);
            this.Controls.Add(chkCheckUpdatesOnStartup);
            this.Controls.Add(btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About TabWeaver";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
