using System.Drawing;
using System.Windows.Forms;

namespace TabWeaver
{
    partial class FilterMatchForm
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
            lblStartsWith = new Label();
            txtStartsWith = new TextBox();
            lblEndsWith = new Label();
            txtEndsWith = new TextBox();
            lblContains = new Label();
            txtContains = new TextBox();
            chkExclude = new CheckBox();
            SuspendLayout();
            // 
            // lblFieldCaption
            // 
            lblFieldCaption.Font = new Font("Open Sans", 14.1F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblFieldCaption.Location = new Point(0, 0);
            lblFieldCaption.Name = "lblFieldCaption";
            lblFieldCaption.Size = new Size(10, 10);
            lblFieldCaption.TabIndex = 20;
            lblFieldCaption.Text = "Match Filter";
            lblFieldCaption.Visible = false;
            // 
            // lblStartsWith
            // 
            lblStartsWith.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblStartsWith.Location = new Point(10, 20);
            lblStartsWith.Name = "lblStartsWith";
            lblStartsWith.Size = new Size(105, 23);
            lblStartsWith.TabIndex = 10;
            lblStartsWith.Text = "Starts with";
            lblStartsWith.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtStartsWith
            // 
            txtStartsWith.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtStartsWith.Location = new Point(120, 20);
            txtStartsWith.Name = "txtStartsWith";
            txtStartsWith.Size = new Size(365, 24);
            txtStartsWith.TabIndex = 1;
            // 
            // lblEndsWith
            // 
            lblEndsWith.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblEndsWith.Location = new Point(10, 60);
            lblEndsWith.Name = "lblEndsWith";
            lblEndsWith.Size = new Size(105, 23);
            lblEndsWith.TabIndex = 11;
            lblEndsWith.Text = "Ends with";
            lblEndsWith.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtEndsWith
            // 
            txtEndsWith.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtEndsWith.Location = new Point(120, 60);
            txtEndsWith.Name = "txtEndsWith";
            txtEndsWith.Size = new Size(365, 24);
            txtEndsWith.TabIndex = 2;
            // 
            // lblContains
            // 
            lblContains.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblContains.Location = new Point(10, 100);
            lblContains.Name = "lblContains";
            lblContains.Size = new Size(105, 23);
            lblContains.TabIndex = 12;
            lblContains.Text = "Contains";
            lblContains.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtContains
            // 
            txtContains.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtContains.Location = new Point(120, 100);
            txtContains.Name = "txtContains";
            txtContains.Size = new Size(365, 24);
            txtContains.TabIndex = 3;
            // 
            // chkExclude
            // 
            chkExclude.AutoSize = true;
            chkExclude.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkExclude.Location = new Point(12, 140);
            chkExclude.Name = "chkExclude";
            chkExclude.Size = new Size(70, 21);
            chkExclude.TabIndex = 4;
            chkExclude.Text = "Exclude";
            chkExclude.UseVisualStyleBackColor = true;
            // 
            // FilterMatchForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(496, 315);
            Controls.Add(chkExclude);
            Controls.Add(txtContains);
            Controls.Add(lblContains);
            Controls.Add(txtEndsWith);
            Controls.Add(lblEndsWith);
            Controls.Add(txtStartsWith);
            Controls.Add(lblStartsWith);
            Controls.Add(lblFieldCaption);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FilterMatchForm";
            Padding = new Padding(8);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Filter - Match";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblFieldCaption;
        private Label lblStartsWith;
        private TextBox txtStartsWith;
        private Label lblEndsWith;
        private TextBox txtEndsWith;
        private Label lblContains;
        private TextBox txtContains;
        private CheckBox chkExclude;
    }
}
