using System.Drawing;
using System.Windows.Forms;

namespace TabWeaver
{
    partial class FilterQuantitativeNumericalForm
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
            lblQNAggregation = new Label();
            cmbQNAggregation = new ComboBox();
            grpQFilterType = new GroupBox();
            rdoRange = new RadioButton();
            rdoAtLeast = new RadioButton();
            rdoAtMost = new RadioButton();
            rdoOnlyNull = new RadioButton();
            rdoOnlyNonNull = new RadioButton();
            lblMin = new Label();
            txtMin = new TextBox();
            lblMax = new Label();
            txtMax = new TextBox();
            chkIncludeNulls = new CheckBox();
            lblError = new Label();
            grpQFilterType.SuspendLayout();
            SuspendLayout();
            // 
            // lblFieldCaption
            // 
            lblFieldCaption.Font = new Font("Open Sans", 14.1F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblFieldCaption.Location = new Point(0, 0);
            lblFieldCaption.Name = "lblFieldCaption";
            lblFieldCaption.Size = new Size(10, 10);
            lblFieldCaption.TabIndex = 20;
            lblFieldCaption.Text = "Quantitative Numerical Filter";
            lblFieldCaption.Visible = false;
            // 
            // lblQNAggregation
            // 
            lblQNAggregation.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblQNAggregation.Location = new Point(10, 14);
            lblQNAggregation.Name = "lblQNAggregation";
            lblQNAggregation.Size = new Size(105, 23);
            lblQNAggregation.TabIndex = 10;
            lblQNAggregation.Text = "Aggregation";
            lblQNAggregation.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // cmbQNAggregation
            // 
            cmbQNAggregation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbQNAggregation.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cmbQNAggregation.FormattingEnabled = true;
            cmbQNAggregation.Items.AddRange(new object[] { "(None)", "SUM", "AVG", "MEDIAN", "COUNT", "COUNTD", "MIN", "MAX", "STDEV", "VAR" });
            cmbQNAggregation.Location = new Point(120, 14);
            cmbQNAggregation.Name = "cmbQNAggregation";
            cmbQNAggregation.Size = new Size(150, 25);
            cmbQNAggregation.TabIndex = 1;
            // 
            // grpQFilterType
            // 
            grpQFilterType.Controls.Add(rdoRange);
            grpQFilterType.Controls.Add(rdoAtLeast);
            grpQFilterType.Controls.Add(rdoAtMost);
            grpQFilterType.Controls.Add(rdoOnlyNull);
            grpQFilterType.Controls.Add(rdoOnlyNonNull);
            grpQFilterType.Location = new Point(12, 48);
            grpQFilterType.Name = "grpQFilterType";
            grpQFilterType.Size = new Size(473, 112);
            grpQFilterType.TabIndex = 2;
            grpQFilterType.TabStop = false;
            // 
            // rdoRange
            // 
            rdoRange.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoRange.Location = new Point(12, 18);
            rdoRange.Name = "rdoRange";
            rdoRange.Size = new Size(210, 26);
            rdoRange.TabIndex = 1;
            rdoRange.Text = "Range of values";
            rdoRange.UseVisualStyleBackColor = true;
            // 
            // rdoAtLeast
            // 
            rdoAtLeast.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoAtLeast.Location = new Point(12, 48);
            rdoAtLeast.Name = "rdoAtLeast";
            rdoAtLeast.Size = new Size(210, 26);
            rdoAtLeast.TabIndex = 2;
            rdoAtLeast.Text = "At least";
            rdoAtLeast.UseVisualStyleBackColor = true;
            // 
            // rdoAtMost
            // 
            rdoAtMost.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoAtMost.Location = new Point(12, 78);
            rdoAtMost.Name = "rdoAtMost";
            rdoAtMost.Size = new Size(210, 26);
            rdoAtMost.TabIndex = 3;
            rdoAtMost.Text = "At most";
            rdoAtMost.UseVisualStyleBackColor = true;
            // 
            // rdoOnlyNull
            // 
            rdoOnlyNull.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoOnlyNull.Location = new Point(240, 18);
            rdoOnlyNull.Name = "rdoOnlyNull";
            rdoOnlyNull.Size = new Size(220, 26);
            rdoOnlyNull.TabIndex = 4;
            rdoOnlyNull.Text = "Only null values";
            rdoOnlyNull.UseVisualStyleBackColor = true;
            // 
            // rdoOnlyNonNull
            // 
            rdoOnlyNonNull.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoOnlyNonNull.Location = new Point(240, 48);
            rdoOnlyNonNull.Name = "rdoOnlyNonNull";
            rdoOnlyNonNull.Size = new Size(220, 26);
            rdoOnlyNonNull.TabIndex = 5;
            rdoOnlyNonNull.Text = "Only non-null values";
            rdoOnlyNonNull.UseVisualStyleBackColor = true;
            // 
            // lblMin
            // 
            lblMin.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblMin.Location = new Point(10, 172);
            lblMin.Name = "lblMin";
            lblMin.Size = new Size(105, 23);
            lblMin.TabIndex = 13;
            lblMin.Text = "Minimum";
            lblMin.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtMin
            // 
            txtMin.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtMin.Location = new Point(120, 172);
            txtMin.Name = "txtMin";
            txtMin.Size = new Size(150, 24);
            txtMin.TabIndex = 3;
            // 
            // lblMax
            // 
            lblMax.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblMax.Location = new Point(10, 206);
            lblMax.Name = "lblMax";
            lblMax.Size = new Size(105, 23);
            lblMax.TabIndex = 14;
            lblMax.Text = "Maximum";
            lblMax.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtMax
            // 
            txtMax.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtMax.Location = new Point(120, 206);
            txtMax.Name = "txtMax";
            txtMax.Size = new Size(150, 24);
            txtMax.TabIndex = 4;
            // 
            // chkIncludeNulls
            // 
            chkIncludeNulls.AutoSize = true;
            chkIncludeNulls.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkIncludeNulls.Location = new Point(12, 242);
            chkIncludeNulls.Name = "chkIncludeNulls";
            chkIncludeNulls.Size = new Size(140, 21);
            chkIncludeNulls.TabIndex = 5;
            chkIncludeNulls.Text = "Include null values";
            chkIncludeNulls.UseVisualStyleBackColor = true;
            // 
            // lblError
            // 
            lblError.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblError.ForeColor = Color.Firebrick;
            lblError.Location = new Point(120, 270);
            lblError.Name = "lblError";
            lblError.Size = new Size(365, 37);
            lblError.TabIndex = 15;
            // 
            // FilterQuantitativeNumericalForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(496, 315);
            Controls.Add(lblError);
            Controls.Add(chkIncludeNulls);
            Controls.Add(txtMax);
            Controls.Add(lblMax);
            Controls.Add(txtMin);
            Controls.Add(lblMin);
            Controls.Add(grpQFilterType);
            Controls.Add(cmbQNAggregation);
            Controls.Add(lblQNAggregation);
            Controls.Add(lblFieldCaption);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FilterQuantitativeNumericalForm";
            Padding = new Padding(8);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Filter - Quantitative Numerical";
            grpQFilterType.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblFieldCaption;
        private Label lblQNAggregation;
        private ComboBox cmbQNAggregation;
        private GroupBox grpQFilterType;
        private RadioButton rdoRange;
        private RadioButton rdoAtLeast;
        private RadioButton rdoAtMost;
        private RadioButton rdoOnlyNull;
        private RadioButton rdoOnlyNonNull;
        private Label lblMin;
        private TextBox txtMin;
        private Label lblMax;
        private TextBox txtMax;
        private CheckBox chkIncludeNulls;
        private Label lblError;
    }
}
