/*
 * Manages the selected-fields and filters grids of the query builder and turns them into a saved
 * query definition. Rows are added or reordered by drag-and-drop and can be renamed inline, which
 * stores an alias. Left-click and right-click on a field open a context menu for moving,
 * aggregating and removing the row, and the field cells of both grids are painted as pills. Each
 * row's Tag holds its FieldRecord, while the Field and Aggregation cells hold the name and
 * aggregation that painting, validation and BuildQueryDefinitionFromUI read back.
 * ListAllQueries_FromXml reads saved definitions back from the workbook's custom XML part.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Drawing;
using Microsoft.Office.Core;
using System.Globalization;

namespace TabWeaver
{
    public partial class QueryBuilderForm : Form, ITaskPanePage
    {
        /// <summary>
        /// Finds the insertion point under the cursor, then does one of three things: adds fields
        /// dragged from another list, reorders a row within this grid, or moves a row back from the
        /// filters grid.
        /// </summary>
        private void dgvSelectedFields_DragDrop(object sender, DragEventArgs e)
        {
            // Drag event coordinates are in screen space, so they are converted to grid client
            // space before hit-testing.
            Point clientPoint = dgvSelectedFields.PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo hit = dgvSelectedFields.HitTest(clientPoint.X, clientPoint.Y);
            int insertionIndex;
            // A drop that hits no row, such as the empty area below the last row, gives a negative
            // RowIndex and appends at the end.
            if (hit.RowIndex < 0)
            {
                insertionIndex = dgvSelectedFields.Rows.Count;
            }
            else
            {
                Rectangle rowBounds = dgvSelectedFields.GetRowDisplayRectangle(hit.RowIndex, true);
                // The display rectangle can come back with no height when the row is not shown, so
                // the row's own height is used to keep the midpoint test below meaningful.
                if (rowBounds.Height <= 0)
                {
                    rowBounds.Height = dgvSelectedFields.Rows[hit.RowIndex].Height;
                }

                // Dropping on the upper half of a row inserts before it and the lower half inserts
                // after it. For example, a row at index 3 with Top 60 and Height 20 gives index 3
                // for Y=65 and index 4 for Y=75.
                insertionIndex = clientPoint.Y > rowBounds.Top + rowBounds.Height / 2
                    ? hit.RowIndex + 1
                    : hit.RowIndex;
            }

            // Fields dragged from another list are added through AddFieldToSelected. In
            // single-field mode only the first dragged field is taken. A row dragged within this
            // grid carries its FieldRecord too, and is reordered below instead.
            var ownRow = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
            // ownRow is null when no grid row is being dragged, so ownRow?.DataGridView is also
            // null and field arrays from other lists still pass the check.
            if (e.Data.GetDataPresent(typeof(FieldRecord[])) && ownRow?.DataGridView != dgvSelectedFields)
            {
                foreach (var f in (FieldRecord[])e.Data.GetData(typeof(FieldRecord[])))
                {
                    AddFieldToSelected(f);
                    if (_singleFieldMode)
                    {
                        break;
                    }
                }

                // Copy tells the source that its fields stay where they are.
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(typeof(DataGridViewRow)))
            {
                DataGridViewRow dragged = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                if (dragged == null) return;

                //Reorder inside Selected Fields
                if (dragged.DataGridView == dgvSelectedFields)
                {
                    // The index is captured before removal, because the dragged row no longer has
                    // a valid position in the grid once it is removed.
                    int dragIndex = dragged.Index;
                    // A fresh row built from the dragged row's cell values and Tag is inserted in
                    // place of the dragged row object.
                    DataGridViewRow cloned = CloneSelectedFieldRow(dragged);

                    // Remove the original row so the dropped row stays in its new place.
                    dgvSelectedFields.Rows.RemoveAt(dragIndex);

                    // When the original row was above the intended insertion point,
                    // removing it shifts every row below up by one.
                    if (insertionIndex > dragIndex)
                    {
                        // Example: a row dragged from index 1 with insertion index 4 lands at
                        // index 3 once the four-row prefix has shrunk by one.
                        insertionIndex--;
                    }

                    // The two clamps keep Insert inside 0..Count even if the computed index drifts
                    // out of range.
                    if (insertionIndex > dgvSelectedFields.Rows.Count)
                    {
                        insertionIndex = dgvSelectedFields.Rows.Count;
                    }

                    if (insertionIndex < 0)
                    {
                        insertionIndex = 0;
                    }

                    dgvSelectedFields.Rows.Insert(insertionIndex, cloned);

                    dgvSelectedFields.ClearSelection();
                    if (insertionIndex >= 0 && insertionIndex < dgvSelectedFields.Rows.Count)
                    {
                        dgvSelectedFields.Rows[insertionIndex].Selected = true;
                    }

                    // Move is reported and the method returns, so the filters branch below is not
                    // evaluated for rows from this grid.
                    e.Effect = DragDropEffects.Move;
                    return;
                }

                //Move from Filters back into Selected Fields (optional convenience)
                if (dragged.DataGridView == dgvFilters)
                {
                    // Filter rows carry their FieldRecord in Tag as well. The record is added to
                    // the selected fields before the filter row is removed, and rows without a
                    // record are ignored.
                    FieldRecord f = dragged.Tag as FieldRecord;
                    if (f != null)
                    {
                        AddFieldToSelected(f);
                        RemoveFilterRow(dragged);
                        e.Effect = DragDropEffects.Move;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each cell's Value and the Tag explicitly, so the clone shows the same name and
        /// aggregation and carries the same FieldRecord as the source row.
        /// </summary>
        private DataGridViewRow CloneSelectedFieldRow(DataGridViewRow row)
        {
            DataGridViewRow clone = (DataGridViewRow)row.Clone();
            for (int i = 0; i < row.Cells.Count; i++)
            {
                clone.Cells[i].Value = row.Cells[i].Value;
            }

            clone.Tag = row.Tag;
            return clone;
        }

        /// <summary>
        /// Moves the row at index by offset, where -1 moves it up and +1 moves it down. If either
        /// index falls outside the grid, nothing happens; for example, index 0 with offset -1 gives
        /// newIndex -1 and the method returns.
        /// </summary>
        private void MoveSelectedItem(int index, int offset)
        {
            int newIndex = index + offset;
            if (index < 0 || newIndex < 0 || index >= dgvSelectedFields.Rows.Count || newIndex >= dgvSelectedFields.Rows.Count)
            {
                return;
            }

            // The row is cloned before it is removed, so its values and Tag survive the RemoveAt.
            DataGridViewRow movingRow = CloneSelectedFieldRow(dgvSelectedFields.Rows[index]);
            dgvSelectedFields.Rows.RemoveAt(index);
            dgvSelectedFields.Rows.Insert(newIndex, movingRow);

            dgvSelectedFields.ClearSelection();
            dgvSelectedFields.Rows[newIndex].Selected = true;
            // Focus returns to the grid so the moved row's selection is visible and keyboard use
            // can continue.
            dgvSelectedFields.Focus();
        }

        /// <summary>
        /// Double-clicking the Field cell starts a rename. The timer is stopped first, so the menu
        /// armed by the double-click's first click does not open on top of the editor.
        /// </summary>
        private void dgvSelectedFields_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            selectedFieldContextTimer?.Stop();

            if (e.RowIndex < 0 || e.ColumnIndex != SelectedFieldColumnIndex_Field)
            {
                return;
            }

            BeginRenameSelectedField(dgvSelectedFields.Rows[e.RowIndex]);
        }

        /// <summary>
        /// When editing starts, the cell is loaded with the bare alias, or the caption if there is
        /// no alias, rather than the painted pill text.
        /// </summary>
        private void dgvSelectedFields_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != SelectedFieldColumnIndex_Field)
            {
                return;
            }

            DataGridViewRow row = dgvSelectedFields.Rows[e.RowIndex];
            FieldRecord record = row.Tag as FieldRecord;
            if (record != null)
            {
                row.Cells[SelectedFieldColumnIndex_Field].Value = string.IsNullOrWhiteSpace(record.Alias)
                    ? record.FieldCaption
                    : record.Alias;
            }
        }

        /// <summary>
        /// Blank or whitespace input clears the alias and shows the caption again; anything else is
        /// trimmed and stored both on the record and in the cell. For example, "  Sales " becomes
        /// the alias "Sales".
        /// </summary>
        private void dgvSelectedFields_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != SelectedFieldColumnIndex_Field)
            {
                return;
            }

            DataGridViewRow row = dgvSelectedFields.Rows[e.RowIndex];
            FieldRecord record = row.Tag as FieldRecord;
            if (record != null)
            {
                string newAlias = row.Cells[SelectedFieldColumnIndex_Field].Value?.ToString();
                if (string.IsNullOrWhiteSpace(newAlias))
                {
                    record.Alias = null;
                    row.Cells[SelectedFieldColumnIndex_Field].Value = record.FieldCaption;
                }
                else
                {
                    record.Alias = newAlias.Trim();
                    row.Cells[SelectedFieldColumnIndex_Field].Value = record.Alias;
                }

                RefreshSelectedFieldRow(row);
            }
        }

        /// <summary>
        /// Only clicks on the Field cell are handled, and each one selects just that row. A left
        /// click arms the timer so the menu appears after a delay that a double-click can cancel,
        /// while a right click opens the menu at once.
        /// </summary>
        private void dgvSelectedFields_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != SelectedFieldColumnIndex_Field)
            {
                return;
            }

            dgvSelectedFields.ClearSelection();
            DataGridViewRow row = dgvSelectedFields.Rows[e.RowIndex];
            row.Selected = true;

            if (e.Button == MouseButtons.Left)
            {
                // Stopping before starting resets the interval, so a repeated click restarts the
                // wait instead of letting an earlier tick fire.
                selectedFieldContextTimer.Stop();
                selectedFieldContextRow = e.RowIndex;
                selectedFieldContextColumn = e.ColumnIndex;
                // The screen point is saved now because the timer tick has no mouse arguments. e.X
                // and e.Y are relative to the cell, so adding them to the cell's location gives a
                // point in grid space.
                selectedFieldContextScreenPoint = dgvSelectedFields.PointToScreen(dgvSelectedFields.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location + new Size(e.X, e.Y));
                selectedFieldContextTimer.Start();
            }
            else if (e.Button == MouseButtons.Right)
            {
                selectedFieldContextTimer.Stop();
                Point screenLocation = dgvSelectedFields.PointToScreen(dgvSelectedFields.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location + new Size(e.X, e.Y));
                ShowSelectedFieldContextMenu(row, screenLocation);
            }
        }

        /// <summary>
        /// Builds a new menu on every call for a row whose Tag is a FieldRecord. Each item's
        /// handler captures the row and acts on it only when clicked.
        /// </summary>
        private void ShowSelectedFieldContextMenu(DataGridViewRow row, Point screenLocation)
        {
            FieldRecord rec = row?.Tag as FieldRecord;
            if (rec == null) return;

            var menu = new ContextMenuStrip();

            var rename = new ToolStripMenuItem("Rename Field...");
            rename.Click += (s, ev) => BeginRenameSelectedField(row);
            menu.Items.Add(rename);

            bool needSeparator = false;

            // Move Up is offered only when the row is not first, and Move Down only when it is not
            // last. The separator is added only if at least one of them was added.
            if (row.Index > 0)
            {
                var moveUp = new ToolStripMenuItem("Move Up");
                // row.Index is read when the item is clicked, not when the menu is built, so the
                // move uses the row's position at that moment.
                moveUp.Click += (s, ev) => MoveSelectedItem(row.Index, -1);
                menu.Items.Add(moveUp);
                needSeparator = true;
            }

            if (row.Index < dgvSelectedFields.Rows.Count - 1)
            {
                var moveDown = new ToolStripMenuItem("Move Down");
                moveDown.Click += (s, ev) => MoveSelectedItem(row.Index, 1);
                menu.Items.Add(moveDown);
                needSeparator = true;
            }

            if (needSeparator)
            {
                menu.Items.Add(new ToolStripSeparator());
            }

            string currentAggregation = GetSelectedFieldAggregation(row);
            // The aggregation choices depend on the field's data type, with unknown types falling
            // back to a shared default list.
            string[] aggregationOptions = GetAggregationOptionsForDataType(rec.DataType);

            // Single-value queries get no "(None)" entry, so the menu only offers real
            // aggregations for them.
            if (_queryType != QueryType.SingleValue)
            {
                var noneItem = new ToolStripMenuItem("(None)") { Checked = string.IsNullOrWhiteSpace(currentAggregation) };
                noneItem.Click += (s, ev) => SetSelectedFieldAggregation(row, string.Empty);
                menu.Items.Add(noneItem);
            }

            foreach (string aggregation in aggregationOptions)
            {
                var aggItem = new ToolStripMenuItem(aggregation)
                {
                    Checked = string.Equals(currentAggregation, aggregation, StringComparison.OrdinalIgnoreCase)
                };
                // Each item checks itself when its text matches the current aggregation, ignoring
                // case, and choosing it writes that exact option text into the row.
                aggItem.Click += (s, ev) => SetSelectedFieldAggregation(row, aggregation);
                menu.Items.Add(aggItem);
            }

            menu.Items.Add(new ToolStripSeparator());

            var remove = new ToolStripMenuItem("Remove");
            remove.Click += (s, ev) => RemoveSelectedFieldRow(row, true);
            menu.Items.Add(remove);

            // The previous menu is disposed and replaced, so _rowContextMenu only ever keeps the
            // latest menu.
            _rowContextMenu?.Dispose();
            _rowContextMenu = menu;
            // Show with a control expects that control's client coordinates, so the saved screen
            // point is converted back.
            Point gridLocation = dgvSelectedFields.PointToClient(screenLocation);
            menu.Show(dgvSelectedFields, gridLocation);
        }

        /// <summary>
        /// Runs once per armed left click, because Stop makes the tick one-shot. The stored row
        /// index is checked against the current row count, since rows may have been removed during
        /// the delay.
        /// </summary>
        private void SelectedFieldContextTimer_Tick(object sender, EventArgs e)
        {
            selectedFieldContextTimer.Stop();

            if (selectedFieldContextRow >= 0 &&
                selectedFieldContextColumn == SelectedFieldColumnIndex_Field &&
                selectedFieldContextRow < dgvSelectedFields.Rows.Count)
            {
                DataGridViewRow row = dgvSelectedFields.Rows[selectedFieldContextRow];
                ShowSelectedFieldContextMenu(row, selectedFieldContextScreenPoint);
            }

            // Resetting to -1 makes any stray later tick do nothing until a new left click arms it
            // again.
            selectedFieldContextRow = -1;
            selectedFieldContextColumn = -1;
        }

        /// <summary>
        /// Making the Field cell current and calling BeginEdit with selectAll opens the editor with
        /// its text selected. CellBeginEdit then swaps in the alias or caption.
        /// </summary>
        private void BeginRenameSelectedField(DataGridViewRow row)
        {
            if (row == null)
            {
                return;
            }

            dgvSelectedFields.CurrentCell = row.Cells[SelectedFieldColumnIndex_Field];
            dgvSelectedFields.BeginEdit(selectAll: true);
        }

        /// <summary>
        /// Null or whitespace is stored as an empty string, which means no aggregation. Validation
        /// runs again afterwards because single-value queries depend on the aggregation.
        /// </summary>
        private void SetSelectedFieldAggregation(DataGridViewRow row, string aggregation)
        {
            if (row == null)
            {
                return;
            }

            string normalized = string.IsNullOrWhiteSpace(aggregation) ? string.Empty : aggregation.Trim();
            row.Cells[SelectedFieldColumnIndex_Aggregation].Value = normalized;
            RefreshSelectedFieldRow(row);
            ValidateContinueButtonEnabled();
        }

        /// <summary>
        /// A null row or an empty cell both yield an empty string, never null.
        /// </summary>
        private string GetSelectedFieldAggregation(DataGridViewRow row)
        {
            return row?.Cells[SelectedFieldColumnIndex_Aggregation].Value?.ToString()?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// A null or blank type is looked up as "UNKNOWN", and a type missing from the table also
        /// falls back to the "UNKNOWN" entry, so that entry must exist or the indexer throws.
        /// </summary>
        private static string[] GetAggregationOptionsForDataType(string dataType)
        {
            if (string.IsNullOrWhiteSpace(dataType))
            {
                dataType = "UNKNOWN";
            }

            if (AggregationOptionsByDataType.TryGetValue(dataType, out string[] options))
            {
                return options;
            }

            return AggregationOptionsByDataType["UNKNOWN"];
        }

        /// <summary>
        /// Paints the Field cell as a pill showing the name with the aggregation in parentheses,
        /// for example "Sales (SUM)". A single-value query with no aggregation shows "Sales (Pick
        /// an Aggregation)" instead.
        /// </summary>
        private void dgvSelectedFields_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != SelectedFieldColumnIndex_Field) return;

            // If the cell is in edit mode, let the editor draw itself (do not custom paint).
            if (dgvSelectedFields.Rows[e.RowIndex].Cells[e.ColumnIndex].IsInEditMode) return;

            // Setting Handled stops the default painting of the cell text. The background is
            // painted first so selection colours still show under the pill.
            e.Handled = true;
            e.PaintBackground(e.CellBounds, true);

            DataGridViewRow row = dgvSelectedFields.Rows[e.RowIndex];
            FieldRecord f = row.Tag as FieldRecord;

            // The cell value is used first, and the record's caption is the fallback when the cell
            // is blank.
            string text = row.Cells[SelectedFieldColumnIndex_Field].Value?.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                text = f?.FieldCaption ?? string.Empty;
            }

            string aggregation = GetSelectedFieldAggregation(row);
            string display;
            if (string.IsNullOrWhiteSpace(aggregation))
            {
                display = text;
                if (_queryType == QueryType.SingleValue)
                {
                    display = string.IsNullOrWhiteSpace(text)
                        ? "Pick an Aggregation"
                        : text + " (Pick an Aggregation)";
                }
            }
            else
            {
                display = string.IsNullOrWhiteSpace(text) ? aggregation : text + " (" + aggregation + ")";
            }

            DrawPill(e.Graphics, e.CellBounds, display, e.CellStyle, row.Selected);
        }

        /// <summary>
        /// Paints a filter's Field cell as a pill showing the alias or caption, then a colon and
        /// the filter summary. An unconfigured filter reads like "Region: Edit Filter".
        /// </summary>
        private void dgvFilters_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != FilterColumnIndex_Field) return;

            // If the cell is in edit mode, let the editor draw itself (do not custom paint).
            if (dgvFilters.Rows[e.RowIndex].Cells[e.ColumnIndex].IsInEditMode) return;

            e.Handled = true;
            e.PaintBackground(e.CellBounds, true);

            DataGridViewRow row = dgvFilters.Rows[e.RowIndex];
            FieldRecord f = row.Tag as FieldRecord;

            string text = f?.Alias;
            if (string.IsNullOrWhiteSpace(text))
            {
                text = f?.FieldCaption ?? string.Empty;
            }

            string summary = row.Cells[FilterColumnIndex_Values].Value?.ToString();
            if (string.IsNullOrWhiteSpace(summary))
            {
                summary = "Edit Filter";
            }

            string display = string.IsNullOrWhiteSpace(text) ? summary : text + ": " + summary;
            DrawPill(e.Graphics, e.CellBounds, display, e.CellStyle, row.Selected);
        }

        /// <summary>
        /// Continue is enabled only when the license rules allow the action and there is at least
        /// one selected field plus a non-empty, valid name. Single-value queries also need an
        /// aggregation and a target cell.
        /// </summary>
        private void ValidateContinueButtonEnabled()
        {
            ValidateQueryNameInput();

            if (_licenseCapabilities != null)
            {
                // A new query, which has no editing id, needs AllowNewQueries, while editing an
                // existing one needs AllowManageEdits.
                bool actionAllowed = string.IsNullOrWhiteSpace(_editingQueryId)
                    ? _licenseCapabilities.AllowNewQueries
                    : _licenseCapabilities.AllowManageEdits;

                // When _licenseCapabilities is null the whole license check is skipped. Otherwise,
                // any failing condition disables Continue before the field checks run.
                if ((_licenseCapabilities.RestrictToOwnedQueries && !IsOwnedByCurrentMachine(_loadedDefinition))
                    || _licenseReadOnly
                    || !actionAllowed)
                {
                    btnContinue.Enabled = false;
                    return;
                }
            }

            bool hasSelectedFields = GetSelectedFieldRows().Any();
            bool hasName = !string.IsNullOrWhiteSpace(GetFullQueryName());
            bool validName = IsQueryNameValid(GetFullQueryName());
            bool hasSingleValueAggregation = _queryType != QueryType.SingleValue || HasSingleValueAggregationSelected();
            bool hasSingleValueCell = _queryType != QueryType.SingleValue
                || !string.IsNullOrWhiteSpace(txtSingleValueCell.Text?.Trim());
            btnContinue.Enabled = hasSelectedFields && hasName && validName && hasSingleValueAggregation && hasSingleValueCell;
        }

        /// <summary>
        /// Only a non-blank invalid name turns the box MistyRose. A blank name keeps the normal
        /// colour and is caught by the Continue check instead.
        /// </summary>
        private void ValidateQueryNameInput()
        {
            string name = txtQueryName.Text;
            if (string.IsNullOrWhiteSpace(name) || IsQueryNameValid(name))
            {
                txtQueryName.BackColor = SystemColors.Window;
                return;
            }

            txtQueryName.BackColor = Color.MistyRose;
        }

        /// <summary>
        /// A blank name counts as valid and gets a null message. A name fails if it is longer than
        /// MaxQueryNameLength or holds any character outside AllowedQueryNameCharacterSet; length
        /// is checked first, and the first bad character stops the scan.
        /// </summary>
        internal static bool TryValidateQueryName(string name, out string message)
        {
            message = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                return true;
            }

            if (name.Length > MaxQueryNameLength)
            {
                message = string.Format("Query names must be {0} characters or fewer.", MaxQueryNameLength);
                return false;
            }

            foreach (char c in name)
            {
                if (!AllowedQueryNameCharacterSet.Contains(c))
                {
                    message = "Query names can only contain these characters:\n" +
                                    "!@#$%&*()_+1234567890-=[]{}|,<>1234567890 " +
                                    "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    return false;
                }
            }

            return true;
        }

        internal static bool IsQueryNameValid(string name)
        {
            return TryValidateQueryName(name, out _);
        }

        /// <summary>
        /// Builds a definition from the current UI. The editing id is kept when one is given, and a
        /// new GUID in "D" format is used otherwise. Refresh-on-open takes the checkbox value
        /// unless capabilities exist and do not allow it, in which case it is false.
        /// </summary>
        private QueryDefinition BuildQueryDefinitionFromUI(string editingQueryId)
        {
            var def = new QueryDefinition
            {
                Id = string.IsNullOrWhiteSpace(editingQueryId) ? Guid.NewGuid().ToString("D") : editingQueryId,
                QueryName = GetFullQueryName(),
                DataSourceLuid = datasourceLuid,
                AggregateResults = chkAggResults.Checked,
                RefreshOnOpen = _licenseCapabilities == null || _licenseCapabilities.AllowRefreshOnOpen
                    ? chkRefreshOnOpen.Checked
                    : false,
                AddToDataModel = chkAddToDataModel.Checked,
                LoadTo = _queryType == QueryType.SingleValue ? PowerQuery.LoadToOption.Table : GetLoadToFromUI(),
                SingleFieldMode = _singleFieldMode,
                QueryType = _queryType,
                SingleValueWorksheetName = _singleValueWorksheetName,
                SingleValueCellAddress = _singleValueCellAddress,
                TableauCloudPod = CredentialStore.GetSecret("tabweaver.tableau.cloudpod") ?? "",
                TableauSiteName = CredentialStore.GetSecret("tabweaver.tableau.sitename") ?? "",
                TableauSiteAddress = CredentialStore.GetSecret("tabweaver.tableau.siteaddress") ?? "",
                TableauRSAPIVersion = Properties.Settings.Default.tRSAPIVer ?? "",
                TableauVQAPIVersion = Properties.Settings.Default.tVQAPIVer ?? "",
                AuthSiteId = AuthContext.SiteId ?? ""
            };

            // The machine fingerprint is fetched once and cached in the field, which
            // ListAllQueries_FromXml also uses.
            if (_machineFingerprint == null)
            {
                _machineFingerprint = LicenseManager.GetMachineFingerprint();
            }

            LicenseStatus currentLicense = LicenseManager.GetCachedStatus();
            def.MachineFingerprint = _machineFingerprint;
            def.SavedWithLicenseType = currentLicense?.LicenseType;
            def.CreatorMachineFingerprint = _machineFingerprint;
            // The creator license type falls back to "Free" when there is no cached license
            // status.
            def.CreatorLicenseType = currentLicense?.LicenseType ?? def.CreatorLicenseType ?? "Free";
            def.CreatorLicenseLastValidatedUtc = currentLicense?.LastValidatedUtc;

            //Populate the values in the def
            int fieldOrder = 0;
            // fieldOrder only counts rows that have a FieldRecord, so saved fields are numbered 0,
            // 1, 2 and so on in grid order with no gaps.
            foreach (DataGridViewRow row in GetSelectedFieldRows())
            {
                FieldRecord rec = row.Tag as FieldRecord;
                if (rec != null){
                    string function = row.Cells[SelectedFieldColumnIndex_Aggregation].Value?.ToString();
                    // A blank aggregation cell is saved as an empty function string rather than
                    // null.
                    function = string.IsNullOrWhiteSpace(function) ? string.Empty : function.Trim();
                    var sf = new QueryField
                    {
                        fieldCaption = rec.FieldCaption,
                        fieldAlias = string.IsNullOrWhiteSpace(rec.Alias) ? null : rec.Alias,
                        function = function ?? string.Empty
                    };
                    sf.meta["DataType"] = string.IsNullOrWhiteSpace(rec.DataType) ? null : rec.DataType;
                    sf.meta["FieldName"] = string.IsNullOrWhiteSpace(rec.FieldName) ? null : rec.FieldName;   
                    sf.meta["FieldOrder"] = fieldOrder++; // keep exact selected-field ordering through save/load and reload-from-Tableau merge.
                    def.SelectedFields.Add(sf);
                }
            }

            foreach (DataGridViewRow row in GetFilterRows())
            {
                FieldRecord rec = row.Tag as FieldRecord;
                if (rec != null)
                {
                    // The summary column is blank until the user configures this filter.
                    // Such a filter carries no real intent yet and must not be
                    // persisted as an empty/default filter.
                    string summary = row.Cells[FilterColumnIndex_Values].Value?.ToString()?.Trim();
                    if (string.IsNullOrEmpty(summary))
                    {
                        continue;
                    }

                    // The type text decides which FieldRecord properties are copied below. Any
                    // other type produces a filter that carries only its field caption and meta.
                    string type = row.Cells[FilterColumnIndex_Type].Value?.ToString() ?? string.Empty;
                    var qf = new QueryFilter 
                    { 
                        filterType = type   //"Match", "List", "Top/Bottom N", "Quantitative - Numerical", "Quantitative - Date", "Relative Date"
                    }; 
                    qf.field["fieldCaption"] = rec.FieldCaption;
                    qf.meta["DataType"] = string.IsNullOrWhiteSpace(rec.DataType) ? null : rec.DataType;
                    qf.meta["FieldName"] = string.IsNullOrWhiteSpace(rec.FieldName) ? null : rec.FieldName;

                    switch (type)
                    {
                        case "List":
                            // List values are converted according to the field's data type.
                            qf.values = ConvertListValuesByDataType(rec.DataType, rec.FilterListSelected);
                            // exclude is set only when the record has a value, so otherwise it
                            // keeps the QueryFilter default.
                            if (rec.FilterListExclude.HasValue) qf.exclude = rec.FilterListExclude.Value;
                            break;

                        case "Match":
                            qf.startsWith = string.IsNullOrWhiteSpace(rec.FilterMatchStartsWith) ? null : rec.FilterMatchStartsWith;
                            qf.endsWith = string.IsNullOrWhiteSpace(rec.FilterMatchEndsWith) ? null : rec.FilterMatchEndsWith;
                            qf.contains = string.IsNullOrWhiteSpace(rec.FilterMatchContains) ? null : rec.FilterMatchContains;
                            if (rec.FilterMatchExclude.HasValue) qf.exclude = rec.FilterMatchExclude.Value;
                            break;

                        case "Quantitative - Numerical":
                            qf.field["function"] = rec.FilterQNAggregation;
                            // Prefer floating-point parsing; fall back to integer parsing
                            if (!string.IsNullOrWhiteSpace(rec.FilterQMin))
                            {
                                // Parsing uses the invariant culture with thousands separators
                                // allowed, so "1,234.5" becomes 1234.5. Text that does not parse
                                // leaves min unset.
                                if (double.TryParse(rec.FilterQMin, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double minN))
                                    qf.min = minN;
                                else if (int.TryParse(rec.FilterQMin, NumberStyles.Integer, CultureInfo.InvariantCulture, out int minI))
                                    qf.min = minI;
                            }
                            if (!string.IsNullOrWhiteSpace(rec.FilterQMax))
                            {
                                if (double.TryParse(rec.FilterQMax, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double maxN))
                                    qf.max = maxN;
                                else if (int.TryParse(rec.FilterQMax, NumberStyles.Integer, CultureInfo.InvariantCulture, out int maxI))
                                    qf.max = maxI;
                            }
                            qf.quantitativeFilterType = string.IsNullOrWhiteSpace(rec.FilterQType) ? null : rec.FilterQType;
                            if (rec.FilterQIncludeNulls.HasValue) qf.includeNulls = rec.FilterQIncludeNulls.Value;
                            break;

                        case "Quantitative - Date":
                            // Date bounds are passed on as the stored strings without any parsing.
                            qf.minDate = string.IsNullOrWhiteSpace(rec.FilterQMin) ? null : rec.FilterQMin;
                            qf.maxDate = string.IsNullOrWhiteSpace(rec.FilterQMax) ? null : rec.FilterQMax;
                            qf.quantitativeFilterType = string.IsNullOrWhiteSpace(rec.FilterQType) ? null : rec.FilterQType;
                            if (rec.FilterQIncludeNulls.HasValue) qf.includeNulls = rec.FilterQIncludeNulls.Value;
                            break;

                        case "Relative Date":
                            qf.periodType = string.IsNullOrWhiteSpace(rec.FilterRelPeriodType) ? null : rec.FilterRelPeriodType;
                            qf.dateRangeType = string.IsNullOrWhiteSpace(rec.FilterRelDateRangeType) ? null : rec.FilterRelDateRangeType;

                            // rangeN is copied as is, whether or not it has a value.
                            qf.rangeN = rec.FilterRelRange;

                            // anchorDate in the filter must be YYYY-MM-DD
                            if (!string.IsNullOrWhiteSpace(rec.FilterRelAnchorDate))
                            {
                                // accept whatever original string was stored but normalise to yyyy-MM-dd if possible
                                if (DateTime.TryParse(rec.FilterRelAnchorDate, out DateTime ad))
                                    qf.anchorDate = ad.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                                else
                                    qf.anchorDate = rec.FilterRelAnchorDate; // fallback, write the original text so it round trips
                            }
                            else
                            {
                                qf.anchorDate = null;
                            }

                            if (rec.FilterRelIncludeNulls.HasValue) qf.includeNulls = rec.FilterRelIncludeNulls.Value;
                            break;

                        case "Top/Bottom N":
                            // Blank measure-field and aggregation values become null in the
                            // fieldToMeasure map.
                            qf.fieldToMeasure["fieldCaption"] = string.IsNullOrWhiteSpace(rec.FilterTBFieldToMeasure) ? null : rec.FilterTBFieldToMeasure;
                            qf.fieldToMeasure["function"] = string.IsNullOrWhiteSpace(rec.FilterTBAggregation) ? null : rec.FilterTBAggregation;
                            qf.howMany = rec.FilterTBHowMany;
                            qf.direction = string.IsNullOrWhiteSpace(rec.FilterTBDirection) ? null : rec.FilterTBDirection;
                            break;
                    }

                    def.Filters.Add(qf);
                }
            }
            return def;
        }

        /// <summary>
        /// Reads each child of the queries node whose name is "Query". The JSON comes from the
        /// node's Json child, or from the node's own text if that child is empty. It is decoded and
        /// deserialized, entries the license rules hide or that fail to parse are skipped, and the
        /// list is sorted by name ignoring case.
        /// </summary>
        private List<QueryDefinition> ListAllQueries_FromXml()
        {
            var list = new List<QueryDefinition>();

            CustomXMLPart cfg = WorkbookConfigXml.GetOrCreateConfigPart();
            CustomXMLNode queriesNode = WorkbookConfigXml.EnsureQueriesNode(cfg);
            if (queriesNode == null)
            {
                return list;
            }

            LicenseCapabilities capabilities = LicenseManager.GetCachedCapabilities();
            if (_machineFingerprint == null)
            {
                _machineFingerprint = LicenseManager.GetMachineFingerprint();
            }

            CustomXMLNodes nodes = queriesNode.ChildNodes;
            // Office CustomXMLNodes collections are 1-based, so the loop runs from 1 through
            // Count.
            for (int i = 1; i <= nodes.Count; i++)
            {
                CustomXMLNode n = nodes[i];
                if (!string.Equals(n.BaseName, "Query", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string json = null;
                CustomXMLNode jsonNode = WorkbookConfigXml.GetDirectChildElement(n, "Json");
                if (!string.IsNullOrWhiteSpace(jsonNode?.Text))
                {
                    json = jsonNode.Text;
                }

                if (string.IsNullOrWhiteSpace(json))
                {
                    json = n.Text;
                }

                // The stored text is decoded before deserialization, whichever of the two sources
                // it came from.
                json = WorkbookConfigXml.DecodeStoredJson(json);

                if (!string.IsNullOrWhiteSpace(json))
                {
                    try
                    {
                        var def = JsonConvert.DeserializeObject<QueryDefinition>(json);
                        QueryLicenseUtility.NormalizeMetadata(def);

                        // A definition is listed only if it deserialized and the license rules,
                        // applied with the cached capabilities and this machine's fingerprint, do
                        // not hide it.
                        if (def != null && !QueryLicenseUtility.ShouldHideFromList(def, capabilities, _machineFingerprint))
                        {
                            list.Add(def);
                        }
                    }
                    catch
                    {
                        // skip this bad item
                    }
                }
            }

            // Sort by name
            list.Sort((a, b) => string.Compare(a.QueryName ?? "", b.QueryName ?? "", StringComparison.OrdinalIgnoreCase));
            // Null names sort as empty strings, so unnamed queries come first.
            return list;
        }
    }
}
