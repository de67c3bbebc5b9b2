using System.Drawing;
using System.Windows.Forms;

namespace TabWeaver
{
    partial class FilterRelativeDateForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            lblFieldCaption = new Label();
            lblPeriodType = new Label();
            cmbPeriodType = new ComboBox();
            grpDateRange = new GroupBox();
            rdoLast = new RadioButton();
            rdoCurrent = new RadioButton();
            rdoNext = new RadioButton();
            rdoLastN = new RadioButton();
            rdoNextN = new RadioButton();
            rdoToDate = new RadioButton();
            lblRange = new Label();
            nudRange = new NumericUpDown();
            chkAnchorDate = new CheckBox();
            dtpAnchorDate = new DateTimePicker();
            chkIncludeNulls = new CheckBox();
            grpDateRange.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudRange).BeginInit();
            SuspendLayout();
            // 
            // lblFieldCaption
            // 
            lblFieldCaption.Font = new Font("Open Sans", 14.1F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblFieldCaption.Location = new Point(0, 0);
            lblFieldCaption.Name = "lblFieldCaption";
            lblFieldCaption.Size = new Size(10, 10);
            lblFieldCaption.TabIndex = 20;
            lblFieldCaption.Text = "Relative Date Filter";
            lblFieldCaption.Visible = false;
            // 
            // lblPeriodType
            // 
            lblPeriodType.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblPeriodType.Location = new Point(10, 14);
            lblPeriodType.Name = "lblPeriodType";
            lblPeriodType.Size = new Size(105, 23);
            lblPeriodType.TabIndex = 10;
            lblPeriodType.Text = "Period";
            lblPeriodType.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // cmbPeriodType
            // 
            cmbPeriodType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPeriodType.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cmbPeriodType.FormattingEnabled = true;
            cmbPeriodType.Items.AddRange(new object[] { "Years", "Quarters", "Months", "Weeks", "Days" });
            cmbPeriodType.Location = new Point(120, 14);
            cmbPeriodType.Name = "cmbPeriodType";
            cmbPeriodType.Size = new Size(150, 25);
            cmbPeriodType.TabIndex = 1;
            // 
            // grpDateRange
            // 
            grpDateRange.Controls.Add(rdoLast);
            grpDateRange.Controls.Add(rdoCurrent);
            grpDateRange.Controls.Add(rdoNext);
            grpDateRange.Controls.Add(rdoLastN);
            grpDateRange.Controls.Add(rdoNextN);
            grpDateRange.Controls.Add(rdoToDate);
            grpDateRange.Location = new Point(12, 48);
            grpDateRange.Name = "grpDateRange";
            grpDateRange.Size = new Size(473, 112);
            grpDateRange.TabIndex = 2;
            grpDateRange.TabStop = false;
            // 
            // rdoLast
            // 
            rdoLast.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoLast.Location = new Point(12, 18);
            rdoLast.Name = "rdoLast";
            rdoLast.Size = new Size(210, 26);
            rdoLast.TabIndex = 1;
            rdoLast.Text = "Previous year";
            rdoLast.UseVisualStyleBackColor = true;
            // 
            // rdoCurrent
            // 
            rdoCurrent.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoCurrent.Location = new Point(12, 48);
            rdoCurrent.Name = "rdoCurrent";
            rdoCurrent.Size = new Size(210, 26);
            rdoCurrent.TabIndex = 2;
            rdoCurrent.Text = "This year";
            rdoCurrent.UseVisualStyleBackColor = true;
            // 
            // rdoNext
            // 
            rdoNext.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoNext.Location = new Point(12, 78);
            rdoNext.Name = "rdoNext";
            rdoNext.Size = new Size(210, 26);
            rdoNext.TabIndex = 3;
            rdoNext.Text = "Next year";
            rdoNext.UseVisualStyleBackColor = true;
            // 
            // rdoLastN
            // 
            rdoLastN.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoLastN.Location = new Point(240, 18);
            rdoLastN.Name = "rdoLastN";
            rdoLastN.Size = new Size(220, 26);
            rdoLastN.TabIndex = 4;
            rdoLastN.Text = "Last N years";
            rdoLastN.UseVisualStyleBackColor = true;
            // 
            // rdoNextN
            // 
            rdoNextN.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoNextN.Location = new Point(240, 48);
            rdoNextN.Name = "rdoNextN";
            rdoNextN.Size = new Size(220, 26);
            rdoNextN.TabIndex = 5;
            rdoNextN.Text = "Next N years";
            rdoNextN.UseVisualStyleBackColor = true;
            // 
            // rdoToDate
            // 
            rdoToDate.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoToDate.Location = new Point(240, 78);
            rdoToDate.Name = "rdoToDate";
            rdoToDate.Size = new Size(220, 26);
            rdoToDate.TabIndex = 6;
            rdoToDate.Text = "Year to date";
            rdoToDate.UseVisualStyleBackColor = true;
            // 
            // lblRange
            // 
            lblRange.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblRange.Location = new Point(10, 172);
            lblRange.Name = "lblRange";
            lblRange.Size = new Size(105, 23);
            lblRange.TabIndex = 11;
            lblRange.Text = "N";
            lblRange.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // nudRange
            // 
            nudRange.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            nudRange.Location = new Point(120, 172);
            nudRange.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            nudRange.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudRange.Name = "nudRange";
            nudRange.Size = new Size(80, 24);
            nudRange.TabIndex = 3;
            nudRange.Value = new decimal(new int[] { 3, 0, 0, 0 });
            // 
            // chkAnchorDate
            // 
            chkAnchorDate.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkAnchorDate.Location = new Point(12, 208);
            chkAnchorDate.Name = "chkAnchorDate";
            chkAnchorDate.Size = new Size(105, 24);
            chkAnchorDate.TabIndex = 4;
            chkAnchorDate.Text = "Relative to";
            chkAnchorDate.UseVisualStyleBackColor = true;
            // 
            // dtpAnchorDate
            // 
            dtpAnchorDate.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            dtpAnchorDate.Format = DateTimePickerFormat.Short;
            dtpAnchorDate.Location = new Point(120, 208);
            dtpAnchorDate.Name = "dtpAnchorDate";
            dtpAnchorDate.Size = new Size(150, 24);
            dtpAnchorDate.TabIndex = 5;
            // 
            // chkIncludeNulls
            // 
            chkIncludeNulls.AutoSize = true;
            chkIncludeNulls.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkIncludeNulls.Location = new Point(12, 244);
            chkIncludeNulls.Name = "chkIncludeNulls";
            chkIncludeNulls.Size = new Size(140, 21);
            chkIncludeNulls.TabIndex = 6;
            chkIncludeNulls.Text = "Include null values";
            chkIncludeNulls.UseVisualStyleBackColor = true;
            // 
            // FilterRelativeDateForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(496, 315);
            Controls.Add(chkIncludeNulls);
            Controls.Add(dtpAnchorDate);
            Controls.Add(chkAnchorDate);
            Controls.Add(nudRange);
            Controls.Add(lblRange);
            Controls.Add(grpDateRange);
            Controls.Add(cmbPeriodType);
            Controls.Add(lblPeriodType);
            Controls.Add(lblFieldCaption);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FilterRelativeDateForm";
            Padding = new Padding(8);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Filter - Relative Date";
            grpDateRange.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)nudRange).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblFieldCaption;
        private Label lblPeriodType;
        private ComboBox cmbPeriodType;
        private GroupBox grpDateRange;
        private RadioButton rdoLast;
        private RadioButton rdoCurrent;
        private RadioButton rdoNext;
        private RadioButton rdoLastN;
        private RadioButton rdoNextN;
        private RadioButton rdoToDate;
        private Label lblRange;
        private NumericUpDown nudRange;
        private CheckBox chkAnchorDate;
        private DateTimePicker dtpAnchorDate;
        private CheckBox chkIncludeNulls;
    }
}
