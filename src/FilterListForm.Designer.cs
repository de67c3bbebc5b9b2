namespace TabWeaver
{
    partial class FilterListForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterListForm));
            this.lvListFilterFields = new System.Windows.Forms.ListView();
            this.values = new System.Windows.Forms.ColumnHeader();
            this.chkExclude = new System.Windows.Forms.CheckBox();
            this.imgSearch = new System.Windows.Forms.PictureBox();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblFilterFieldName = new System.Windows.Forms.Label();
            this.lblShowingFirstN = new System.Windows.Forms.Label();
            this.lblBkg = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.imgSearch)).BeginInit();
            this.SuspendLayout();
            // 
            // lvListFilterFields
            // 
            this.lvListFilterFields.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lvListFilterFields.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvListFilterFields.CheckBoxes = true;
            this.lvListFilterFields.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.values});
            this.lvListFilterFields.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvListFilterFields.FullRowSelect = true;
            this.lvListFilterFields.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvListFilterFields.HideSelection = false;
            this.lvListFilterFields.Location = new System.Drawing.Point(12, 44);
            this.lvListFilterFields.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.lvListFilterFields.Name = "lvListFilterFields";
            this.lvListFilterFields.Size = new System.Drawing.Size(473, 221);
            this.lvListFilterFields.TabIndex = 3;
            this.lvListFilterFields.UseCompatibleStateImageBehavior = false;
            this.lvListFilterFields.View = System.Windows.Forms.View.Details;
            // 
            // values
            // 
            this.values.Text = "Values";
            this.values.Width = 473;
            // 
            // chkExclude
            // 
            this.chkExclude.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkExclude.AutoSize = true;
            this.chkExclude.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkExclude.Location = new System.Drawing.Point(12, 269);
            this.chkExclude.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.chkExclude.Name = "chkExclude";
            this.chkExclude.Size = new System.Drawing.Size(70, 21);
            this.chkExclude.TabIndex = 4;
            this.chkExclude.Text = "Exclude";
            this.chkExclude.UseVisualStyleBackColor = true;
            // 
            // imgSearch
            // 
            this.imgSearch.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.imgSearch.BackColor = System.Drawing.SystemColors.Window;
            this.imgSearch.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("imgSearch.BackgroundImage")));
            this.imgSearch.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.imgSearch.Location = new System.Drawing.Point(362, 22);
            this.imgSearch.Margin = new System.Windows.Forms.Padding(2);
            this.imgSearch.Name = "imgSearch";
            this.imgSearch.Size = new System.Drawing.Size(18, 18);
            this.imgSearch.TabIndex = 26;
            this.imgSearch.TabStop = false;
            // 
            // txtSearch
            // 
            this.txtSearch.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtSearch.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtSearch.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSearch.Location = new System.Drawing.Point(12, 24);
            this.txtSearch.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(352, 17);
            this.txtSearch.TabIndex = 1;
            this.txtSearch.WordWrap = false;
            // 
            // chkSelectAll
            // 
            this.chkSelectAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.chkSelectAll.AutoSize = true;
            this.chkSelectAll.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSelectAll.Location = new System.Drawing.Point(399, 22);
            this.chkSelectAll.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.Size = new System.Drawing.Size(78, 21);
            this.chkSelectAll.TabIndex = 2;
            this.chkSelectAll.Text = "Select All";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.btnSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnSave.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSave.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnSave.Location = new System.Drawing.Point(-90, -677);
            this.btnSave.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(349, 76);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCancel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.btnCancel.Location = new System.Drawing.Point(633, -677);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(349, 76);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Visible = false;
            // 
            // lblFilterFieldName
            // 
            this.lblFilterFieldName.Font = new System.Drawing.Font("Open Sans", 14.1F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilterFieldName.Location = new System.Drawing.Point(0, 0);
            this.lblFilterFieldName.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.lblFilterFieldName.Name = "lblFilterFieldName";
            this.lblFilterFieldName.Size = new System.Drawing.Size(10, 10);
            this.lblFilterFieldName.TabIndex = 27;
            this.lblFilterFieldName.Text = "List Filter";
            this.lblFilterFieldName.Visible = false;
            // 
            // lblShowingFirstN
            // 
            this.lblShowingFirstN.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblShowingFirstN.Font = new System.Drawing.Font("Open Sans SemiBold", 9.900001F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblShowingFirstN.Location = new System.Drawing.Point(283, 266);
            this.lblShowingFirstN.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.lblShowingFirstN.Name = "lblShowingFirstN";
            this.lblShowingFirstN.Size = new System.Drawing.Size(207, 26);
            this.lblShowingFirstN.TabIndex = 28;
            this.lblShowingFirstN.Text = "*Showing first 500 results";
            this.lblShowingFirstN.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblShowingFirstN.Visible = false;
            // 
            // lblBkg
            // 
            this.lblBkg.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblBkg.BackColor = System.Drawing.SystemColors.Window;
            this.lblBkg.Font = new System.Drawing.Font("Open Sans SemiBold", 9.900001F, System.Drawing.FontStyle.Bold);
            this.lblBkg.Location = new System.Drawing.Point(12, 22);
            this.lblBkg.Margin = new System.Windows.Forms.Padding(0);
            this.lblBkg.Name = "lblBkg";
            this.lblBkg.Size = new System.Drawing.Size(368, 19);
            this.lblBkg.TabIndex = 114;
            // 
            // FilterListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Menu;
            this.ClientSize = new System.Drawing.Size(496, 315);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.imgSearch);
            this.Controls.Add(this.chkExclude);
            this.Controls.Add(this.lvListFilterFields);
            this.Controls.Add(this.lblFilterFieldName);
            this.Controls.Add(this.lblShowingFirstN);
            this.Controls.Add(this.chkSelectAll);
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.lblBkg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilterListForm";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filter - List";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FilterListForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.imgSearch)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView lvListFilterFields;
        private System.Windows.Forms.CheckBox chkExclude;
        private System.Windows.Forms.PictureBox imgSearch;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.ColumnHeader values;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblFilterFieldName;
        private System.Windows.Forms.Label lblShowingFirstN;
        private System.Windows.Forms.Label lblBkg;
    }
}
