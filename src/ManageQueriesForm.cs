/*
 * Lists the workbook's saved query definitions in a grid and runs edit, rename, duplicate, delete
 * and refresh commands on the selected one. The list is narrowed by license rules and by a type
 * drop-down. RefreshList reloads _cache from the workbook config and rebuilds the rows. Each
 * command maps the selected row back to a definition through the hidden Id column and
 * GetSelectedDef, checks permission with QueryLicenseUtility, then writes to the config XML, the
 * workbook's Excel queries, or both. _licenseCapabilities and _machineFingerprint are filled
 * during RefreshList and shared by every permission check. Refreshes go through RunRefreshAsync,
 * which locks the UI with SetWorkingState while QueryRefreshCoordinator works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace TabWeaver
{
    /// <summary>
    /// Acts as a task pane page through ITaskPanePage. Close and Edit act on
    /// TaskPaneController.Instance rather than closing this form directly.
    /// </summary>
    public class ManageQueriesForm : Form, ITaskPanePage
    {
        /// <summary>
        /// Read-only and single-select, with full-row selection. Its rows follow the order of
        /// _cache after the type filter is applied.
        /// </summary>
        private DataGridView dgvQueries;
        private DataGridViewTextBoxColumn colQueryName;
        private DataGridViewTextBoxColumn colQueryType;
        private DataGridViewTextBoxColumn colQuerySaved;
        private DataGridViewTextBoxColumn colQueryDatasource;
        /// <summary>
        /// Hidden column that holds the query Id. GetSelectedId and SelectById read this cell, not
        /// the row Tag, to map a row back to its definition.
        /// </summary>
        private DataGridViewTextBoxColumn colQueryId;
        private Button btnEdit;
        private Button btnRename;
        private Button btnDuplicate;
        private Button btnDelete;
        private Button btnRefresh;
        private Button btnRefreshAll;
        private FlowLayoutPanel flpButtons;
        private ComboBox cmbTypeFilter;
        private Label lblTypeFilter;
        private Button btnClose;

        /// <summary>
        /// True while RunRefreshAsync is running. UpdateButtonState then disables every command
        /// button, whatever is selected.
        /// </summary>
        private bool _isRefreshing;
        /// <summary>
        /// Null until the first RefreshList reaches GetCapabilities. Refresh All treats null as
        /// allowed, and the other checks pass it unchanged to QueryLicenseUtility.
        /// </summary>
        private LicenseCapabilities _licenseCapabilities;
        /// <summary>
        /// Fetched lazily the first time a method needs it, then reused for the life of the form.
        /// </summary>
        private string _machineFingerprint;

        // Public selection so caller can know what was chosen
        public string SelectedQueryId { get; private set; }
        /// <summary>
        /// Set only by EditSelected, just before it navigates to the builder.
        /// </summary>
        public ManageAction? SelectedAction { get; private set; }

        // local cache of loaded defs
        private List<QueryBuilderForm.QueryDefinition> _cache = new List<QueryBuilderForm.QueryDefinition>();

        public ManageQueriesForm()
        {
            // The designer must run first so that cmbTypeFilter and its four items exist before an
            // index is chosen.
            InitializeComponent();
            // Index 0 is "All". Handlers are attached only afterwards by WireEvents, so this line
            // triggers no reload; the first load happens on Load.
            cmbTypeFilter.SelectedIndex = 0;
            WireEvents();
        }

        /// <summary>
        /// Layout from top to bottom: type filter, grid, a wrapping panel of six command buttons,
        /// then Close. The Datasource and Id columns exist only to carry values and are hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgvQueries = new System.Windows.Forms.DataGridView();
            this.colQueryName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colQueryType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colQuerySaved = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colQueryDatasource = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colQueryId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnRename = new System.Windows.Forms.Button();
            this.btnDuplicate = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnRefreshAll = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.flpButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnClose = new System.Windows.Forms.Button();
            this.cmbTypeFilter = new System.Windows.Forms.ComboBox();
            this.lblTypeFilter = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvQueries)).BeginInit();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvQueries
            // 
            this.dgvQueries.AllowUserToAddRows = false;
            this.dgvQueries.AllowUserToDeleteRows = false;
            this.dgvQueries.AllowUserToResizeRows = false;
            this.dgvQueries.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvQueries.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvQueries.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvQueries.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvQueries.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.dgvQueries.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvQueries.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colQueryName,
            this.colQueryType,
            this.colQuerySaved,
            this.colQueryDatasource,
            this.colQueryId});
            this.dgvQueries.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgvQueries.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dgvQueries.GridColor = System.Drawing.SystemColors.ControlLight;
            this.dgvQueries.Location = new System.Drawing.Point(0, 30);
            this.dgvQueries.MultiSelect = false;
            this.dgvQueries.Name = "dgvQueries";
            this.dgvQueries.ReadOnly = true;
            this.dgvQueries.RowHeadersVisible = false;
            this.dgvQueries.RowTemplate.Height = 24;
            this.dgvQueries.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvQueries.Size = new System.Drawing.Size(334, 568);
            this.dgvQueries.TabIndex = 0;
            // 
            // colQueryName
            // 
            this.colQueryName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colQueryName.HeaderText = "Name";
            this.colQueryName.MinimumWidth = 120;
            this.colQueryName.Name = "colQueryName";
            this.colQueryName.ReadOnly = true;
            // 
            // colQueryType
            // 
            this.colQueryType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.colQueryType.HeaderText = "Type";
            this.colQueryType.Name = "colQueryType";
            this.colQueryType.ReadOnly = true;
            this.colQueryType.Width = 66;
            // 
            // colQuerySaved
            // 
            this.colQuerySaved.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.colQuerySaved.HeaderText = "Saved (UTC)";
            this.colQuerySaved.Name = "colQuerySaved";
            this.colQuerySaved.ReadOnly = true;
            this.colQuerySaved.Width = 104;
            // 
            // colQueryDatasource
            // 
            this.colQueryDatasource.HeaderText = "Datasource";
            this.colQueryDatasource.Name = "colQueryDatasource";
            this.colQueryDatasource.ReadOnly = true;
            this.colQueryDatasource.Visible = false;
            // 
            // colQueryId
            // 
            this.colQueryId.HeaderText = "Id";
            this.colQueryId.Name = "colQueryId";
            this.colQueryId.ReadOnly = true;
            this.colQueryId.Visible = false;
            // 
            // btnEdit
            // 
            this.btnEdit.AutoSize = true;
            this.btnEdit.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEdit.Location = new System.Drawing.Point(3, 8);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(70, 30);
            this.btnEdit.TabIndex = 1;
            this.btnEdit.Text = "Edit";
            this.btnEdit.UseVisualStyleBackColor = true;
            // 
            // btnRename
            // 
            this.btnRename.AutoSize = true;
            this.btnRename.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRename.Location = new System.Drawing.Point(79, 8);
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(74, 30);
            this.btnRename.TabIndex = 2;
            this.btnRename.Text = "Rename";
            this.btnRename.UseVisualStyleBackColor = true;
            // 
            // btnDuplicate
            // 
            this.btnDuplicate.AutoSize = true;
            this.btnDuplicate.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDuplicate.Location = new System.Drawing.Point(159, 8);
            this.btnDuplicate.Name = "btnDuplicate";
            this.btnDuplicate.Size = new System.Drawing.Size(83, 30);
            this.btnDuplicate.TabIndex = 3;
            this.btnDuplicate.Text = "Duplicate";
            this.btnDuplicate.UseVisualStyleBackColor = true;
            // 
            // btnDelete
            // 
            this.btnDelete.AutoSize = true;
            this.btnDelete.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDelete.Location = new System.Drawing.Point(103, 44);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(70, 30);
            this.btnDelete.TabIndex = 4;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            // 
            // btnRefresh
            // 
            this.btnRefresh.AutoSize = true;
            this.btnRefresh.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRefresh.Location = new System.Drawing.Point(248, 8);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(71, 30);
            this.btnRefresh.TabIndex = 5;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            // 
            // btnRefreshAll
            // 
            this.btnRefreshAll.AutoSize = true;
            this.btnRefreshAll.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRefreshAll.Location = new System.Drawing.Point(3, 44);
            this.btnRefreshAll.Name = "btnRefreshAll";
            this.btnRefreshAll.Size = new System.Drawing.Size(94, 30);
            this.btnRefreshAll.TabIndex = 6;
            this.btnRefreshAll.Text = "Refresh All";
            this.btnRefreshAll.UseVisualStyleBackColor = true;
            // 
            // flpButtons
            // 
            this.flpButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpButtons.Controls.Add(this.btnEdit);
            this.flpButtons.Controls.Add(this.btnRename);
            this.flpButtons.Controls.Add(this.btnDuplicate);
            this.flpButtons.Controls.Add(this.btnRefresh);
            this.flpButtons.Controls.Add(this.btnRefreshAll);
            this.flpButtons.Controls.Add(this.btnDelete);
            this.flpButtons.Location = new System.Drawing.Point(0, 602);
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.flpButtons.Size = new System.Drawing.Size(334, 113);
            this.flpButtons.TabIndex = 7;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.AutoSize = true;
            this.btnClose.Font = new System.Drawing.Font("Open Sans", 9.900001F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(0, 721);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(70, 30);
            this.btnClose.TabIndex = 6;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // cmbTypeFilter
            // 
            this.cmbTypeFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTypeFilter.Font = new System.Drawing.Font("Open Sans", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbTypeFilter.FormattingEnabled = true;
            this.cmbTypeFilter.Items.AddRange(new object[] {
            "All",
            "Single Value",
            "List",
            "Table"});
            this.cmbTypeFilter.Location = new System.Drawing.Point(38, 1);
            this.cmbTypeFilter.Name = "cmbTypeFilter";
            this.cmbTypeFilter.Size = new System.Drawing.Size(174, 25);
            this.cmbTypeFilter.TabIndex = 1;
            // 
            // lblTypeFilter
            // 
            this.lblTypeFilter.AutoSize = true;
            this.lblTypeFilter.BackColor = System.Drawing.SystemColors.Menu;
            this.lblTypeFilter.Font = new System.Drawing.Font("Open Sans SemiBold", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTypeFilter.Location = new System.Drawing.Point(0, 2);
            this.lblTypeFilter.Margin = new System.Windows.Forms.Padding(3, 0, 8, 0);
            this.lblTypeFilter.Name = "lblTypeFilter";
            this.lblTypeFilter.Size = new System.Drawing.Size(38, 19);
            this.lblTypeFilter.TabIndex = 0;
            this.lblTypeFilter.Text = "Type";
            this.lblTypeFilter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ManageQueriesForm
            // 
            this.BackColor = System.Drawing.SystemColors.Menu;
            this.ClientSize = new System.Drawing.Size(334, 751);
            this.Controls.Add(this.flpButtons);
            this.Controls.Add(this.lblTypeFilter);
            this.Controls.Add(this.cmbTypeFilter);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.dgvQueries);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "ManageQueriesForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage Queries";
            ((System.ComponentModel.ISupportInitialize)(this.dgvQueries)).EndInit();
            this.flpButtons.ResumeLayout(false);
            this.flpButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        /// <summary>
        /// Called once, from the constructor. Running it again would attach every handler a second
        /// time.
        /// </summary>
        private void WireEvents()
        {
            // The Task returned by RefreshList is discarded here. Its own try/catch shows any load
            // error.
            this.Load += (s, e) => RefreshList();
            // Detaches the license event when the form closes, so that later status changes no
            // longer reach it.
            FormClosed += (s, e) => LicenseManager.StatusChanged -= OnLicenseStatusChanged;
            LicenseManager.StatusChanged += OnLicenseStatusChanged;
            dgvQueries.SelectionChanged += (s, e) => UpdateButtonState();

            // A RowIndex of -1 means the header was double-clicked, which is ignored.
            dgvQueries.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) EditSelected(); };
            // These keys call the commands directly and skip the buttons' Enabled state. Each
            // command therefore checks permission again itself.
            dgvQueries.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) { EditSelected(); e.Handled = true; }
                if (e.KeyCode == Keys.Delete) { DeleteSelected(); e.Handled = true; }
                if (e.KeyCode == Keys.F2) { RenameSelected(); e.Handled = true; }
            };

            btnEdit.Click += (s, e) => EditSelected();
            btnRename.Click += (s, e) => RenameSelected();
            btnDuplicate.Click += (s, e) => DuplicateSelected();
            btnDelete.Click += (s, e) => DeleteSelected();
            btnRefresh.Click += async (s, e) => await RefreshSelectedQueryAsync();
            btnRefreshAll.Click += async (s, e) => await RefreshAllQueriesAsync();
            btnClose.Click += (s, e) => btnClose_Click();

            // A filter change reloads from the workbook instead of refiltering _cache, so the list
            // also picks up any changes saved elsewhere.
            cmbTypeFilter.SelectedIndexChanged += (s, e) => RefreshList();
        }

        // --------------- Data Loading ---------------
        private async Task RefreshList()
        {
            // Steps run in this order: fingerprint, license status, capabilities, load, license
            // hiding, row rebuild, clearing the selection, button update. Any exception shows a
            // message and skips the remaining steps.
            try
            {
                if (_machineFingerprint == null)
                    _machineFingerprint = LicenseManager.GetMachineFingerprint();

                var licenseStatus = await LicenseManager.EnsureStatusAsync();
                _licenseCapabilities = LicenseManager.GetCapabilities(licenseStatus);

                // A null result from the loader is treated as an empty list.
                _cache = WorkbookConfigXml.LoadAllQueries() ?? new List<QueryBuilderForm.QueryDefinition>();
                // Hidden queries are dropped from _cache too, so GetSelectedDef cannot return them
                // from the cache.
                _cache = _cache.Where(q => !QueryLicenseUtility.ShouldHideFromList(q, _licenseCapabilities, _machineFingerprint)).ToList();
                dgvQueries.SuspendLayout();
                dgvQueries.Rows.Clear();
                var typeFilter = GetSelectedTypeFilter();
                foreach (var q in _cache)
                {
                    // For example, a Table definition with SingleFieldMode is shown as "List" and
                    // matches the List filter, not the Table filter.
                    var effectiveType = DetermineQueryType(q);
                    if (typeFilter.HasValue && effectiveType != typeFilter.Value)
                        continue;

                    // Values go in column order: Name, Type, Saved, Datasource, Id. The "u" format
                    // writes the universal sortable pattern yyyy-MM-dd HH:mm:ssZ.
                    int rowIndex = dgvQueries.Rows.Add(
                        q.QueryName ?? "(unnamed)",
                        GetQueryTypeDisplay(effectiveType),
                        q.SavedAtUtc.ToString("u"),
                        q.DataSourceLuid ?? string.Empty,   // hidden datasource
                        q.Id ?? string.Empty               // hidden id
                    );
                    dgvQueries.Rows[rowIndex].Tag = q.Id;
                }

                // Starting with no selection leaves Edit, Rename, Duplicate, Delete and Refresh
                // disabled until the user picks a row.
                dgvQueries.ClearSelection();
                dgvQueries.ResumeLayout();
                UpdateButtonState();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load queries:\n" + ex.Message, "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The case labels must match the Items text set in InitializeComponent exactly, or the
        /// filter falls through to null and shows everything.
        /// </summary>
        private QueryType? GetSelectedTypeFilter()
        {
            switch (cmbTypeFilter.SelectedItem as string)
            {
                case "Single Value":
                    return QueryType.SingleValue;
                case "List":
                    return QueryType.List;
                case "Table":
                    return QueryType.Table;
                default:
                    return null; // "All" or unmatched
            }
        }

        /// <summary>
        /// A null definition counts as Table. A Table in SingleFieldMode is reported as List. Any
        /// other value is returned unchanged, and GetQueryTypeDisplay shows it as "Table".
        /// </summary>
        private static QueryType DetermineQueryType(QueryBuilderForm.QueryDefinition def)
        {
            if (def == null) return QueryType.Table;

            if (def.QueryType == QueryType.SingleValue) return QueryType.SingleValue;
            if (def.QueryType == QueryType.List) return QueryType.List;
            if ((def.QueryType == QueryType.Table) && def.SingleFieldMode) return QueryType.List;
            return def.QueryType;
        }

        private static string GetQueryTypeDisplay(QueryType type)
        {
            switch (type)
            {
                case QueryType.List:
                    return "List";
                case QueryType.SingleValue:
                    return "Single Value";
                default:
                    return "Table";
            }
        }

        /// <summary>
        /// BeginInvoke posts the reload to the UI thread whichever thread raises the event. Before
        /// a handle exists the event is ignored, and the Load handler does the first load instead.
        /// </summary>
        private void OnLicenseStatusChanged(LicenseStatus status, LicenseCapabilities capabilities)
        {
            if (this.IsHandleCreated)
                this.BeginInvoke(new Action(() => RefreshList()));
        }

        /// <summary>
        /// Called after every reload, selection change and working-state change. It is the only
        /// place the command buttons are enabled or disabled.
        /// </summary>
        private void UpdateButtonState()
        {
            if (_isRefreshing)
            {
                btnEdit.Enabled = false;
                btnRename.Enabled = false;
                btnDuplicate.Enabled = false;
                btnDelete.Enabled = false;
                btnRefresh.Enabled = false;
                btnRefreshAll.Enabled = false;
                return;
            }

            // Mono's grid selects a row added by Rows.Add before its cells are filled, so a
            // selected row whose Id is not yet set counts as no selection.
            var selectedDef = GetSelectedDef();
            // The row must be selected and must also resolve to a definition.
            var hasSelection = dgvQueries.SelectedRows.Count == 1 && selectedDef != null;
            // The denial reason is discarded here. A message appears only when the user actually
            // runs a command.
            bool canEdit = hasSelection && QueryLicenseUtility.CanPerform(selectedDef, _licenseCapabilities, _machineFingerprint, QueryLicenseAction.Edit, out _);
            bool canRefresh = hasSelection && QueryLicenseUtility.CanPerform(selectedDef, _licenseCapabilities, _machineFingerprint, QueryLicenseAction.Refresh, out _);

            btnEdit.Enabled = canEdit;
            // Rename, Duplicate and Delete follow the Edit permission. Delete is also reachable
            // through the Delete key, so DeleteSelected checks the permission again.
            btnRename.Enabled = canEdit;
            btnDuplicate.Enabled = canEdit;
            btnDelete.Enabled = canEdit;
            btnRefresh.Enabled = canRefresh;
            // Capabilities that are not loaded yet count as allowed. At least one visible row is
            // needed, even though RefreshAllQueriesAsync loads every query regardless of the type
            // filter.
            btnRefreshAll.Enabled = (_licenseCapabilities?.AllowRefreshAll ?? true) && dgvQueries.Rows.Count > 0;
        }

        // --------------- Helpers ---------------
        // In dgvQueries, we kept a hidden Id column. Get it from the row cell.
        private string GetSelectedId()
        {
            // MultiSelect is off, so the only other count is zero, which gives null.
            if (dgvQueries.SelectedRows.Count != 1) return null;
            // Returns null if the cell holds no string, which GetSelectedDef treats as no
            // selection.
            return dgvQueries.SelectedRows[0].Cells[colQueryId.Index].Value as string;
        }

        private QueryBuilderForm.QueryDefinition GetSelectedDef()
        {
            // Lookup order: the case-insensitive Id in _cache first, then the raw JSON from the
            // workbook. A definition read from JSON is a fresh object, so changes to it do not
            // touch _cache.
            var id = GetSelectedId();
            if (string.IsNullOrWhiteSpace(id)) return null;
            var cached = _cache.FirstOrDefault(q => string.Equals(q.Id, id, StringComparison.OrdinalIgnoreCase));
            if (cached != null) return cached;

            var json = WorkbookConfigXml.LoadQueryJsonById(id);
            if (string.IsNullOrWhiteSpace(json)) return null;
            return JsonConvert.DeserializeObject<QueryBuilderForm.QueryDefinition>(json);
        }

        private bool IsOwnedByCurrentMachine(QueryBuilderForm.QueryDefinition def)
        {
            if (def == null)
                return true;
            if (_machineFingerprint == null)
                _machineFingerprint = LicenseManager.GetMachineFingerprint();
            return QueryLicenseUtility.IsOwnedByCurrentMachine(def, _machineFingerprint);
        }

        /// <summary>
        /// Shared gate for Edit, Rename, Duplicate and Delete. It returns false silently when
        /// nothing resolves, and shows the license reason when the Edit action is denied.
        /// </summary>
        private bool CanModifySelected(out QueryBuilderForm.QueryDefinition def)
        {
            def = GetSelectedDef();
            if (def == null)
                return false;

            if (!QueryLicenseUtility.CanPerform(def, _licenseCapabilities, _machineFingerprint, QueryLicenseAction.Edit, out string reason))
            {
                MessageBox.Show(reason, "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }

        // --------------- Commands ---------------

        private void EditSelected()
        {
            if (!CanModifySelected(out var def))
                return;
            SelectedQueryId = def.Id;
            // The builder opens with an empty data source id and the effective type. A
            // SingleFieldMode table therefore opens as a List query.
            SelectedAction = ManageAction.Edit;
            // Navigate to the builder pane
            TaskPaneController.Instance?.NavigateTo(() =>
                new QueryBuilderForm(dataSourceId: string.Empty, editingQueryId: def.Id, queryType: DetermineQueryType(def)));
        }

        /// <summary>
        /// Runs in this order: prompt, trim, validate, make the name unique, save to XML, rename
        /// the Excel query, retarget its artifacts, refresh them, then reload the list and reselect
        /// the row.
        /// </summary>
        private async void RenameSelected()
        {
            if (!CanModifySelected(out var def))
                return;

            string oldName = def.QueryName;
            // Null means the dialog was cancelled. An empty string means OK with nothing entered.
            string newName = InputBox.Show("Rename Query", "Enter a new name:", def.QueryName ?? "");
            if (newName == null)
                return;

            newName = newName.Trim();
            if (string.IsNullOrWhiteSpace(newName))
            {
                MessageBox.Show("Name cannot be blank.", "Rename", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Validation runs on the trimmed name, which is also the name stored.
            if (!QueryBuilderForm.TryValidateQueryName(newName, out string nameError))
            {
                MessageBox.Show(nameError, "Rename", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Make unique
            var all = WorkbookConfigXml.LoadAllQueries();
            // The query's own entry is excluded from the clash test, so a case-only rename is kept
            // as typed. On a real clash, "Sales" becomes "Sales (2)", or the first free higher
            // number.
            if (all.Any(q => q.Id != def.Id && string.Equals(q.QueryName ?? "", newName, StringComparison.OrdinalIgnoreCase)))
                newName = EnsureUniqueName(newName, all.Select(q => q.QueryName ?? "").ToList());

            // Changes def in place, which may be the object held in _cache. The save also stamps
            // the license and resets SavedAtUtc.
            def.QueryName = newName;
            SaveOrUpsertQuery_ToXml(def);

            // The XML is already saved at this point. The Excel side is updated only when a
            // workbook is active.
            var workbook = TaskPaneController.GetActiveWorkbook();
            if (workbook != null)
            {
                object renamed = PowerQueryManager.RenamePowerQuery(workbook, def.Id, newName, oldName);
                // Reads Name from the returned object dynamically. It falls back to def.QueryName
                // when the result is null or its Name is not a string.
                string canonicalName = (renamed == null ? null : ((dynamic)renamed).Name) as string ?? def.QueryName;
                // With no old name there are no artifacts under an old Excel name to retarget. The
                // old name is passed through ApplyExcelQueryPrefix first.
                if (!string.IsNullOrWhiteSpace(oldName))
                {
                    string oldExcelName = PowerQueryManager.ApplyExcelQueryPrefix(oldName);
                    PowerQuery.PowerQueryLoader.RetargetArtifactsForQueryRename(workbook, oldExcelName, canonicalName);
                }

                PowerQuery.PowerQueryLoader.RefreshArtifactsForQuery(workbook, canonicalName);
            }

            // Reloading rebuilds the rows, which drops the selection; SelectById restores it on
            // the renamed query.
            await RefreshList();
            SelectById(def.Id);
        }

        private async void DuplicateSelected()
        {
            if (!CanModifySelected(out var def))
                return;

            // The JSON round-trip makes an independent deep copy, so editing the copy cannot
            // change def or _cache.
            var json = JsonConvert.SerializeObject(def);
            var copy = JsonConvert.DeserializeObject<QueryBuilderForm.QueryDefinition>(json);
            // Format "D" gives a hyphenated GUID, the same shape any new Id should have for the
            // case-insensitive lookups.
            copy.Id = Guid.NewGuid().ToString("D");
            copy.SavedAtUtc = DateTime.UtcNow;
            // The copy is owned by this machine and stamped with the current license, whoever
            // owned the original.
            copy.MachineFingerprint = _machineFingerprint ?? LicenseManager.GetMachineFingerprint();
            copy.SavedWithLicenseType = _licenseCapabilities?.LicenseType ?? copy.SavedWithLicenseType;
            QueryLicenseUtility.StampWithCurrentLicense(copy);

            var all = WorkbookConfigXml.LoadAllQueries();
            // For example, "Sales" becomes "Sales (Copy)", or "Sales (Copy) (2)" if that name is
            // taken. A blank name becomes "Query (Copy)".
            var desired = string.IsNullOrWhiteSpace(def.QueryName) ? "Query (Copy)" : def.QueryName.Trim() + " (Copy)";
            copy.QueryName = EnsureUniqueName(desired, all.Select(q => q.QueryName ?? "").ToList());

            SaveOrUpsertQuery_ToXml(copy);
            await RefreshList();
            SelectById(copy.Id);
        }

        /// <summary>
        /// The Excel query is removed first. The config entry is removed only if that succeeds, so
        /// a failure leaves the query listed and intact.
        /// </summary>
        private void DeleteSelected()
        {
            var id = GetSelectedId();
            // The Id is checked first so that the Delete key with nothing selected returns without
            // any message.
            if (string.IsNullOrWhiteSpace(id)) return;
            if (!CanModifySelected(out _)) return;

            // The name comes from the visible grid cell, which shows "(unnamed)" for a missing
            // name. It is used for the prompt and passed to DeletePowerQuery.
            var name = dgvQueries.SelectedRows.Cast<DataGridViewRow>().FirstOrDefault()?.Cells[nameof(colQueryName)].Value?.ToString() ?? "(unnamed)";
            var confirm = MessageBox.Show($"Delete query '{name}'?\nThis cannot be undone.",
                                          "Delete Query",
                                          MessageBoxButtons.OKCancel,
                                          MessageBoxIcon.Warning);

            if (confirm != DialogResult.OK) return;

            var workbook = TaskPaneController.GetActiveWorkbook();
            if (workbook == null)
            {
                MessageBox.Show(
                    "No active workbook is available to delete the associated Excel query.",
                    "Delete Query",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            bool removedExcelQuery;
            if (!PowerQueryManager.DeletePowerQuery(workbook, id, name, out removedExcelQuery))
            {
                MessageBox.Show(
                    "Failed to delete the associated Excel query. The TabWeaver query was not removed.",
                    "Delete Query",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            WorkbookConfigXml.DeleteQueryById_FromXml(id);

            // The workbook is saved only when an Excel query was actually removed. Any exception
            // from Save is discarded, so the list still reloads.
            if (removedExcelQuery)
            {
                try { workbook.Save(); } catch { }
            }

            // The reload is started and not awaited.
            RefreshList();
        }

        /// <summary>
        /// Deselects every row before the match and selects the first row whose Id matches
        /// case-insensitively. If nothing matches, every row ends up unselected.
        /// </summary>
        private void SelectById(string id)
        {
            foreach (DataGridViewRow row in dgvQueries.Rows)
            {
                var rowId = row.Cells[nameof(colQueryId)].Value as string;
                var selected = string.Equals(rowId, id, StringComparison.OrdinalIgnoreCase);
                row.Selected = selected;
                if (selected)
                {
                    // Setting CurrentCell keeps the keyboard focus row in line with the selection,
                    // so Enter, Delete and F2 act on this row.
                    dgvQueries.CurrentCell = row.Cells[nameof(colQueryName)];
                    try
                    {
                        dgvQueries.FirstDisplayedScrollingRowIndex = row.Index;
                    }
                    catch (InvalidOperationException)
                    {
                        // no-op if the control is hidden/not visible yet
                    }
                    break;
                }
            }
            // Runs whether or not a row matched, so the buttons reflect the final selection.
            UpdateButtonState();
        }

        private void btnClose_Click()
        {
            TaskPaneController.Instance?.ClosePane();
        }

        /// <summary>
        /// Uses the same license check as the button state, this time showing the reason, because
        /// the command can run even when the button is disabled.
        /// </summary>
        private async Task RefreshSelectedQueryAsync()
        {
            var def = GetSelectedDef();
            if (def == null)
                return;

            if (!QueryLicenseUtility.CanPerform(def, _licenseCapabilities, _machineFingerprint, QueryLicenseAction.Refresh, out string reason))
            {
                MessageBox.Show(reason, "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var workbook = TaskPaneController.GetActiveWorkbook();
            if (workbook == null)
            {
                MessageBox.Show("No active workbook is available to refresh.", "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            await RunRefreshAsync(workbook, new[] { def });
        }

        private async Task RefreshAllQueriesAsync()
        {
            // Only an explicit false blocks here; capabilities that are not loaded yet fall
            // through.
            if (_licenseCapabilities?.AllowRefreshAll == false)
            {
                MessageBox.Show("Refresh All is unavailable for the current license.", "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            List<QueryBuilderForm.QueryDefinition> allQueries;
            try
            {
                // Reads every query from the workbook, not _cache, so neither the grid's type
                // filter nor its license hiding applies.
                allQueries = WorkbookConfigXml.LoadAllQueries();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load queries:\n" + ex.Message, "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (allQueries == null || allQueries.Count == 0)
            {
                MessageBox.Show("There are no queries to refresh.", "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var workbook = TaskPaneController.GetActiveWorkbook();
            if (workbook == null)
            {
                MessageBox.Show("No active workbook is available to refresh.", "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The fingerprint is fetched only when ownership matters for filtering.
            if (_licenseCapabilities?.RestrictToOwnedQueries == true && _machineFingerprint == null)
                _machineFingerprint = LicenseManager.GetMachineFingerprint();

            // Splits the list into queries this license may refresh and the names it may not. The
            // skipped names are reported, but the allowed ones still run.
            var queriesToRefresh = QueryLicenseUtility.FilterQueriesForAction(
                allQueries,
                _licenseCapabilities,
                _machineFingerprint,
                QueryLicenseAction.Refresh,
                out var skippedNames);

            if (skippedNames.Count > 0)
            {
                MessageBox.Show(
                    "Some queries were skipped due to license restrictions:\n\n" + string.Join("\n", skippedNames),
                    "Manage Queries",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            if (queriesToRefresh.Count == 0)
            {
                MessageBox.Show("No queries are available to refresh with the current license.", "Manage Queries", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            await RunRefreshAsync(workbook, queriesToRefresh);
        }

        private async Task RunRefreshAsync(Workbook workbook, IEnumerable<QueryBuilderForm.QueryDefinition> queries)
        {
            if (workbook == null)
                return;

            // Null entries are dropped. A null or empty list returns without touching the license
            // or the UI.
            var queryList = queries?.Where(q => q != null).ToList();
            if (queryList == null || queryList.Count == 0)
                return;

            var licenseStatus = await LicenseManager.EnsureStatusAsync();
            // A null status does not block the refresh; only a status that disallows usage does.
            if (licenseStatus != null && !licenseStatus.AllowUsage)
            {
                MessageBox.Show(
                    licenseStatus.StatusMessage + "\n\nOpen About to enter a valid license key.",
                    "Manage Queries",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // The finally block unlocks the UI even when RefreshQueriesAsync throws.
            SetWorkingState(true);
            QueryRefreshCoordinator.RefreshResult result;
            try
            {
                result = await QueryRefreshCoordinator.RefreshQueriesAsync(workbook, queryList);
            }
            finally
            {
                SetWorkingState(false);
            }

            // An authorization error ends the method early. Query errors and a sign-out error can
            // each be shown, one after the other.
            if (result.HasAuthorizationError)
            {
                MessageBox.Show(
                    "Failed to sign in before refreshing queries:\n" + result.AuthorizationError,
                    "Manage Queries",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            if (result.HasQueryErrors)
            {
                MessageBox.Show(
                    "One or more queries failed to refresh:\n\n" + string.Join("\n", result.QueryErrors),
                    "Manage Queries",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            if (result.HasSignOutError)
            {
                MessageBox.Show(
                    "Queries refreshed, but signing out failed:\n" + result.SignOutError,
                    "Manage Queries",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Calls from another thread are re-posted to the UI thread with the same argument before
        /// any control is touched.
        /// </summary>
        private void SetWorkingState(bool isRefreshing)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<bool>(SetWorkingState), isRefreshing);
                return;
            }

            _isRefreshing = isRefreshing;
            // Locks the grid, the filter and Close. UpdateButtonState then disables the commands
            // because _isRefreshing is set.
            this.UseWaitCursor = isRefreshing;
            dgvQueries.Enabled = !isRefreshing;
            cmbTypeFilter.Enabled = !isRefreshing;
            btnClose.Enabled = !isRefreshing;
            UpdateButtonState();
        }

        // Simple unique name
        private static string EnsureUniqueName(string desired, List<string> existingNames)
        {
            // Returns the desired name if it is free. Otherwise it appends " (n)" counting up from
            // 2, comparing case-insensitively. For example, with "Q" and "Q (2)" taken, "Q"
            // becomes "Q (3)".
            if (!existingNames.Any(x => string.Equals(x, desired, StringComparison.OrdinalIgnoreCase)))
                return desired;

            int i = 2;
            string candidate;
            do
            {
                candidate = $"{desired} ({i++})";
            }
            while (existingNames.Any(x => string.Equals(x, candidate, StringComparison.OrdinalIgnoreCase)));

            return candidate;
        }

        // --- ITaskPanePage ---

        public string PaneTitle => "Manage Queries";

        /// <summary>
        /// Tells the pane host to show a Back button while this page is active.
        /// </summary>
        public bool ShowBackButton => true;

        public void OnNavigatedTo()
        {
            // No special action on activation
        }

        public void OnNavigatedFrom()
        {
            // No special action on leaving
        }

        // ----------------- Local input box for Rename -----------------
        private class InputBox : Form
        {
            /// <summary>
            /// A modal single-line prompt, used only by RenameSelected.
            /// </summary>
            private TextBox txt;
            private Button ok, cancel;

            public string Value => txt.Text;

            private InputBox(string title, string prompt, string initial)
            {
                this.Text = title; StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = MaximizeBox = false; FormBorderStyle = FormBorderStyle.FixedDialog;
                Width = 460; Height = 160;
                var lbl = new Label { Text = prompt, Left = 12, Top = 12, Width = 420 };
                txt = new TextBox { Left = 12, Top = 36, Width = 420, Text = initial ?? "" };
                // Each button's DialogResult closes the dialog, and AcceptButton and CancelButton
                // map Enter and Escape to them.
                ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 246, Width = 90, Top = 72 };
                cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 342, Width = 90, Top = 72 };
                AcceptButton = ok; CancelButton = cancel;
                Controls.Add(lbl); Controls.Add(txt); Controls.Add(ok); Controls.Add(cancel);
            }

            /// <summary>
            /// Reads Value before the using block disposes the dialog. It returns null only on
            /// cancel or close.
            /// </summary>
            public static string Show(string title, string prompt, string initial = "")
            {
                using (var dlg = new InputBox(title, prompt, initial))
                    return dlg.ShowDialog() == DialogResult.OK ? dlg.Value : null;
            }
        }

        // -------------------------------------------------------------


        // Save a query into TabWeaver XML (Queries node)
        static void SaveOrUpsertQuery_ToXml(QueryBuilderForm.QueryDefinition qdef)
        {
            // A null definition is ignored and nothing is written.
            if (qdef == null) return;

            // Stamping happens before the timestamp update, which replaces any SavedAtUtc the
            // caller set.
            QueryLicenseUtility.StampWithCurrentLicense(qdef);

            // Update timestamp at save-time
            qdef.SavedAtUtc = DateTime.UtcNow;

            // Serialize to JSON, with nulls removed for compactness
            var tok = QueryBuilderForm.JsonUtility.RemoveNullsDeepToToken(qdef);
            // A null token is stored as "{}".
            var json = tok != null ? tok.ToString(Newtonsoft.Json.Formatting.Indented) : "{}";

            // Ensure Queries node and child Query exist
            var part = WorkbookConfigXml.GetOrCreateConfigPart();
            // Makes sure the config part and its Queries node exist before searching for or
            // appending a Query element.
            var queriesNode = WorkbookConfigXml.EnsureQueriesNode(part);

            // A Query node found by Id is updated in place; otherwise a new one is appended.
            // Either way, the node's Json child holds the encoded JSON.
            var existing = WorkbookConfigXml.FindQueryNodeById(part, qdef.Id);
            if (existing == null)
                existing = WorkbookConfigXml.AppendElement(queriesNode, "Query");

            var jsonNode = WorkbookConfigXml.EnsureChildElement(existing, "Json");
            jsonNode.Text = WorkbookConfigXml.EncodeJsonForStorage(json);
        }


        /// <summary>
        /// Edit is the only value and the only one EditSelected ever sets.
        /// </summary>
        public enum ManageAction { Edit }
    }
}
