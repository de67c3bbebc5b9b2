/*
 * Builds the field-picking part of the query builder. On load it signs in if needed, fetches the
 * data source's fields over HTTP into a sorted, searchable grid, and, when editing, restores the
 * saved query's filters. Fields reach the selected-fields grid by checkbox, double-click, keys,
 * context menu or drag, and reach the filter grid by drag or context menu. Each row keeps its
 * FieldRecord in Tag, and each filter row opens a FilterEditorForm. allFields holds every fetched
 * field, while currentFields holds only what the search shows. A drag carries both a FieldRecord
 * array and the source row, and the source grid decides after the drop whether to drop its row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using static TabWeaver.FilterExtractor;

namespace TabWeaver
{
    public partial class QueryBuilderForm : Form, ITaskPanePage
    {
        /// <summary>
        /// The order matters: the fields must be loaded before LoadExistingQueryIntoUI so saved
        /// selections find their grid rows, and the license settings are applied only after both
        /// steps, because _loadedDefinition is set inside LoadFieldsAsync.
        /// </summary>
        private async void QueryBuilderForm_Load(object sender, EventArgs e)
        {
            _machineFingerprint = LicenseManager.GetMachineFingerprint();
            _licenseCapabilities = LicenseManager.GetCachedCapabilities();
            // The license event is static, so the handler is removed when the form closes;
            // otherwise the manager would keep calling into a closed form.
            LicenseManager.StatusChanged += HandleLicenseChanged;
            FormClosed += (s, args) => LicenseManager.StatusChanged -= HandleLicenseChanged;

            // LoadFieldsAsync catches its own exceptions, so the rest of this handler still runs
            // with an empty or partial field grid after a load failure.
            await LoadFieldsAsync(0);

            if (!string.IsNullOrWhiteSpace(_editingQueryId))
            {
                LoadExistingQueryIntoUI(_editingQueryId);
            }

            // _loadedDefinition stays null for a new query, and then only the cached capabilities
            // shape the controls.
            ApplyLicenseCapabilities(_licenseCapabilities, _loadedDefinition);
            ApplyOptionTooltips(LicenseManager.GetCachedStatus());

            // The default name is filled in only after loading, and it is skipped whenever
            // _editingQueryId is set.
            PopulateDefaultQueryNameIfNeeded();
            ValidateContinueButtonEnabled();
        }

        private async Task LoadFieldsAsync(int retryCount = 0)
        {
            try
            {
                string accessToken = AuthContext.AuthToken;
                string siteLuid = AuthContext.SiteId;

                // With no session token the saved credentials sign in first; a failed sign-in ends
                // in the error message below with the field list empty. retryCount is never read.
                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    // Sign-in refreshes AuthContext, which is why both the token and the site id
                    // are read again after it succeeds.
                    var signIn = await AuthorizationService.EnsureSignedInAsync();
                    if (!signIn.Success) throw new InvalidOperationException(signIn.ErrorMessage);
                    accessToken = AuthContext.AuthToken;
                    siteLuid = AuthContext.SiteId;
                }

                // A null result from the fetcher becomes an empty list, so the grid is cleared
                // rather than left holding stale rows.
                var fields = await DataSourceMetadataFetcher
                    .GetFieldsFromDataSourceViaHttp(accessToken, siteLuid, datasourceLuid) ?? new List<FieldRecord>();

                // The saved definition is read before the grid is filled so fields it names that
                // the server no longer lists can be appended. Without that, the saved selections
                // and filters would have no row to match. The check on _loadedDefinition keeps a
                // retry from reading the workbook again.
                if (!string.IsNullOrWhiteSpace(_editingQueryId) && _loadedDefinition == null)
                {
                    _loadedDefinition = GetQueryById_FromXml(_editingQueryId);
                }

                if (_loadedDefinition != null)
                    DataSourceMetadataFetcher.AddMissingFieldsFromXml(fields, _loadedDefinition.SelectedFields);

                // allFields keeps the unfiltered list; the search box and the Top/Bottom N field
                // choices both draw from it, never from the filtered grid.
                allFields = fields;

                // Right after this call currentFields holds every field, because no search is
                // applied yet, so the filter matching below can see all fields.
                PopulateFieldList(fields);

                // After fields are populated, ensure filters are restored
                if (_loadedDefinition != null && _loadedDefinition.Filters != null)
                {
                    // Each saved filter is matched to a field by the name stored in its meta. For
                    // example, a filter whose FieldName is "sales" matches a field named "Sales",
                    // because case is ignored. A filter whose name matches nothing is skipped
                    // without a message.
                    foreach (var f in _loadedDefinition.Filters)
                    {
                        // Find the FieldRecord for this filter in currentFields
                        var fieldRec = currentFields?.FirstOrDefault(fr =>
                            fr.FieldName.Equals(MetaString(f.meta, "FieldName"), StringComparison.OrdinalIgnoreCase));

                        // Fallback: try match by Alias or Caption if needed
                        if (fieldRec == null)
                        {
                            // The fallback lets a saved name equal to the field's caption or alias
                            // still find its row; a null caption or alias is treated as empty so
                            // it never matches a non-empty name.
                            fieldRec = currentFields?.FirstOrDefault(fr =>
                                (fr.FieldCaption ?? "").Equals(MetaString(f.meta, "FieldName"), StringComparison.OrdinalIgnoreCase) ||
                                (fr.Alias ?? "").Equals(MetaString(f.meta, "FieldName"), StringComparison.OrdinalIgnoreCase));
                        }

                        if (fieldRec != null)
                        {
                            // Add the filter row using the same UI logic as drag/drop
                            var row = AddFieldToFilters(fieldRec, false);
                            // The row is null when a filter for that field already exists, so a
                            // duplicate saved filter leaves the first one's cells as they are.
                            if (row != null)
                            {
                                // The saved filter type replaces the default type that
                                // AddFieldToFilters chose from the data type, and the values
                                // column gets the summary built from the saved filter.
                                row.Cells[FilterColumnIndex_Type].Value = f.filterType;
                                row.Cells[FilterColumnIndex_Values].Value = BuildFilterSummary(f);
                                UpdateFilterRowDisplay(row);
                            }
                        }
                    }
                    // The capabilities are applied again here because the restored filter rows did
                    // not exist when they were first applied.
                    ApplyLicenseCapabilities();
                }
            }
            catch (Exception ex)
            {
                // Any failure (sign-in, fetch or restore) ends here, and the grids keep whatever
                // state they reached before the exception.
                MessageBox.Show($"Error loading fields: {ex.Message}", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ========================================================
        // PopulateFieldList()
        // ---------------------
        // - Renders available fields list and marks already-selected rows.
        // ========================================================
        private void PopulateFieldList(List<FieldRecord> fields)
        {
            suppressFieldCheckEvents = true;
            try
            {
                // The grid is rebuilt from scratch on every call, so a search never leaves rows
                // from an earlier pattern behind.
                dgvFields.Rows.Clear();

                // Store all fields for search functionality
                currentFields = (fields ?? new List<FieldRecord>())
                    .OrderBy(f => f.FieldCaption, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

                // Populate the list
                foreach (var field in currentFields)
                {
                    Image fieldImage = GetImageForDataType(field.DataType);

                    // The values follow the grid's column order: checkbox, type icon, caption,
                    // data type. The checkbox starts unchecked and is set below only for fields
                    // already chosen.
                    int newRowIndex = dgvFields.Rows.Add(false, fieldImage, field.FieldCaption, field.DataType);

                    DataGridViewRow row = dgvFields.Rows[newRowIndex];
                    // Tag carries the FieldRecord that every click, key and drag handler reads
                    // back, so a row without it is ignored by those handlers.
                    row.Tag = field;

                    // Mark fields that already exist in the selected list
                    if (IsFieldSelected(field))
                    {
                        row.Cells[AvailableFieldColumnIndex_Selected].Value = true; // check the box; CellValueChanged handler skipped due to suppression flag
                    }
                }
            }
            finally
            {
                // The flag is cleared in finally so an exception while filling the grid cannot
                // leave checkbox changes ignored for good.
                suppressFieldCheckEvents = false;
            }
        }

        // ========================================================
        // PopulateDefaultQueryNameIfNeeded()
        // ---------------------------
        // - On NEW query (no _editingQueryId), auto-fills txtQueryName if empty.
        // - Picks QueryN by finding the next unused number.
        // - Uses case-insensitive comparison for name collisions.
        // ========================================================
        private void PopulateDefaultQueryNameIfNeeded()
        {
            // Only for new queries (not when editing an existing one)
            if (!string.IsNullOrWhiteSpace(_editingQueryId))
                return;

            // If user already typed something, don’t override
            if (!string.IsNullOrWhiteSpace(txtQueryName.Text))
                return;

            // Determine the next free "QueryN"
            var existing = ListAllQueries_FromXml();
            // Names are trimmed and compared without case, so " query2 " in the workbook blocks
            // "Query2".
            var used = new HashSet<string>(
                existing
                    .Where(q => !string.IsNullOrWhiteSpace(q.QueryName))
                    .Select(q => q.QueryName.Trim()),
                StringComparer.OrdinalIgnoreCase
            );

            // The search starts one past the number of saved queries and never goes lower. For
            // example, saved names "Query2" and "Query3" give candidate 3, which is taken, so the
            // result is "Query4" and the gap at 1 is left unused.
            int candidate = (existing?.Count ?? 0) + 1;
            string name = $"Query{candidate}";

            while (used.Contains(name))
            {
                candidate++;
                name = $"Query{candidate}";
            }

            txtQueryName.Text = name;
        }

        // ========================================================
        // txtSearch_TextChanged(...)
        // ---------------------------
        // - Filters Available Fields using regex against field captions.
        // - Calls PopulateFieldList(...) with filtered set.
        // - Safe fallback on invalid regex.
        // ========================================================

        private void txtSearch_TextChanged(object sender = null, EventArgs e = null, string overridePattern = null)
        {
            // overridePattern lets other code filter the grid without touching the text box; the
            // text typed by the user is used otherwise.
            var pattern = overridePattern ?? txtSearch.Text.Trim();

            try
            {
                // The pattern is a regular expression matched anywhere in the caption, ignoring
                // case. An empty pattern matches every field, "^sa" keeps captions starting with
                // "Sa", and an invalid pattern such as "(" throws, leaving the grid as it was.
                var filtered = allFields
                    .Where(f => Regex.IsMatch(f.FieldCaption ?? "", pattern, RegexOptions.IgnoreCase))
                    .ToList();

                // PopulateFieldList checks IsFieldSelected for each row, so checked boxes survive
                // narrowing and widening the search.
                PopulateFieldList(filtered);
            }
            catch
            {
                // Ignore invalid regex or other filter errors
            }
        }

        private IEnumerable<DataGridViewRow> GetFilterRows()
        {
            foreach (DataGridViewRow row in dgvFilters.Rows)
            {
                // The placeholder row for new entries is skipped, so callers see only real filter
                // rows.
                if (!row.IsNewRow)
                    yield return row;
            }
        }

        private void dgvFilters_DragEnter(object sender, DragEventArgs e)
        {
            // Fields dragged from the available grid, or any drag carrying a FieldRecord array,
            // are offered as a copy.
            if (e.Data.GetDataPresent(typeof(FieldRecord[])))
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }

            // A bare row drag is offered as a move only when it comes from the selected-fields
            // grid or from this grid itself.
            if (e.Data.GetDataPresent(typeof(DataGridViewRow)))
            {
                var row = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                if (row?.DataGridView == dgvSelectedFields || row?.DataGridView == dgvFilters)
                {
                    e.Effect = DragDropEffects.Move;
                    return;
                }
            }

            e.Effect = DragDropEffects.None;
        }

        private void dgvFilters_DragDrop(object sender, DragEventArgs e)
        {
            // The counts track how many new filter rows this drop created, so the editor opens
            // only for a single new row.
            int addedCount = 0;
            DataGridViewRow lastAdded = null;

            // Drags from both other grids also carry a FieldRecord array, so this block runs for
            // them too; AddFieldToFilters returns null for any field that already has a filter
            // row.
            if (e.Data.GetDataPresent(typeof(FieldRecord[])))
            {
                var incoming = (FieldRecord[])e.Data.GetData(typeof(FieldRecord[]));
                foreach (var record in incoming)
                {
                    var row = AddFieldToFilters(record, openEditor: false);
                    if (row != null)
                    {
                        addedCount++;
                        lastAdded = row;
                    }
                }
                e.Effect = DragDropEffects.Copy;
            }

            // Both formats may be present. Dropping a selected-field row therefore first adds the
            // filter above, then finds it already exists here and only removes the source row.
            if (e.Data.GetDataPresent(typeof(DataGridViewRow)))
            {
                var sourceRow = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                if (sourceRow != null)
                {
                    if (sourceRow.DataGridView == dgvSelectedFields)
                    {
                        var record = sourceRow.Tag as FieldRecord;
                        if (record != null)
                        {
                                // A selected field dragged here becomes a filter and leaves the
                                // selected-fields grid. For example, dropping "Region" adds one
                                // filter row, removes its selected row and sets Move, and
                                // addedCount of 1 opens the editor.
                                var row = AddFieldToFilters(record, openEditor: false);
                                if (row != null)
                                {
                                    addedCount++;
                                    lastAdded = row;
                                }
                            // The selected row is removed here even when the field already had a
                            // filter, so the drop always takes the field out of the selection.
                            RemoveSelectedFieldRow(sourceRow, removeFromGrid: true);
                            e.Effect = DragDropEffects.Move;
                        }
                    }
                    else
                    {
                        if (sourceRow.DataGridView == dgvFilters)
                        {
                            // A filter row dropped back on this grid adds nothing, because its
                            // field already exists. The Move effect tells the dragging side not to
                            // delete the row.
                            e.Effect = DragDropEffects.Move;
                        }
                    }
                }
            }

                    // With several fields dropped at once no editor opens, so each new filter
                    // keeps its default type until edited.
                    if (addedCount == 1 && lastAdded != null)
                                            {
                                                OpenFilterEditor(lastAdded);
                    }
            }

        private DataGridViewRow AddFieldToFilters(FieldRecord field, bool openEditor = true)
        {
            if (field == null)
                return null;

            // Duplicates are judged by exact, case-sensitive FieldName, not by the caption or
            // alias that is shown.
            bool exists = GetFilterRows().Any(r =>
                (r.Tag as FieldRecord)?.FieldName == field.FieldName);
            if (exists) return null;

            string defaultType = GetDefaultFilterType(field.DataType);

            int index = dgvFilters.Rows.Add();
            var row = dgvFilters.Rows[index];

            // The alias is shown when set and the caption otherwise, but the match above always
            // uses FieldName from Tag.
            row.Cells[FilterColumnIndex_Field].Value = string.IsNullOrWhiteSpace(field.Alias) ? field.FieldCaption : field.Alias;
            row.Cells[FilterColumnIndex_DataType].Value = field.DataType;
            row.Cells[FilterColumnIndex_Type].Value = defaultType;
            row.Cells[FilterColumnIndex_Values].Value = string.Empty;
            row.Tag = field;

            // UpdateFilterRowDisplay runs after the cells and Tag are set, so it sees the complete
            // row.
            UpdateFilterRowDisplay(row);

            if (openEditor)
                OpenFilterEditor(row);

            return row;
        }

        private string GetDefaultFilterType(string dataType)
        {
            // Only REAL and the two date types get a range filter by default; every other value,
            // including null, an empty string or an unknown name, falls to "List".
            switch ((dataType ?? "").ToUpperInvariant())
            {
                case "INTEGER":
                case "BOOLEAN":
                case "SPATIAL":
                case "UNKNOWN":
                case "STRING":
                    return "List";

                case "REAL":
                    return "Quantitative - Numerical";

                case "DATE":
                case "DATETIME":
                    return "Quantitative - Date";
                    
                default:
                    return "List";
            }
        }

        private void dgvFilters_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only clicks on the field-name column of a real row act here; header clicks give a
            // negative row index.
            if (e.RowIndex < 0 || e.ColumnIndex != FilterColumnIndex_Field)
                return;

            dgvFilters.ClearSelection();
            var clickedRow = dgvFilters.Rows[e.RowIndex];
            clickedRow.Selected = true;

            // A left click does not open the menu at once. It arms the timer, and a double click
            // stops the timer before it ticks, so a single click shows the menu and a double click
            // opens the editor instead.
            if (e.Button == MouseButtons.Left)
            {
                filterContextTimer.Stop();
                filterContextRow = e.RowIndex;
                filterContextColumn = e.ColumnIndex;
                // The click point is stored in screen coordinates so the tick can place the menu
                // even if the grid scrolls meanwhile.
                filterContextScreenPoint = dgvFilters.PointToScreen(dgvFilters.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location + new Size(e.X, e.Y));
                filterContextTimer.Start();
            }
            else if (e.Button == MouseButtons.Right)
            {
                filterContextTimer.Stop();
                // A right click cancels any pending left-click menu and shows the menu at once.
                var screenPoint = dgvFilters.PointToScreen(dgvFilters.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location + new Size(e.X, e.Y));
                ShowFilterContextMenu(clickedRow, screenPoint);
            }
        }

        private void dgvFilters_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            filterContextTimer?.Stop();

            if (e.RowIndex < 0)
                return;

            OpenFilterEditor(dgvFilters.Rows[e.RowIndex]);
        }

        private void dgvFilters_MouseDown(object sender, MouseEventArgs e)
        {
            // A new press cancels a pending menu; the second press of a double click lands here
            // before CellDoubleClick.
            filterContextTimer?.Stop();
            // The press point is the reference for the drag threshold and for finding which row is
            // being dragged.
            filterDragStartPoint = e.Location;

            var hit = dgvFilters.HitTest(e.X, e.Y);
            if (hit.RowIndex >= 0)
            {
                dgvFilters.ClearSelection();
                dgvFilters.Rows[hit.RowIndex].Selected = true;
            }
        }

        private void dgvFilters_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left ||
                !filterDragStartPoint.HasValue)
                return;

            // Movement smaller than the system drag rectangle in both directions counts as a
            // click, not a drag.
            if (Math.Abs(e.Location.X - filterDragStartPoint.Value.X) < SystemInformation.DragSize.Width &&
                Math.Abs(e.Location.Y - filterDragStartPoint.Value.Y) < SystemInformation.DragSize.Height)
                return;

            // The row is found from where the press began, not from where the pointer is now, so a
            // fast move still drags the pressed row.
            var hit = dgvFilters.HitTest(filterDragStartPoint.Value.X, filterDragStartPoint.Value.Y);
            if (hit.RowIndex >= 0)
            {
                DataGridViewRow row = dgvFilters.Rows[hit.RowIndex];
                var dragData = new DataObject();
                if (row.Tag is FieldRecord record)
                {
                    // The FieldRecord array lets the selected-fields grid accept the drag as a
                    // copy of the field.
                    dragData.SetData(typeof(FieldRecord[]), new[] { record });
                }
                dragData.SetData(typeof(DataGridViewRow), row);
                // DoDragDrop blocks until the drop ends and returns the effect the target chose.
                DragDropEffects result = dgvFilters.DoDragDrop(dragData, DragDropEffects.Move | DragDropEffects.Copy);

                // Any result other than Move takes the filter out, including a drop outside every
                // accepting target or a copy onto the selected-fields grid. Dropping on this grid
                // returns Move, so the row stays.
                if (result != DragDropEffects.Move && row.DataGridView == dgvFilters)
                {
                    RemoveFilterRow(row);
                }

                // Clearing the start point stops the next mouse move from starting another drag
                // before the button is pressed again.
                filterDragStartPoint = null;
            }
        }

        private void dgvFilters_MouseUp(object sender, MouseEventArgs e)
        {
            filterDragStartPoint = null;
        }

        private void ShowFilterContextMenu(DataGridViewRow row, Point screenLocation)
        {
            // Rows without a FieldRecord in Tag, such as the new-entry row, get no menu.
            if (!(row?.Tag is FieldRecord))
                return;

            var menu = new ContextMenuStrip();
            var editItem = new ToolStripMenuItem("Edit Filter");
            editItem.Click += (s, ev) => OpenFilterEditor(row);
            menu.Items.Add(editItem);

            menu.Items.Add(new ToolStripSeparator());

            var removeItem = new ToolStripMenuItem("Remove");
            removeItem.Click += (s, ev) => RemoveFilterRow(row);
            menu.Items.Add(removeItem);

            // The previous menu is disposed before the new one is stored, so only one row menu is
            // held at a time.
            _rowContextMenu?.Dispose();
            _rowContextMenu = menu;
            var clientPoint = dgvFilters.PointToClient(screenLocation);
            menu.Show(dgvFilters, clientPoint);
        }

        private void FilterContextTimer_Tick(object sender, EventArgs e)
        {
            filterContextTimer.Stop();
            // The row index is checked against the current count, since rows may have been removed
            // while the timer ran.
            if (filterContextRow >= 0 &&
                filterContextColumn == FilterColumnIndex_Field &&
                filterContextRow < dgvFilters.Rows.Count)
            {
                var row = dgvFilters.Rows[filterContextRow];
                ShowFilterContextMenu(row, filterContextScreenPoint);
            }

            // The stored position is reset so a tick that arrives without a new click shows
            // nothing.
            filterContextRow = -1;
            filterContextColumn = -1;
        }

        private void OpenFilterEditor(DataGridViewRow row)
        {
            if (row == null)
                return;

            var fieldRecord = row.Tag as FieldRecord;
            if (fieldRecord == null)
                return;

            // A type with no options ends the edit without opening the dialog, which cannot happen
            // with the current option lists.
            var availableTypes = GetFilterOptionsForType(fieldRecord.DataType);
            if (availableTypes == null || availableTypes.Count == 0)
                return;

            // The type in the row wins; the data type's default is used only when the cell is
            // blank.
            var existingType = row.Cells[FilterColumnIndex_Type].Value?.ToString();
            if (string.IsNullOrWhiteSpace(existingType))
            {
                existingType = GetDefaultFilterType(fieldRecord.DataType);
            }

            List<ListViewItem> presetAvailableItems = null;
            // Fields for the Top/Bottom N choice are every field of the data source, whatever the
            // search shows, cloned so the dialog's list items are its own.
            if (availableTypes.Contains("Top/Bottom N"))
            {
                presetAvailableItems = allFields?
                    .Select(CreateListViewItem)
                    .Where(item => item != null)
                    .Select(item => (ListViewItem)item.Clone())
                    .ToList();
            }

            // The dialog is disposed when the block ends; Cancel or closing it leaves the row's
            // cells untouched.
            using (var dialog = new FilterEditorForm(datasourceLuid, fieldRecord, presetAvailableItems, availableTypes, existingType))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The dialog's result is applied to the same FieldRecord object held in Tag,
                    // and then the type and summary cells are refreshed from the dialog.
                    dialog.ApplyToField(fieldRecord);
                    // If the dialog returns no type, the type that was shown before editing is
                    // kept.
                    row.Cells[FilterColumnIndex_Type].Value = dialog.SelectedFilterType ?? existingType ?? string.Empty;
                    row.Cells[FilterColumnIndex_Values].Value = dialog.SummaryText ?? string.Empty;
                    UpdateFilterRowDisplay(row);
                }
            }
        }

        private List<string> GetFilterOptionsForType(string dataType)
        {
            switch ((dataType ?? "").ToUpperInvariant())
            {
                case "INTEGER":
                case "REAL":
                    return new List<string>
                    {
                        "List",
                        "Match",
                        "Quantitative - Numerical",
                        "Top/Bottom N"
                    };

                case "STRING":
                    return new List<string>
                    {
                        "List",
                        "Match",
                        "Top/Bottom N"
                    };

                case "DATE":
                case "DATETIME":
                    return new List<string>
                    {
                        "Quantitative - Date",
                        "Relative Date",
                        "Top/Bottom N"
                    };

                case "BOOLEAN":
                    return new List<string>
                    {
                        "List",
                        "Top/Bottom N"
                    };

                case "SPATIAL":
                    return new List<string>
                    {
                        "List",
                        "Match",
                        "Quantitative - Numerical",
                        "Top/Bottom N"
                    };

                default:
                    return new List<string>
                    {
                        "List",
                        "Match",
                        "Quantitative - Numerical",
                        "Quantitative - Date",
                        "Relative Date",
                        "Top/Bottom N"
                    };
            }
        }

        /// <summary>
        /// The title falls back to the form's own caption when there is no title label.
        /// </summary>
        public string PaneTitle => lblTitle?.Text ?? this.Text;

        public bool ShowBackButton => true;

        /// <summary>
        /// Navigating to and from this page needs no extra work.
        /// </summary>
        public void OnNavigatedTo() { }

        public void OnNavigatedFrom() { }

        private void dgvFields_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commit immediately so CellValueChanged fires when the checkbox toggles.
            if (dgvFields.IsCurrentCellDirty)
            {
                dgvFields.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void dgvFields_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Skip work during bulk refresh (e.g., PopulateFieldList) to avoid recursion.
            if (suppressFieldCheckEvents || e.RowIndex < 0)
                return;

            // Respond only to changes from the checkbox column to toggle membership.
            if (e.ColumnIndex == AvailableFieldColumnIndex_Selected)
            {
                var row = dgvFields.Rows[e.RowIndex];
                var record = row.Tag as FieldRecord;
                if (record == null)
                    return;

                // Guard against null cell values before conversion.
                if (Convert.ToBoolean(row.Cells[AvailableFieldColumnIndex_Selected].Value ?? false))
                {
                    // Checking a box adds the field to the selected grid; unchecking removes it.
                    // Filling the grid in bulk never gets here because of the suppression flag.
                    AddFieldToSelected(record);
                }
                else
                {
                    RemoveSelectedField(record);
                }
            }
        }

        private void dgvFields_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            var record = dgvFields.Rows[e.RowIndex].Tag as FieldRecord;
            if (record != null)
            {
                // Double-clicking a field that is already selected returns the existing row and
                // adds no second one.
                AddFieldToSelected(record);
            }
        }

        // ========================================================
        // dgvFields_CellMouseClick(...)
        // ---------------------------
        // - Shows a context menu for the left grid row on right-click.
        // - "Add to Selected Fields" forwards to AddFieldToSelected; "Add as Filter"
        //   forwards to AddFieldToFilters.
        // ========================================================
        private void dgvFields_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Support right-click context menu only (leave checkbox toggles intact)
            if (e.RowIndex < 0)
                return;

            var row = dgvFields.Rows[e.RowIndex];


            if (e.Button == MouseButtons.Right)
            {
                // An already selected row keeps the multi-selection, so the menu can act while
                // several rows stay highlighted; it still acts only on the clicked field.
                if (!row.Selected)
                {
                    dgvFields.ClearSelection();
                    row.Selected = true;
                }

                var screenPoint = dgvFields.PointToScreen(dgvFields.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location + new Size(e.X, e.Y));
                ShowAvailableFieldContextMenu(row, screenPoint);
            }
        }
        private void dgvFields_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Space and Return with more than one row selected are handled here; with one row
            // the grid's own key handling applies.
            if (e.KeyCode != Keys.Space && e.KeyCode != Keys.Return)
                return;

            var selectedRows = dgvFields.SelectedRows.Cast<DataGridViewRow>()
                                      .Where(r => r.Index >= 0)
                                      .ToList();
            if (selectedRows.Count <= 1)
                return;

            e.Handled = true;
            e.SuppressKeyPress = true;

            // Each row is flipped on its own rather than all set to one value. For example, a
            // checked and an unchecked row become unchecked and checked. Each assignment reaches
            // dgvFields_CellValueChanged, which adds or removes that field.
            foreach (var row in selectedRows)
            {
                bool isChecked = Convert.ToBoolean(row.Cells[AvailableFieldColumnIndex_Selected].Value ?? false);
                row.Cells[AvailableFieldColumnIndex_Selected].Value = !isChecked;
            }
        }

        private void dgvFields_MouseDown(object sender, MouseEventArgs e)
        {
            availableDragStartPoint = e.Location;

            var hit = dgvFields.HitTest(e.X, e.Y);
            if (hit.RowIndex >= 0)
            {
                var row = dgvFields.Rows[hit.RowIndex];
                // With Ctrl or Shift held, the grid's own multi-select handling is left alone.
                bool multiSelectModifier = ModifierKeys.HasFlag(Keys.Control) || ModifierKeys.HasFlag(Keys.Shift);

                // A plain press on an already selected row keeps the other selected rows, so a
                // multi-row drag can start from any of them.
                if (e.Button == MouseButtons.Left && !multiSelectModifier && !row.Selected)
                {
                    dgvFields.ClearSelection();
                    row.Selected = true;
                }
                else if (e.Button == MouseButtons.Right && !row.Selected)
                {
                    dgvFields.ClearSelection();
                    row.Selected = true;
                }
            }
        }

        private void dgvFields_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !availableDragStartPoint.HasValue)
                return;

            if (Math.Abs(e.Location.X - availableDragStartPoint.Value.X) < SystemInformation.DragSize.Width &&
                Math.Abs(e.Location.Y - availableDragStartPoint.Value.Y) < SystemInformation.DragSize.Height)
                return;

            // The drag carries every selected field, in the grid's selection order.
            var selectedRecords = dgvFields.SelectedRows
                .Cast<DataGridViewRow>()
                .Select(r => r.Tag as FieldRecord)
                .Where(f => f != null)
                .ToArray();

            if (selectedRecords.Length == 0)
                return;

            var data = new DataObject();
            data.SetData(typeof(FieldRecord[]), selectedRecords);
            // Only a copy is offered, so the available-fields grid never loses rows from a drop.
            dgvFields.DoDragDrop(data, DragDropEffects.Copy);
            availableDragStartPoint = null;
        }

        private void dgvFields_MouseUp(object sender, MouseEventArgs e)
        {
            availableDragStartPoint = null;
        }

        private void ShowAvailableFieldContextMenu(DataGridViewRow row, Point screenLocation)
        {
            var record = row?.Tag as FieldRecord;
            if (record == null)
                return;

            // This menu uses the older ContextMenu type, but it is stored in the same
            // _rowContextMenu slot as the filter menu and disposed the same way.
            var menu = new ContextMenu();

            menu.MenuItems.Add("Add to Selected Fields", (s, ev) => AddFieldToSelected(record));
            // "Add as Filter" opens the editor for the new filter at once, unlike a drop of
            // several fields.
            menu.MenuItems.Add("Add as Filter", (s, ev) => AddFieldToFilters(record, true));

            _rowContextMenu?.Dispose();
            _rowContextMenu = menu;
            var clientPoint = dgvFields.PointToClient(screenLocation);
            menu.Show(dgvFields, clientPoint);
        }
        // ========================================================
        // GetSelectedFieldRows()
        // ---------------------------
        // - Yields rows currently in the right grid (excluding the "new" row).
        // ========================================================
        private IEnumerable<DataGridViewRow> GetSelectedFieldRows()

        {
            // The rows are yielded lazily, so each enumeration walks the grid again and sees rows
            // added or removed since the last one.
            foreach (DataGridViewRow row in dgvSelectedFields.Rows)
            {
                if (row.IsNewRow)
                    continue;

                yield return row;
            }
        }

 
        // ========================================================
        // AddFieldToSelected(FieldRecord)
        // ---------------------------
        // - Ensures the field exists as a right-grid row with its field, data type and aggregation.
        // - Syncs the left grid checkbox and refreshes the row display.
        // - Controls "No Fields" overlay visibility.
        // ========================================================
        private DataGridViewRow AddFieldToSelected(FieldRecord field)
        {
            if (field == null)
                return null;

            // In single-field mode the grid holds at most one row. Choosing the same field again
            // returns that row, and choosing another field first removes the current one.
            if (_singleFieldMode)
            {
                var existingSingle = GetSelectedFieldRows().FirstOrDefault();
                if (existingSingle != null &&
                    existingSingle.Tag is FieldRecord existingRecord &&
                    existingRecord.FieldName == field.FieldName)
                {
                    return existingSingle;
                }

                if (existingSingle != null)
                    RemoveSelectedFieldRow(existingSingle, removeFromGrid: true);
            }

            // Duplicates are judged by exact FieldName, as in the filter grid, so a field is never
            // listed twice.
            bool exists = GetSelectedFieldRows().Any(r =>
                (r.Tag as FieldRecord)?.FieldName == field.FieldName);
            if (exists)
                return GetSelectedFieldRows().FirstOrDefault(r =>
                    (r.Tag as FieldRecord)?.FieldName == field.FieldName);

            int index = dgvSelectedFields.Rows.Add();
            var row = dgvSelectedFields.Rows[index];
            // Build row
            row.Cells[SelectedFieldColumnIndex_Field].Value = string.IsNullOrWhiteSpace(field.Alias) ? field.FieldCaption : field.Alias;
            row.Cells[SelectedFieldColumnIndex_DataType].Value = field.DataType;
            row.Cells[SelectedFieldColumnIndex_Aggregation].Value = string.Empty;
            row.Tag = field;

            // The checkbox in the available grid is checked to match, which matters when the field
            // came from a double-click, menu or drag.
            SetFieldCheckbox(field, true);

            RefreshSelectedFieldRow(row);

            // Both the empty-grid overlay and the continue button depend on the row count, so they
            // are refreshed after every addition.
            UpdateSelectedFieldsVisibility();
            ValidateContinueButtonEnabled();

            return row;
        }

        private void dgvSelectedFields_MouseDown(object sender, MouseEventArgs e)
        {
            // A new press cancels any pending timer on this grid, in the same way as the filter
            // grid.
            selectedFieldContextTimer?.Stop();
            selectedDragStartPoint = e.Location;

            var hit = dgvSelectedFields.HitTest(e.X, e.Y);
            if (hit.RowIndex >= 0)
            {
                dgvSelectedFields.ClearSelection();
                dgvSelectedFields.Rows[hit.RowIndex].Selected = true;
            }
        }

        private void dgvSelectedFields_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !selectedDragStartPoint.HasValue)
                return;

            if (Math.Abs(e.Location.X - selectedDragStartPoint.Value.X) < SystemInformation.DragSize.Width &&
                Math.Abs(e.Location.Y - selectedDragStartPoint.Value.Y) < SystemInformation.DragSize.Height)
                return;

            var hit = dgvSelectedFields.HitTest(selectedDragStartPoint.Value.X, selectedDragStartPoint.Value.Y);
            if (hit.RowIndex >= 0)
            {
                // The dragged row is held in a field for the length of the drag and cleared when
                // it ends.
                draggedSelectedRow = dgvSelectedFields.Rows[hit.RowIndex];

                var dragData = new DataObject();
                var record = draggedSelectedRow.Tag as FieldRecord;
                if (record != null)
                {
                    dragData.SetData(typeof(FieldRecord[]), new[] { record });
                }

                dragData.SetData(typeof(DataGridViewRow), draggedSelectedRow);

                // The drag offers Move and Copy; dropping on the filter grid returns Move after
                // that grid has already removed the row.
                DragDropEffects effect = dgvSelectedFields.DoDragDrop(
                    dragData,
                    DragDropEffects.Move | DragDropEffects.Copy);

                // Only a drop that no target accepted removes the field, so dragging a selected
                // field outside the grids takes it out of the selection.
                if (effect == DragDropEffects.None)
                {
                    // The row is removed only if it is still in this grid, since a drop target may
                    // already have removed it.
                    if (draggedSelectedRow?.DataGridView == dgvSelectedFields)
                    {
                        RemoveSelectedFieldRow(draggedSelectedRow, removeFromGrid: true);
                    }
                }

                draggedSelectedRow = null;
                selectedDragStartPoint = null;
            }
        }

        private void dgvSelectedFields_MouseUp(object sender, MouseEventArgs e)
        {
            selectedDragStartPoint = null;
            draggedSelectedRow = null;
        }

        private void dgvSelectedFields_DragEnter(object sender, DragEventArgs e)
        {
            // A drag carrying fields is offered as a copy, even when it also carries a row from
            // one of the two grids.
            if (e.Data.GetDataPresent(typeof(FieldRecord[])))
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }

            if (e.Data.GetDataPresent(typeof(DataGridViewRow)))
            {
                var row = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                if (row?.DataGridView == dgvSelectedFields || row?.DataGridView == dgvFilters)
                {
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
                return;
            }

            e.Effect = DragDropEffects.None;
        }

        private void dgvSelectedFields_DragOver(object sender, DragEventArgs e)
        {
            // DragOver repeats DragEnter's rules while the pointer moves, so the effect stays set
            // for the whole time it is over the grid.
            if (e.Data.GetDataPresent(typeof(FieldRecord[])))
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }

            if (e.Data.GetDataPresent(typeof(DataGridViewRow)))
            {
                var row = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                if (row?.DataGridView == dgvSelectedFields || row?.DataGridView == dgvFilters)
                {
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
                return;
            }

            e.Effect = DragDropEffects.None;
        }
    }
}
