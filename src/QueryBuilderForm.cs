/*
 * Builds the query editor page. It has a checkbox grid of available fields, a selected-fields grid
 * and a filters grid, plus name, option and load-to controls, all wired up in the constructor. The
 * constructor rebuilds the grid columns in code, finds the data source id from a stored query when
 * none is passed, hooks the mouse, drag and edit handlers, and then applies the query type. Fields
 * are matched across the grids by FieldName, and that name keeps a field's checkbox, selected row
 * and filter row in step. License capabilities decide which controls stay enabled, and they are
 * marshalled onto the form's thread before any control is touched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace TabWeaver
{
    /// <summary>
    /// A Windows Form used for building queries against a Tableau data source.
    /// </summary>
    public partial class QueryBuilderForm : Form, ITaskPanePage
    {

        /// <summary>
        /// Set of characters accepted in a query name: ASCII letters, digits, space and the
        /// punctuation listed.
        /// </summary>
        internal const string AllowedQueryNameCharacters = "!@#$%&*()_+1234567890-=[]{}|,<>1234567890 abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        internal const int MaxQueryNameLength = 77;

        List<FieldRecord> allFields = new List<FieldRecord>(); // Initialize the list to prevent null reference exception  
        /// <summary>
        /// Readonly after construction, but it can still be null or blank when neither the argument
        /// nor a stored definition supplies an id.
        /// </summary>
        private readonly string datasourceLuid;
        private DataGridViewRow draggedSelectedRow;
        private Point? selectedDragStartPoint;
        /// <summary>
        /// Null or blank means a new query. Otherwise ApplyLicenseCapabilities checks
        /// AllowManageEdits instead of AllowNewQueries, and the constructor may read the data
        /// source id from the stored definition.
        /// </summary>
        private string _editingQueryId;
        private QueryType _queryType;
        /// <summary>
        /// True for every query type other than Table; while set, the selected-fields grid allows
        /// only one selected row.
        /// </summary>
        private bool _singleFieldMode;
        private string _singleValueWorksheetName;
        private string _singleValueCellAddress;
        private string _originalSingleValueWorksheetName;
        private string _originalSingleValueCellAddress;
        private string _originalQueryName;
        private PowerQuery.LoadToOption? _originalLoadToOption;
        /// <summary>
        /// Last non-null definition handed to ApplyLicenseCapabilities, reused by
        /// HandleLicenseChanged so later license updates judge the same query.
        /// </summary>
        private QueryDefinition _loadedDefinition;
        private LicenseCapabilities _licenseCapabilities;
        /// <summary>
        /// Fetched on first need and reused for every later ownership check.
        /// </summary>
        private string _machineFingerprint;
        /// <summary>
        /// Set when capabilities load queries read-only or restrict edits to owned queries and this
        /// machine does not own the loaded one.
        /// </summary>
        private bool _licenseReadOnly;
        private readonly ToolTip _optionToolTip;
        /// <summary>
        /// Text and shown-state of the tooltip displayed by hand over the disabled refresh-on-open
        /// checkbox; the flag stops MouseMove from showing it again on every move.
        /// </summary>
        private string _refreshOnOpenTooltip;
        private bool _isRefreshOnOpenTooltipVisible;

        private const string TabWeaverXmlNs = "urn:TabWeaver:WorkbookConfig:v1";
        private const string TabWeaverRoot = "TabWeaverConfig"; // Root element name  
        private const string TabWeaverVersion = "1.0"; // Default configuration version  

        /// <summary>
        /// Must match the column order added in ConfigureSelectedFieldsGrid: field 0, data type 1,
        /// aggregation 2.
        /// </summary>
        private const int SelectedFieldColumnIndex_Field = 0;
        private const int SelectedFieldColumnIndex_DataType = 1;
        private const int SelectedFieldColumnIndex_Aggregation = 2;

        /// <summary>
        /// Must match the column order added in ConfigureFiltersGrid: field, data type, filter
        /// type, values.
        /// </summary>
        private const int FilterColumnIndex_Field = 0;
        private const int FilterColumnIndex_DataType = 1;
        private const int FilterColumnIndex_Type = 2;
        private const int FilterColumnIndex_Values = 3;

        /// <summary>
        /// Must match the column order added in ConfigureAvailableFieldsGrid: checkbox, icon, name,
        /// hidden data type.
        /// </summary>
        private const int AvailableFieldColumnIndex_Selected = 0;
        private const int AvailableFieldColumnIndex_Icon = 1;
        private const int AvailableFieldColumnIndex_Name = 2;
        private const int AvailableFieldColumnIndex_DataType = 3;

        /// <summary>
        /// Raised while SetFieldCheckbox writes a checkbox value and lowered in a finally block,
        /// marking that write as made by code.
        /// </summary>
        private bool suppressFieldCheckEvents;
        private Point? availableDragStartPoint;
        private Point? filterDragStartPoint;

        private Timer selectedFieldContextTimer;
        private Point selectedFieldContextScreenPoint;
        private Timer filterContextTimer;
        private Point filterContextScreenPoint;
        /// <summary>
        /// -1 lies outside any row or column index, marking that no cell has been recorded yet.
        /// </summary>
        private int selectedFieldContextRow = -1;
        private int selectedFieldContextColumn = -1;
        private int filterContextRow = -1;
        private int filterContextColumn = -1;
        // The row menu shown last; it is disposed when the next one is made.
        private IDisposable _rowContextMenu;

        private List<FieldRecord> currentFields;

        private System.ComponentModel.IContainer components;
        private TextBox txtSearch;
        private ImageList imgLstDataType;
        private Label lblFilters;
        private PictureBox imgSearch;
        private Label lblTitle;
        private DataGridView dgvSelectedFields;
        private SplitContainer scAvailableSelected;
        private DataGridView dgvFields;
        private DataGridView dgvFilters;
        private TextBox txtQueryName;
        private CheckBox chkAggResults;
        private CheckBox chkRefreshOnOpen;
        private Button btnCancel;
        private Button btnContinue;
        private FlowLayoutPanel flpChkOptions;
        private CheckBox chkAddToDataModel;
        private Label lblSingleValueCell;
        private TextBox txtSingleValueCell;
        private Button btnPickSingleValueCell;
        private GroupBox grpLoadTo;
        private RadioButton rdoLoadToConnectionOnly;
        private RadioButton rdoLoadToPivotTable;
        private RadioButton rdoLoadToTable;
        private Label lblLoadTo;
        private RadioButton rdoLoadToPivotChart;
        private Label lblOptions;
        private SplitContainer scAllPanes;
        private SplitContainer scLower;
        private DataGridViewTextBoxColumn colSelectedField;
        private DataGridViewTextBoxColumn colSelectedDataType;
        private DataGridViewTextBoxColumn colSelectedAggregation;
        private DataGridViewTextBoxColumn colFilterField;
        private DataGridViewTextBoxColumn colFilterDataType;
        private DataGridViewTextBoxColumn colFilterType;
        private DataGridViewTextBoxColumn colFilterValues;
        private Label lblBkg;
        private Label lblSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryBuilderForm"/> class.
        /// </summary>
        /// <param name="dataSourceId">The data source ID.</param>
        /// <param name="editingQueryId">Optional ID of an existing query to edit.</param>
        public QueryBuilderForm(string dataSourceId, string editingQueryId = null, QueryType queryType = QueryType.Table)
        {
            // Must run first, because the grids and other controls configured below are created
            // there.
            InitializeComponent();
            // Passing components adds the tooltip to that container, so it is disposed with the
            // form's other components.
            _optionToolTip = new ToolTip(components);

            // Replaces the designer grid columns with ones built in code. This reassigns the
            // colSelected* and colFilter* fields before ApplyQueryTypeSettings reads
            // colSelectedAggregation.
            InitializeCustomLayout();

            datasourceLuid = dataSourceId;
            _editingQueryId = editingQueryId;
            _queryType = queryType;
            _singleFieldMode = queryType != QueryType.Table;
            // Fallback when no data source id is passed but an existing query is being edited: the
            // id is read from the stored JSON's DataSourceLuid. Example: ("", "q1") with a stored
            // DataSourceLuid of "abc" gives "abc". A blank stored value or any load or parse error
            // leaves the passed-in value.
            if (string.IsNullOrWhiteSpace(datasourceLuid) && !string.IsNullOrWhiteSpace(_editingQueryId))
            {
                try
                {
                    string definitionJson = WorkbookConfigXml.LoadQueryJsonById(_editingQueryId);
                    if (!string.IsNullOrWhiteSpace(definitionJson))
                    {
                        JObject definitionObj = JObject.Parse(definitionJson);
                        string storedLuid = (string)definitionObj["DataSourceLuid"];
                        if (!string.IsNullOrWhiteSpace(storedLuid))
                        {
                            datasourceLuid = storedLuid;
                        }
                    }
                }
                catch
                {
                    // Ignore parsing issues; downstream code handles null as best as possible.
                }
            }

            // The handlers below bind click, key, mouse and drag events. Both target grids set
            // AllowDrop so they can receive drops.
            txtSearch.TextChanged += (s, ev) => txtSearch_TextChanged(s, ev); // Attach event  
            txtQueryName.TextChanged += (s, e) => ValidateContinueButtonEnabled();
            this.Load += QueryBuilderForm_Load;
            dgvFields.CellValueChanged += dgvFields_CellValueChanged;
            dgvFields.CurrentCellDirtyStateChanged += dgvFields_CurrentCellDirtyStateChanged;
            dgvFields.CellDoubleClick += dgvFields_CellDoubleClick;
            dgvFields.CellMouseClick += dgvFields_CellMouseClick;
            dgvFields.KeyDown += dgvFields_KeyDown;
            dgvFields.MouseDown += dgvFields_MouseDown;
            dgvFields.MouseMove += dgvFields_MouseMove;
            dgvFields.MouseUp += dgvFields_MouseUp;
            dgvSelectedFields.AllowDrop = true;
            dgvSelectedFields.DragEnter += dgvSelectedFields_DragEnter;
            dgvSelectedFields.DragDrop += dgvSelectedFields_DragDrop;
            dgvSelectedFields.DragOver += dgvSelectedFields_DragOver;
            dgvSelectedFields.CellDoubleClick += dgvSelectedFields_CellDoubleClick;
            dgvSelectedFields.CellEndEdit += dgvSelectedFields_CellEndEdit;
            dgvSelectedFields.CellMouseClick += dgvSelectedFields_CellMouseClick;
            dgvSelectedFields.CellPainting += dgvSelectedFields_CellPainting;
            dgvSelectedFields.CellBeginEdit += dgvSelectedFields_CellBeginEdit;
            dgvSelectedFields.MouseDown += dgvSelectedFields_MouseDown;
            dgvSelectedFields.MouseMove += dgvSelectedFields_MouseMove;
            dgvSelectedFields.MouseUp += dgvSelectedFields_MouseUp;
            btnPickSingleValueCell.Click += btnPickSingleValueCell_Click;
            // Leaving the cell box calls TryNormalizeSingleValueCellInput with both flags false,
            // and every text change reruns ValidateContinueButtonEnabled.
            txtSingleValueCell.Leave += (s, e) => TryNormalizeSingleValueCellInput(false, false);
            txtSingleValueCell.TextChanged += (s, e) => ValidateContinueButtonEnabled();
            dgvFilters.AllowDrop = true;
            dgvFilters.DragEnter += dgvFilters_DragEnter;
            dgvFilters.DragDrop += dgvFilters_DragDrop;
            dgvFilters.CellMouseClick += dgvFilters_CellMouseClick;
            dgvFilters.CellDoubleClick += dgvFilters_CellDoubleClick;
            dgvFilters.CellPainting += dgvFilters_CellPainting;
            dgvFilters.MouseDown += dgvFilters_MouseDown;
            dgvFilters.MouseMove += dgvFilters_MouseMove;
            dgvFilters.MouseUp += dgvFilters_MouseUp;

            // Both timers use the system double-click time as their interval, so a Tick comes no
            // sooner than a double-click could complete.
            selectedFieldContextTimer = new Timer(components)
            {
                Interval = SystemInformation.DoubleClickTime
            };
            selectedFieldContextTimer.Tick += SelectedFieldContextTimer_Tick;
            filterContextTimer = new Timer(components)
            {
                Interval = SystemInformation.DoubleClickTime
            };
            filterContextTimer.Tick += FilterContextTimer_Tick;
            btnContinue.Click += HandleSaveClick;
            // The null-conditional call means Cancel does nothing when no TaskPaneController
            // instance exists.
            btnCancel.Click += (s, e) => TaskPaneController.Instance?.NavigateBack();

            // The options panel tracks the mouse itself because a disabled checkbox does not show
            // its own ToolTip; see OptionsPanel_MouseMove.
            flpChkOptions.MouseMove += OptionsPanel_MouseMove;
            flpChkOptions.MouseLeave += OptionsPanel_MouseLeave;

            // Runs last, after the columns and handlers exist, so the mode and type settings apply
            // to the finished controls.
            SetSingleFieldMode(_singleFieldMode);
            ApplyQueryTypeSettings();
        }
        /// <summary>
        /// BeginInvoke queues the update on the form's thread, so the caller's thread never touches
        /// controls. Before the handle exists, the update is dropped rather than deferred. The
        /// stored _loadedDefinition is passed so ownership is judged against the query already on
        /// screen.
        /// </summary>
        private void HandleLicenseChanged(LicenseStatus status, LicenseCapabilities capabilities)
        {
            if (this.IsHandleCreated)
            {
                this.BeginInvoke((Action)(() =>
                {
                    ApplyLicenseCapabilities(capabilities, _loadedDefinition);
                    ApplyOptionTooltips(status);
                }));
            }
        }

        /// <summary>
        /// With single-field mode on, the selected-fields grid allows only one selected row at a
        /// time.
        /// </summary>
        private void SetSingleFieldMode(bool enabled)
        {
            _singleFieldMode = enabled;
            dgvSelectedFields.MultiSelect = !_singleFieldMode;
        }

        /// <summary>
        /// Only SingleValue changes the layout. It marks aggregation with an asterisk, shows the
        /// cell picker, hides load-to, forces aggregate results on and selects the table option.
        /// Other non-Table types keep the Table layout, even though _singleFieldMode is set for
        /// them.
        /// </summary>
        private void ApplyQueryTypeSettings()
        {
            bool isSingle = _queryType == QueryType.SingleValue;
            colSelectedAggregation.HeaderText = isSingle ? "Aggregation*" : "Aggregation";
            lblTitle.Text = GetQueryTypeTitle(_queryType);

            lblSingleValueCell.Visible = isSingle;
            txtSingleValueCell.Visible = isSingle;
            btnPickSingleValueCell.Visible = isSingle;

            lblLoadTo.Visible = !isSingle;
            grpLoadTo.Visible = !isSingle;

            if (isSingle)
            {
                chkAggResults.Checked = true;
                chkAggResults.Enabled = false;
                rdoLoadToTable.Checked = true;
            }
            else
            {
                chkAggResults.Enabled = true;
            }

            ValidateContinueButtonEnabled();
        }


        private void InitializeCustomLayout()
        {
            ConfigureAvailableFieldsGrid();
            ConfigureSelectedFieldsGrid();
            ConfigureFiltersGrid();

            if (scAvailableSelected != null)
            {
                // Collapsing Panel2 leaves only the first pane of scAvailableSelected visible.
                scAvailableSelected.Panel2Collapsed = true;
            }
        }

        private void ConfigureAvailableFieldsGrid()
        {
            if (dgvFields == null)
            {
                return;
            }

            dgvFields.AllowUserToAddRows = false;
            dgvFields.AllowUserToDeleteRows = false;
            dgvFields.AllowUserToResizeRows = false;
            dgvFields.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvFields.BackgroundColor = Color.White;
            dgvFields.BorderStyle = BorderStyle.None;
            dgvFields.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dgvFields.ColumnHeadersVisible = false;
            dgvFields.Dock = DockStyle.Fill;
            // EditOnEnter opens the checkbox cell for editing on the first click, so a single
            // click can toggle it.
            dgvFields.EditMode = DataGridViewEditMode.EditOnEnter;
            dgvFields.MultiSelect = true;
            dgvFields.RowHeadersVisible = false;
            dgvFields.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // The font is copied from dgvSelectedFields so both grids draw text at the same size.
            dgvFields.Font = dgvSelectedFields.Font;

            dgvFields.Columns.Clear();

            // Column order here fixes the AvailableFieldColumnIndex_* values: checkbox 0, icon 1,
            // name 2, hidden data type 3.
            var isSelectedColumn = new DataGridViewCheckBoxColumn
            {
                Name = "colAvailableSelected",
                Width = 25,
                FillWeight = 15,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                FlatStyle = FlatStyle.Standard,
            };
            var iconColumn = new DataGridViewImageColumn
            {
                Name = "colAvailableIcon",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                Width = 15,
                ImageLayout = DataGridViewImageCellLayout.Zoom,
                ReadOnly = true
            };
            var nameColumn = new DataGridViewTextBoxColumn
            {
                Name = "colAvailableField",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = 85,
                SortMode = DataGridViewColumnSortMode.NotSortable,
                ReadOnly = true
            };
            // Hidden column that keeps the data type string in each row without showing it.
            var dataTypeColumn = new DataGridViewTextBoxColumn
            {
                Name = "colAvailableDataType",
                Visible = false,
                ReadOnly = true
            };

            dgvFields.Columns.AddRange(new DataGridViewColumn[] { isSelectedColumn, iconColumn, nameColumn, dataTypeColumn });
            dgvFields.RowTemplate.Height = 18;
            // Alpha 120 of 255 draws the text in a translucent grey. The white selection back
            // colours keep selected rows looking unselected.
            dgvFields.DefaultCellStyle.ForeColor = Color.FromArgb(120, 66, 66, 66);
            dgvFields.DefaultCellStyle.SelectionBackColor = Color.White;
            dgvFields.DefaultCellStyle.SelectionForeColor = Color.FromArgb(120, 0, 0, 0);
            dgvFields.RowsDefaultCellStyle.SelectionBackColor = Color.White;
            dgvFields.RowsDefaultCellStyle.SelectionForeColor = dgvFields.RowsDefaultCellStyle.ForeColor;
        }

        private void ConfigureSelectedFieldsGrid()
        {
            dgvSelectedFields.Columns.Clear();

            colSelectedField = new DataGridViewTextBoxColumn
            {
                Name = "colSelectedField",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = 100,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };

            // Data type and aggregation are kept per row in hidden columns; only the field name is
            // visible.
            colSelectedDataType = new DataGridViewTextBoxColumn
            {
                Name = "colSelectedDataType",
                Visible = false
            };

            colSelectedAggregation = new DataGridViewTextBoxColumn
            {
                Name = "colSelectedAggregation",
                Visible = false
            };

            dgvSelectedFields.Columns.AddRange(new DataGridViewColumn[] { colSelectedField, colSelectedDataType, colSelectedAggregation });
            dgvSelectedFields.ColumnHeadersVisible = false;
            dgvSelectedFields.RowHeadersVisible = false;
            dgvSelectedFields.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dgvSelectedFields.BackgroundColor = Color.White;
            dgvSelectedFields.BorderStyle = BorderStyle.None;
            dgvSelectedFields.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvSelectedFields.MultiSelect = true;
            dgvSelectedFields.RowTemplate.Height = 28;
            // EditProgrammatically opens cells for editing only when code calls BeginEdit, never
            // on a click or keystroke.
            dgvSelectedFields.EditMode = DataGridViewEditMode.EditProgrammatically;
            dgvSelectedFields.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }

        /// <summary>
        /// The filters grid allows one selected row at a time. The field name is visible, and data
        /// type, filter type and values sit in hidden columns in that index order.
        /// </summary>
        private void ConfigureFiltersGrid()
        {
            dgvFilters.Columns.Clear();

            colFilterField = new DataGridViewTextBoxColumn
            {
                Name = "colFilterField",
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };

            colFilterDataType = new DataGridViewTextBoxColumn
            {
                Name = "colFilterDataType",
                Visible = false
            };

            colFilterType = new DataGridViewTextBoxColumn
            {
                Name = "colFilterType",
                Visible = false
            };

            colFilterValues = new DataGridViewTextBoxColumn
            {
                Name = "colFilterValues",
                Visible = false
            };

            dgvFilters.Columns.AddRange(new DataGridViewColumn[] { colFilterField, colFilterDataType, colFilterType, colFilterValues });
            dgvFilters.ColumnHeadersVisible = false;
            dgvFilters.RowHeadersVisible = false;
            dgvFilters.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dgvFilters.BackgroundColor = Color.White;
            dgvFilters.BorderStyle = BorderStyle.None;
            dgvFilters.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvFilters.MultiSelect = false;
            dgvFilters.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvFilters.RowTemplate.Height = 28;
            dgvFilters.EditMode = DataGridViewEditMode.EditProgrammatically;
        }

        /// <summary>
        /// Looks up the icon by the upper-cased type name, e.g. "string" becomes "STRING". Blank or
        /// unmatched types fall back to the "UNKNOWN" image, and null is returned when that key or
        /// the image list is missing.
        /// </summary>
        private Image GetImageForDataType(string dataType)
        {
            if (imgLstDataType == null)
            {
                return null;
            }

            var key = dataType?.ToUpperInvariant();
            if (!string.IsNullOrWhiteSpace(key) && imgLstDataType.Images.ContainsKey(key))
            {
                return imgLstDataType.Images[key];
            }

            return imgLstDataType.Images.ContainsKey("UNKNOWN") ? imgLstDataType.Images["UNKNOWN"] : null;
        }

        /// <summary>
        /// Matches by FieldName, so a different FieldRecord instance with the same name still
        /// counts as selected; a null field returns false.
        /// </summary>
        private bool IsFieldSelected(FieldRecord field)
        {
            if (field == null)
            {
                return false;
            }

            return GetSelectedFieldRows()
                .Any(r => (r.Tag as FieldRecord)?.FieldName == field.FieldName);
        }

        /// <summary>
        /// Writes only the first available-fields row whose FieldName matches; a field with no row
        /// changes nothing.
        /// </summary>
        private void SetFieldCheckbox(FieldRecord field, bool value)
        {
            if (field == null || dgvFields == null)
            {
                return;
            }

            // The flag is raised around the write, and finally lowers it even if setting the value
            // throws.
            suppressFieldCheckEvents = true;
            try
            {
                foreach (DataGridViewRow r in dgvFields.Rows)
                {
                    if ((r.Tag as FieldRecord)?.FieldName == field.FieldName)
                    {
                        r.Cells[AvailableFieldColumnIndex_Selected].Value = value;
                        break;
                    }
                }
            }
            finally
            {
                suppressFieldCheckEvents = false;
            }
        }

        /// <summary>
        /// Invalidating the row makes the grid repaint it, running its CellPainting handler, so
        /// changed row data shows.
        /// </summary>
        private void RefreshSelectedFieldRow(DataGridViewRow row)
        {
            if (row == null)
            {
                return;
            }

            dgvSelectedFields.InvalidateRow(row.Index);
        }

        private void RemoveSelectedField(FieldRecord field)
        {
            if (field == null)
            {
                return;
            }

            // The matching rows are copied into a list first, so removing them does not change the
            // sequence being walked. updateCheckbox is false because the checkbox is cleared once
            // after the loop.
            foreach (var r in GetSelectedFieldRows().Where(r => (r.Tag as FieldRecord)?.FieldName == field.FieldName).ToList())
            {
                RemoveSelectedFieldRow(r, updateCheckbox: false);
            }

            SetFieldCheckbox(field, false);
            UpdateSelectedFieldsVisibility();
            ValidateContinueButtonEnabled();
        }

        /// <summary>
        /// A null definition counts as owned. Otherwise the cached machine fingerprint is compared
        /// through QueryLicenseUtility.
        /// </summary>
        private bool IsOwnedByCurrentMachine(QueryDefinition definition)
        {
            if (definition == null)
            {
                return true;
            }

            if (_machineFingerprint == null)
            {
                _machineFingerprint = LicenseManager.GetMachineFingerprint();
            }

            return QueryLicenseUtility.IsOwnedByCurrentMachine(definition, _machineFingerprint);
        }

        private void ApplyLicenseCapabilities(LicenseCapabilities capabilities = null, QueryDefinition definition = null)
        {
            // When called off the UI thread, the method re-posts itself with the same arguments
            // and returns; the real work then runs on the form's thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<LicenseCapabilities, QueryDefinition>(ApplyLicenseCapabilities), capabilities, definition);
                return;
            }

            // Null capabilities fall back to the cached set. If that is also null, every
            // permission below takes its permissive default.
            _licenseCapabilities = capabilities ?? LicenseManager.GetCachedCapabilities();
            if (_machineFingerprint == null)
            {
                _machineFingerprint = LicenseManager.GetMachineFingerprint();
            }

            // A null definition keeps the earlier one, so refDefinition below is the newest
            // non-null definition seen.
            if (definition != null)
            {
                _loadedDefinition = definition;
            }

            var refDefinition = _loadedDefinition ?? definition;
            QueryLicenseUtility.NormalizeMetadata(refDefinition);

            bool ownsQuery = QueryLicenseUtility.IsOwnedByCurrentMachine(refDefinition, _machineFingerprint);

            // Only an explicit false disables and clears refresh-on-open; null capabilities leave
            // it enabled.
            if (_licenseCapabilities?.AllowRefreshOnOpen == false)
            {
                chkRefreshOnOpen.Checked = false;
                chkRefreshOnOpen.Enabled = false;
            }
            else
            {
                chkRefreshOnOpen.Enabled = true;
            }

            // Existing queries need AllowManageEdits and new ones need AllowNewQueries; both
            // default to true when capabilities are unknown.
            bool allowEditing = !string.IsNullOrWhiteSpace(_editingQueryId)
                ? _licenseCapabilities?.AllowManageEdits ?? true
                : _licenseCapabilities?.AllowNewQueries ?? true;

            // Read-only loading applies only when a definition is loaded, so a new query with
            // nothing loaded stays editable under that flag.
            _licenseReadOnly = (_licenseCapabilities?.LoadQueriesAsReadOnly ?? false)
                && refDefinition != null;

            // Example: RestrictToOwnedQueries is true and the ownership check fails for this
            // fingerprint. That gives allowEditing false and _licenseReadOnly true, and
            // SetEditingEnabled(false) then locks the form.
            if ((_licenseCapabilities?.RestrictToOwnedQueries ?? false) && !ownsQuery)
            {
                allowEditing = false;
                _licenseReadOnly = true;
            }

            // Read-only always overrides whatever permission was computed above.
            allowEditing = allowEditing && !_licenseReadOnly;

            SetEditingEnabled(allowEditing);
            ValidateContinueButtonEnabled();
        }
        /// <summary>
        /// Tooltip text breaks lines with \n. A "Free" license type, compared ignoring case,
        /// prefixes an upgrade note; a null status counts as not free. The final text is kept in
        /// _refreshOnOpenTooltip for display by hand.
        /// </summary>
        private void ApplyOptionTooltips(LicenseStatus status)
        {
            if (_optionToolTip == null)
            {
                return;
            }

            _optionToolTip.SetToolTip(chkAggResults, "Summarize (deduplicate) all of the data returned from\nTableau, similar to the behavior of a PivotTable\n\nIf Tableau returns multiple rows with the same values,\nthey'll be shown as a single row");
            _optionToolTip.SetToolTip(chkAddToDataModel, "Load the results into the Excel's data\nmodel for use in PowerPivot");

            _refreshOnOpenTooltip = "Automatically refresh this data when a licensed\nTabWeaver user opens the workbook";
            if (string.Equals(status?.LicenseType, "Free", StringComparison.OrdinalIgnoreCase))
            {
                _refreshOnOpenTooltip = "Upgrade to Enable\n\n" + _refreshOnOpenTooltip;
            }

            _optionToolTip.SetToolTip(chkRefreshOnOpen, _refreshOnOpenTooltip);
        }

        /// <summary>
        /// Acts only while refresh-on-open is disabled, since its own tooltip cannot appear then.
        /// e.Location is in panel coordinates and Bounds is in the checkbox's parent coordinates,
        /// so the test lines up when the checkbox sits directly in this panel.
        /// </summary>
        private void OptionsPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (_optionToolTip == null || chkRefreshOnOpen.Enabled)
            {
                return;
            }

            if (chkRefreshOnOpen.Bounds.Contains(e.Location))
            {
                if (!_isRefreshOnOpenTooltipVisible)
                {
                    // Shown once per entry, 12 pixels right of and below the pointer, for 5000 ms.
                    _optionToolTip.Show(_refreshOnOpenTooltip ?? string.Empty, flpChkOptions, e.Location.X + 12, e.Location.Y + 12, 5000);
                    _isRefreshOnOpenTooltipVisible = true;
                }
            }
            else if (_isRefreshOnOpenTooltipVisible)
            {
                _optionToolTip.Hide(flpChkOptions);
                _isRefreshOnOpenTooltipVisible = false;
            }
        }

        /// <summary>
        /// Always hides the tooltip and resets the flag, so the next entry over the checkbox shows
        /// it again.
        /// </summary>
        private void OptionsPanel_MouseLeave(object sender, EventArgs e)
        {
            _optionToolTip?.Hide(flpChkOptions);
            _isRefreshOnOpenTooltipVisible = false;
        }

        private void SetEditingEnabled(bool enabled)
        {
            dgvFields.Enabled = enabled;
            dgvSelectedFields.Enabled = enabled;
            dgvFilters.Enabled = enabled;
            txtQueryName.Enabled = enabled;
            txtSearch.Enabled = enabled;
            // The cell picker controls need both editing and the SingleValue type. The aggregation
            // checkbox stays locked for SingleValue whatever enabled is.
            btnPickSingleValueCell.Enabled = enabled && _queryType == QueryType.SingleValue;
            txtSingleValueCell.Enabled = enabled && _queryType == QueryType.SingleValue;

            chkAggResults.Enabled = enabled && _queryType != QueryType.SingleValue;
            chkAddToDataModel.Enabled = enabled;
            grpLoadTo.Enabled = enabled;

            // This line can only turn Continue off, never on; turning it on is left to
            // ValidateContinueButtonEnabled.
            btnContinue.Enabled = enabled && btnContinue.Enabled;

            // Reapplies the refresh-on-open lock; otherwise this method leaves that checkbox as it
            // is.
            if (_licenseCapabilities?.AllowRefreshOnOpen == false)
            {
                chkRefreshOnOpen.Enabled = false;
            }
        }

        /// <summary>
        /// Passing updateCheckbox false leaves the field's checkbox to the caller. Passing
        /// removeFromGrid false skips the grid removal but still runs the visibility update and the
        /// Continue check.
        /// </summary>
        private void RemoveSelectedFieldRow(DataGridViewRow row, bool updateCheckbox = true, bool removeFromGrid = true)
        {
            if (row == null)
            {
                return;
            }

            var field = row.Tag as FieldRecord;
            if (updateCheckbox && field != null)
            {
                SetFieldCheckbox(field, false);
            }

            if (removeFromGrid) dgvSelectedFields.Rows.Remove(row);
            UpdateSelectedFieldsVisibility();

            ValidateContinueButtonEnabled();
        }

        private void UpdateSelectedFieldsVisibility()
        {
        }


        /// <summary>
        /// A row from the filters grid is removed directly. A row from any other grid is mapped by
        /// FieldName to a filter row, and only the first match is removed; no match leaves the
        /// filters grid unchanged.
        /// </summary>
        private void RemoveFilterRow(DataGridViewRow row)
        {
            if (row == null)
            {
                return;
            }

            if (ReferenceEquals(row.DataGridView, dgvFilters))
            {
                dgvFilters.Rows.Remove(row);
                return;
            }

            if (row.Tag is FieldRecord field)
            {
                var filterRow = GetFilterRows().FirstOrDefault(r => (r.Tag as FieldRecord)?.FieldName == field.FieldName);
                if (filterRow != null)
                {
                    dgvFilters.Rows.Remove(filterRow);
                }
            }
        }

        /// <summary>
        /// Invalidating the row makes the filters grid repaint it through its CellPainting handler.
        /// The row must belong to dgvFilters, since its index is used there.
        /// </summary>
        private void UpdateFilterRowDisplay(DataGridViewRow row)
        {
            if (row == null)
            {
                return;
            }

            dgvFilters.InvalidateRow(row.Index);
        }
    }
}
