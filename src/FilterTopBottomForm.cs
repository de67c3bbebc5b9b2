/*
 * Shows a borderless picker for a top or bottom N filter: a direction, a count, an aggregation and
 * one field from a searchable list. The constructor clones the caller's field items, restores any
 * earlier choices and wires events that keep Save enabled only while one field and an aggregation
 * are chosen. BuildFilterResult packs the choices into FilterResult using the same keys the
 * constructor reads back, so a saved result can be passed in again as existingValues. In embedded
 * mode the host hides nothing else but the buttons and calls BuildFilterResult itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TabWeaver
{
    public class FilterTopBottomForm : Form
    {
        /// <summary>
        /// Chosen once in the constructor; it decides whether Save and Cancel are shown and whether
        /// BuildFilterResult warns the user.
        /// </summary>
        private readonly bool _embedMode;
        /// <summary>
        /// Unfiltered clones of the caller's items; the search rebuilds the visible list from
        /// these, so the full list is never lost while filtering.
        /// </summary>
        private List<ListViewItem> originalFieldItems;
        private System.ComponentModel.IContainer components;
        private Label lblFieldCaption;
        private ComboBox cmbTBAggregation;
        private PictureBox imgSearch;
        private ListView lvTBFieldToMeasure;
        private ColumnHeader Field;
        private TextBox txtTBSearch;
        private NumericUpDown nudHowMany;
        private GroupBox grpTBDirection;
        private RadioButton rdoBottom;
        private RadioButton rdoTop;
        private Button btnCancel;
        private Button btnSave;
        private Label lblBasedOn;
        private Label lblOf;
        private Label lblOfThisFieldCaption;
        private ImageList imgLstDataType;
        private Label lblBkg;

        /// <summary>Populated when user clicks Save; null if user cancels.</summary>
        public Dictionary<string, object> FilterResult { get; private set; }

        /// <summary>
        /// The caption becomes the bold label after the count: "Order" shows as "Order(s)", "Sales"
        /// stays as is, and null shows as an empty label.
        /// </summary>
        public FilterTopBottomForm(string fieldCaption, List<ListViewItem> fieldItems, Dictionary<string, object> existingValues = null, bool embedMode = false)
        {
            InitializeComponent();
            _embedMode = embedMode;
            lblFieldCaption.Text = fieldCaption ?? "";
            // If the field caption does not end with "s", add "(s)".
            if (!string.IsNullOrEmpty(fieldCaption) && fieldCaption.Substring(fieldCaption.Length - 1) != "s")
            {
                lblOfThisFieldCaption.Text = fieldCaption + "(s)";
            }
            else
            {
                lblOfThisFieldCaption.Text = fieldCaption ?? "";
            }
            FilterResult = null;

            // Save the original field items list
            originalFieldItems = new List<ListViewItem>();

            // Add field items to the ListView
            foreach (var item in fieldItems)
            {
                // Each item is cloned because a ListViewItem can belong to only one ListView, and
                // the caller's items may already sit in another list.
                var clone = (ListViewItem)item.Clone();
                originalFieldItems.Add(clone);
                lvTBFieldToMeasure.Items.Add(clone);
            }

            // Adjust column width to fit ListView
            AdjustFieldColumnWidth();

            // Search box
            txtTBSearch.TextChanged += TxtTBSearch_TextChanged;

            // Validation monitor
            lvTBFieldToMeasure.SelectedIndexChanged += ValidateSaveButton;
            cmbTBAggregation.SelectedIndexChanged += ValidateSaveButton;
            nudHowMany.ValueChanged += ValidateSaveButton;

            // React to form load and resize
            Load += FilterTopBottomForm_Load;
            lvTBFieldToMeasure.SizeChanged += (s, e) => AdjustFieldColumnWidth();

            if (_embedMode)
            {
                // In embedded mode the Save/Cancel buttons stay hidden
                btnSave.Visible = false;
                btnCancel.Visible = false;
            }
            else
            {
                // Standalone, Save and Cancel show in a strip below the field list, the borderless
                // dialog's only way to close.
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + 40);
                btnCancel.SetBounds(12, ClientSize.Height - 38, 80, 30);
                btnSave.SetBounds(ClientSize.Width - 92, ClientSize.Height - 38, 80, 30);
                btnSave.Visible = true;
                btnCancel.Visible = true;
                btnSave.Click += BtnSave_Click;
                btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; };
            }

            if (existingValues != null)
            {
                // Field to measure
                if (existingValues.TryGetValue("FieldToMeasure", out var fieldObj))
                {
                    // The first item whose text equals the saved field is selected and scrolled
                    // into view; if none matches, nothing is selected and Save stays disabled.
                    foreach (ListViewItem item in lvTBFieldToMeasure.Items)
                    {
                        if (item.Text == fieldObj.ToString())
                        {
                            item.Selected = true;
                            item.EnsureVisible();
                            break;
                        }
                    }
                }

                // Aggregation
                if (existingValues.TryGetValue("Aggregation", out var aggObj))
                {
                    cmbTBAggregation.SelectedItem = aggObj.ToString();
                }

                // How many
                if (existingValues.TryGetValue("HowMany", out var howManyObj) && int.TryParse(howManyObj.ToString(), out int howMany))
                {
                    // Clamped so a saved count above the spinner's Maximum does not exceed it.
                    nudHowMany.Value = Math.Min(howMany, nudHowMany.Maximum);
                }

                // Direction
                if (existingValues.TryGetValue("Direction", out var dirObj))
                {
                    // Any other saved direction string leaves the default, Top, checked.
                    if (dirObj.ToString() == "Top") rdoTop.Checked = true;
                    else if (dirObj.ToString() == "Bottom") rdoBottom.Checked = true;
                }
            }

            this.cmbTBAggregation.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbTBAggregation_DrawItem);
            // Sets the initial Save state, which also covers the case where no existing values
            // were given.
            ValidateSaveButton(null, null);
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on the item text, and an empty search
        /// shows every item. Replacing the items drops any current selection, so Save is disabled
        /// until a field is chosen again.
        /// </summary>
        private void TxtTBSearch_TextChanged(object sender, EventArgs e)
        {
            string searchText = txtTBSearch.Text.Trim().ToLower();
            lvTBFieldToMeasure.Items.Clear();

            foreach (var item in originalFieldItems)
            {
                if (item.Text.ToLower().Contains(searchText))
                {
                    lvTBFieldToMeasure.Items.Add((ListViewItem)item.Clone());
                }
            }

            AdjustFieldColumnWidth();
        }

        private void ValidateSaveButton(object sender, EventArgs e)
        {
            // MultiSelect is off, so the count can only be zero or one.
            btnSave.Enabled = lvTBFieldToMeasure.SelectedItems.Count == 1 && cmbTBAggregation.SelectedItem != null;
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // The form closes with OK only in standalone mode; in embedded mode the host reads
            // FilterResult.
            if (BuildFilterResult() && !_embedMode)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Captures the current selection into FilterResult.
        /// Returns false when validation fails (no field / no aggregation selected).
        /// </summary>
        public bool BuildFilterResult()
        {
            // Standalone, Save is disabled in this state, so the warning is only needed when a
            // host calls this method directly.
            if (lvTBFieldToMeasure.SelectedItems.Count == 0 || cmbTBAggregation.SelectedItem == null)
            {
                if (_embedMode)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "Select a field to measure and an aggregation before saving.",
                        "Top/Bottom Filter",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
                return false;
            }
            // HowMany is stored as an int and Direction as "Top" or "Bottom", the forms the
            // constructor parses back.
            FilterResult = new Dictionary<string, object>
            {
                { "FieldToMeasure", lvTBFieldToMeasure.SelectedItems[0].Text },
                { "Aggregation", cmbTBAggregation.SelectedItem.ToString() },
                { "HowMany", (int)nudHowMany.Value },
                { "Direction", rdoTop.Checked ? "Top" : "Bottom" }
            };
            return true;
        }

        private void cmbTBAggregation_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            // The index is -1 when there is no item to draw, so only the background and focus
            // rectangle are painted then.
            if (e.Index >= 0 && e.Index < cmbTBAggregation.Items.Count)
            {
                string text = cmbTBAggregation.Items[e.Index].ToString();
                using (Brush textBrush = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(text, e.Font, textBrush, e.Bounds);
                }
            }

            e.DrawFocusRectangle();
        }

        private void FilterTopBottomForm_Load(object sender, EventArgs e)
        {
            AdjustFieldColumnWidth();
        }

        /// <summary>
        /// The single column is stretched to the list's client width so the full-row highlight
        /// spans the list; the header is hidden, so the column only shapes rows. Called on load, on
        /// resize and after each search.
        /// </summary>
        private void AdjustFieldColumnWidth()
        {
            if (lvTBFieldToMeasure.Columns.Count == 0)
                return;

            lvTBFieldToMeasure.Columns[0].Width = lvTBFieldToMeasure.ClientSize.Width;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the data-type ImageList, so disposing it releases those images.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The white lblBkg strip sits behind the borderless search box and the search icon so the
        /// two look like one field. The aggregation list allows only its fixed names, the count
        /// starts at 1 with Minimum 1, and the direction radio buttons look like toggle buttons
        /// with Top checked.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterTopBottomForm));
            lblFieldCaption = new Label();
            cmbTBAggregation = new ComboBox();
            imgSearch = new PictureBox();
            lvTBFieldToMeasure = new ListView();
            Field = new ColumnHeader();
            imgLstDataType = new ImageList(components);
            txtTBSearch = new TextBox();
            nudHowMany = new NumericUpDown();
            grpTBDirection = new GroupBox();
            rdoBottom = new RadioButton();
            rdoTop = new RadioButton();
            btnCancel = new Button();
            btnSave = new Button();
            lblBasedOn = new Label();
            lblOf = new Label();
            lblOfThisFieldCaption = new Label();
            lblBkg = new Label();
            ((System.ComponentModel.ISupportInitialize)imgSearch).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nudHowMany).BeginInit();
            grpTBDirection.SuspendLayout();
            SuspendLayout();
            // 
            // lblFieldCaption
            // 
            lblFieldCaption.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblFieldCaption.Font = new Font("Open Sans", 14.1f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblFieldCaption.Location = new Point(0, 0);
            lblFieldCaption.Name = "lblFieldCaption";
            lblFieldCaption.Size = new Size(10, 10);
            lblFieldCaption.TabIndex = 43;
            lblFieldCaption.Text = "Top / Bottom Filter";
            lblFieldCaption.Visible = false;
            // 
            // cmbTBAggregation
            // 
            cmbTBAggregation.Anchor = AnchorStyles.None;
            cmbTBAggregation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbTBAggregation.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cmbTBAggregation.FormattingEnabled = true;
            cmbTBAggregation.IntegralHeight = false;
            cmbTBAggregation.ItemHeight = 17;
            cmbTBAggregation.Items.AddRange(new object[] { "SUM", "AVG", "MEDIAN", "COUNT", "COUNTD", "MIN", "MAX", "STDEV", "VAR", "COLLECT", "YEAR", "QUARTER", "MONTH", "WEEK", "DAY", "TRUNC_YEAR", "TRUNC_QUARTER", "TRUNC_MONTH", "TRUNC_WEEK", "TRUNC_DAY" });
            cmbTBAggregation.Location = new Point(75, 79);
            cmbTBAggregation.Margin = new Padding(0);
            cmbTBAggregation.Name = "cmbTBAggregation";
            cmbTBAggregation.Size = new Size(128, 25);
            cmbTBAggregation.TabIndex = 100;
            cmbTBAggregation.TabStop = false;
            // 
            // imgSearch
            // 
            imgSearch.Anchor = AnchorStyles.None;
            imgSearch.BackColor = SystemColors.Window;
            imgSearch.BackgroundImage = (Image)resources.GetObject("imgSearch.BackgroundImage");
            imgSearch.BackgroundImageLayout = ImageLayout.Zoom;
            imgSearch.Location = new Point(467, 119);
            imgSearch.Margin = new Padding(2);
            imgSearch.Name = "imgSearch";
            imgSearch.Size = new Size(18, 18);
            imgSearch.TabIndex = 104;
            imgSearch.TabStop = false;
            // 
            // lvTBFieldToMeasure
            // 
            lvTBFieldToMeasure.Activation = ItemActivation.OneClick;
            lvTBFieldToMeasure.Anchor = AnchorStyles.None;
            lvTBFieldToMeasure.BorderStyle = BorderStyle.None;
            lvTBFieldToMeasure.Columns.AddRange(new ColumnHeader[] { Field });
            lvTBFieldToMeasure.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lvTBFieldToMeasure.ForeColor = Color.FromArgb(64, 64, 64);
            lvTBFieldToMeasure.FullRowSelect = true;
            lvTBFieldToMeasure.HeaderStyle = ColumnHeaderStyle.None;
            lvTBFieldToMeasure.HideSelection = false;
            lvTBFieldToMeasure.LargeImageList = imgLstDataType;
            lvTBFieldToMeasure.Location = new Point(12, 141);
            lvTBFieldToMeasure.MultiSelect = false;
            lvTBFieldToMeasure.Name = "lvTBFieldToMeasure";
            lvTBFieldToMeasure.Size = new Size(473, 146);
            lvTBFieldToMeasure.SmallImageList = imgLstDataType;
            lvTBFieldToMeasure.Sorting = SortOrder.Ascending;
            lvTBFieldToMeasure.TabIndex = 102;
            lvTBFieldToMeasure.UseCompatibleStateImageBehavior = false;
            lvTBFieldToMeasure.View = View.Details;
            // 
            // Field
            // 
            Field.Text = "Fields";
            Field.Width = 240;
            // 
            // imgLstDataType
            // 
            imgLstDataType.ImageStream = (ImageListStreamer)resources.GetObject("imgLstDataType.ImageStream");
            imgLstDataType.TransparentColor = Color.Transparent;
            imgLstDataType.Images.SetKeyName(0, "BOOLEAN");
            imgLstDataType.Images.SetKeyName(1, "DATE");
            imgLstDataType.Images.SetKeyName(2, "DATETIME");
            imgLstDataType.Images.SetKeyName(3, "SPATIAL");
            imgLstDataType.Images.SetKeyName(4, "INTEGER");
            imgLstDataType.Images.SetKeyName(5, "STRING");
            imgLstDataType.Images.SetKeyName(6, "REAL");
            imgLstDataType.Images.SetKeyName(7, "UNKNOWN");
            // 
            // txtTBSearch
            // 
            txtTBSearch.Anchor = AnchorStyles.None;
            txtTBSearch.BorderStyle = BorderStyle.None;
            txtTBSearch.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtTBSearch.Location = new Point(12, 121);
            txtTBSearch.Name = "txtTBSearch";
            txtTBSearch.Size = new Size(453, 17);
            txtTBSearch.TabIndex = 101;
            txtTBSearch.WordWrap = false;
            // 
            // nudHowMany
            // 
            nudHowMany.Anchor = AnchorStyles.None;
            nudHowMany.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            nudHowMany.Location = new Point(211, 32);
            nudHowMany.Maximum = new decimal(new int[] { 1874919423, 2328306, 0, 0 });
            nudHowMany.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudHowMany.Name = "nudHowMany";
            nudHowMany.Size = new Size(69, 24);
            nudHowMany.TabIndex = 105;
            nudHowMany.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // grpTBDirection
            // 
            grpTBDirection.Anchor = AnchorStyles.None;
            grpTBDirection.Controls.Add(rdoBottom);
            grpTBDirection.Controls.Add(rdoTop);
            grpTBDirection.Location = new Point(12, 12);
            grpTBDirection.Name = "grpTBDirection";
            grpTBDirection.Size = new Size(191, 54);
            grpTBDirection.TabIndex = 106;
            grpTBDirection.TabStop = false;
            // 
            // rdoBottom
            // 
            rdoBottom.Anchor = AnchorStyles.None;
            rdoBottom.Appearance = Appearance.Button;
            rdoBottom.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoBottom.Location = new Point(103, 17);
            rdoBottom.Name = "rdoBottom";
            rdoBottom.Size = new Size(77, 28);
            rdoBottom.TabIndex = 2;
            rdoBottom.Text = "Bottom";
            rdoBottom.TextAlign = ContentAlignment.MiddleCenter;
            rdoBottom.UseVisualStyleBackColor = true;
            // 
            // rdoTop
            // 
            rdoTop.Anchor = AnchorStyles.None;
            rdoTop.Appearance = Appearance.Button;
            rdoTop.Checked = true;
            rdoTop.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            rdoTop.Location = new Point(10, 17);
            rdoTop.Name = "rdoTop";
            rdoTop.Size = new Size(77, 28);
            rdoTop.TabIndex = 1;
            rdoTop.TabStop = true;
            rdoTop.Text = "Top";
            rdoTop.TextAlign = ContentAlignment.MiddleCenter;
            rdoTop.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnCancel.BackColor = SystemColors.ControlDarkDark;
            btnCancel.Cursor = Cursors.Hand;
            btnCancel.FlatStyle = FlatStyle.System;
            btnCancel.Font = new Font("Open Sans", 9.900001F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnCancel.ForeColor = SystemColors.HighlightText;
            btnCancel.Location = new Point(0, 0);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(10, 10);
            btnCancel.TabIndex = 108;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Visible = false;
            // 
            // btnSave
            // 
            btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSave.BackColor = SystemColors.MenuHighlight;
            btnSave.Cursor = Cursors.Hand;
            btnSave.FlatStyle = FlatStyle.System;
            btnSave.Font = new Font("Open Sans", 9.900001F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnSave.ForeColor = SystemColors.HighlightText;
            btnSave.Location = new Point(0, 0);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(10, 10);
            btnSave.TabIndex = 107;
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Visible = false;
            // 
            // lblBasedOn
            // 
            lblBasedOn.Anchor = AnchorStyles.None;
            lblBasedOn.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblBasedOn.Location = new Point(10, 80);
            lblBasedOn.Name = "lblBasedOn";
            lblBasedOn.Size = new Size(73, 23);
            lblBasedOn.TabIndex = 109;
            lblBasedOn.Text = "based on";
            lblBasedOn.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblOf
            // 
            lblOf.Anchor = AnchorStyles.None;
            lblOf.Font = new Font("Open Sans", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblOf.Location = new Point(209, 80);
            lblOf.Name = "lblOf";
            lblOf.Size = new Size(51, 23);
            lblOf.TabIndex = 110;
            lblOf.Text = "of...";
            lblOf.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblOfThisFieldCaption
            // 
            lblOfThisFieldCaption.Anchor = AnchorStyles.None;
            lblOfThisFieldCaption.Font = new Font("Open Sans SemiBold", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblOfThisFieldCaption.Location = new Point(285, 33);
            lblOfThisFieldCaption.Name = "lblOfThisFieldCaption";
            lblOfThisFieldCaption.Size = new Size(200, 23);
            lblOfThisFieldCaption.TabIndex = 111;
            lblOfThisFieldCaption.Text = "of this field";
            lblOfThisFieldCaption.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblBkg
            // 
            lblBkg.Anchor = AnchorStyles.None;
            lblBkg.BackColor = SystemColors.Window;
            lblBkg.Font = new Font("Open Sans SemiBold", 9.900001F, FontStyle.Bold);
            lblBkg.Location = new Point(12, 119);
            lblBkg.Margin = new Padding(0);
            lblBkg.Name = "lblBkg";
            lblBkg.Size = new Size(473, 19);
            lblBkg.TabIndex = 115;
            // 
            // FilterTopBottomForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(496, 315);
            Controls.Add(cmbTBAggregation);
            Controls.Add(btnCancel);
            Controls.Add(btnSave);
            Controls.Add(lblOfThisFieldCaption);
            Controls.Add(grpTBDirection);
            Controls.Add(nudHowMany);
            Controls.Add(imgSearch);
            Controls.Add(lvTBFieldToMeasure);
            Controls.Add(txtTBSearch);
            Controls.Add(lblFieldCaption);
            Controls.Add(lblOf);
            Controls.Add(lblBasedOn);
            Controls.Add(lblBkg);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FilterTopBottomForm";
            Padding = new Padding(8);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Top / Bottom Filter";
            ((System.ComponentModel.ISupportInitialize)imgSearch).EndInit();
            ((System.ComponentModel.ISupportInitialize)nudHowMany).EndInit();
            grpTBDirection.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
