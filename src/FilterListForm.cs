using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TabWeaver
{
    public partial class FilterListForm : Form
    {
        // ==== Modeless embed mode ====
        private readonly bool _embedMode;

        // Helper properties for modeless embed usage
        public bool Exclude { get; private set; } = false;

        /// <summary>
        /// Called by the task pane to seed current selections/exclude state.
        /// </summary>
        public void PreselectValues(List<string> preselected, bool? excludeFlag)
        {
            // Keep caller’s reference semantics; if you prefer to copy, use new List<string>(preselected)
            SelectedValues = preselected ?? new List<string>();
            // ToList copies the list, so PopulateList keeps ticking the seeded values even if
            // SelectedValues is later replaced.
            previouslySelectedValues = SelectedValues.ToList();
            Exclude = excludeFlag ?? false;
            chkExclude.Checked = Exclude;
        }

        // Local state
        private readonly int httpTimeoutSec = 1;
        /// <summary>
        /// Used both as the TOP howMany and as the threshold for the "first 500" label. The label
        /// text is fixed in the designer, so change both together.
        /// </summary>
        private readonly int filterListMaxItemCount = 500;

        private readonly string datasourceLuid;
        private readonly string fieldCaption;

        // Current selections (modal uses this; embed calls PreselectValues + ApplySelectionsFromUI)
        public List<string> SelectedValues { get; private set; } = new List<string>();

        private List<string> allValues = new List<string>();
        /// <summary>
        /// PopulateList sets each item's Checked state from this list every time it rebuilds,
        /// including on every search.
        /// </summary>
        private List<string> previouslySelectedValues;
        private readonly bool? previousExclude;

        private int originalItemCt = 0;
        private bool _chkIsUpdating = false;

        // ==== Single ctor that supports both modes ====
        public FilterListForm(string datasourceLuid,
                              string fieldCaption,
                              List<string> preselected = null,
                              bool? exclude = null,
                              bool embedMode = false)
        {
            InitializeComponent();

            _embedMode = embedMode;
            this.datasourceLuid = datasourceLuid;
            this.fieldCaption = fieldCaption;

            previouslySelectedValues = preselected ?? new List<string>();
            previousExclude = exclude;

            lblFilterFieldName.Text = fieldCaption;

            // Hook events (do once)
            lvListFilterFields.ItemChecked += lvListFilterFields_ItemChecked;
            // The value query starts on first Load in both modes.
            this.Load += FilterListForm_Load;
            txtSearch.TextChanged += txtSearch_TextChanged;
            chkSelectAll.CheckedChanged += chkSelectAll_CheckedChanged;

            // Seed current state if provided by caller
            this.Exclude = exclude ?? false;
            chkExclude.Checked = this.Exclude;

            // In embed mode the caller reads the result through ApplySelectionsFromUI,
            // SelectedValues and Exclude.
            if (_embedMode)
            {
                // In the task pane, parent owns Save/Cancel. Hide them.
                btnSave.Visible = false;
                btnCancel.Visible = false;
            }
            else
            {
                // Modal wiring for Save/Cancel
                btnSave.Click += btnSave_Click;
                // Setting DialogResult on a modal form closes it.
                btnCancel.Click += (s, e) =>
                {
                    DialogResult = DialogResult.Cancel;
                };
            }
        }

        private async void FilterListForm_Load(object sender, EventArgs e)
        {
            // LoadValuesAsync catches its own exceptions, so none escape this async void handler.
            await LoadValuesAsync(); // async void so you can await
        }

        /// <summary>
        /// Each timeout retries the whole load, including sign-in, until retryCount reaches 3. That
        /// is four attempts in all, and with the 1-second timeout the user waits about 4 seconds
        /// before the message.
        /// </summary>
        private async Task LoadValuesAsync(int retryCount = 0)
        {
            try
            {
                // Ensure auth (pass null,null so AuthorizationService uses saved secrets)
                var auth = await AuthorizationService.EnsureSignedInAsync(null, null);
                // Returning here still runs the finally block, which clears the wait cursor.
                if (auth == null || !auth.Success)
                {
                    MessageBox.Show(
                        "Failed to sign in before loading filter values. Please verify your credentials and try again.\n\n" +
                        auth?.ErrorMessage,
                        "TabWeaver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }


                // Busy cursor
                if (this.InvokeRequired)
                    this.BeginInvoke((MethodInvoker)(() => Application.UseWaitCursor = true));
                else
                    Application.UseWaitCursor = true;

                using (var client = new HttpClient())
                {
                    // When this timeout expires, the call throws TaskCanceledException, which is
                    // the retry path below.
                    client.Timeout = TimeSpan.FromSeconds(httpTimeoutSec);
                    client.DefaultRequestHeaders.Add("X-Tableau-Auth", AuthContext.AuthToken);

                    var queryPayload = new
                    {
                        datasource = new
                        {
                            datasourceLuid = datasourceLuid
                        },
                        query = new
                        {
                            fields = new[] { new {
                fieldCaption = fieldCaption,
                sortPriority = 1,
                sortDirection = "ASC" } },
                            filters = new[] { new {
                // Keeps at most howMany values, ranked by MIN of the same field, on top of the
                // ascending sort above.
                field = new { fieldCaption = fieldCaption },
                filterType = "TOP",
                howMany = filterListMaxItemCount,
                fieldToMeasure = new { fieldCaption = fieldCaption, function = "MIN" },
                direction = "BOTTOM"
            } }
                        },
                        options = new
                        {
                            returnFormat = "ARRAYS"
                        }
                    };

                    var jsonOptions = new JsonSerializerOptions { WriteIndented = false };
                    var content = new StringContent(JsonSerializer.Serialize(queryPayload, jsonOptions), Encoding.UTF8, "application/json");

                    var queryApiUrl = $"https://{CredentialStore.GetSecret("tabweaver.tableau.cloudpod")}.online.tableau.com/api/{Properties.Settings.Default.tVQAPIVer}/vizql-data-service/query-datasource";

                    var response = await client.PostAsync(queryApiUrl, content);

                    if (!response.IsSuccessStatusCode)
                    {
                        // The response body is shown as is, and the finally block still runs.
                        string err = await response.Content.ReadAsStringAsync();
                        MessageBox.Show("Failed to query field values:\n" + err,
                                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    string json = await response.Content.ReadAsStringAsync();
                    // Every cell of every row is flattened into one list. With one field per row,
                    // {"data":[["A"],["B"]]} gives ["A","B"].
                    allValues = GetStringListFromJson(json);

                    // Snapshot the list and called inside Invoke to avoid capturing outer var
                    var localValues = allValues.ToList();

                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke((MethodInvoker)(() =>
                        {
                            // originalItemCt keeps the full unfiltered count. PopulateList ticks
                            // Select All only when the checked count equals it, so a filtered view
                            // seldom ticks it.
                            originalItemCt = localValues.Count;
                            // The server returns at most filterListMaxItemCount rows, so reaching
                            // it means the list may be cut off. A field with exactly 500 values
                            // also shows the label.
                            lblShowingFirstN.Visible = originalItemCt >= filterListMaxItemCount;
                            PopulateList(localValues); // pass the list explicitly
                        }));
                    }
                    else
                    {
                        originalItemCt = localValues.Count;
                        lblShowingFirstN.Visible = originalItemCt >= filterListMaxItemCount;
                        PopulateList(localValues);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                if (retryCount < 3)
                    await LoadValuesAsync(retryCount + 1);
                else
                    MessageBox.Show("The list took too long to load. Try again or use a different filter type.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error retrieving filter values:\n" + ex.Message);
            }
            finally
            {
                AdjustListColumnWidth();

                if (this.InvokeRequired)
                    this.BeginInvoke((MethodInvoker)(() => Application.UseWaitCursor = false));
                else
                    Application.UseWaitCursor = false;
            }
        }


        private void PopulateList(List<string> values)
        {
            // UI guard: ensure we’re on the UI thread
            if (lvListFilterFields.InvokeRequired)
            {
                // Invoke waits, so the list is filled before the caller continues.
                lvListFilterFields.Invoke((MethodInvoker)(() => PopulateList(values)));
                return;
            }

            lvListFilterFields.BeginUpdate();
            lvListFilterFields.Items.Clear();

            foreach (var val in values)
            {
                var item = new ListViewItem(val)
                {
                    Checked = previouslySelectedValues.Contains(val)
                };
                lvListFilterFields.Items.Add(item);
            }

            // Verify checked state only after items are in place. The flag keeps the Select All
            // handler from ticking or unticking the rows just listed.
            _chkIsUpdating = true;
            chkSelectAll.Checked =
                lvListFilterFields.Items.Count > 0 &&
                lvListFilterFields.CheckedItems.Count == originalItemCt;
            _chkIsUpdating = false;

            lvListFilterFields.EndUpdate();
            AdjustListColumnWidth();
        }

        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            RememberListedChecks();
            string pattern = txtSearch.Text.Trim().ToLower();
            // An empty pattern matches every value, so clearing the search restores the full list.
            // Null values never match.
            var filtered = allValues.Where(v => v?.ToLower().Contains(pattern) == true).ToList();
            PopulateList(filtered);
        }

        /// <summary>
        /// Takes the ticks of the rows listed now into previouslySelectedValues, which PopulateList
        /// ticks from, so a search or a save keeps them.
        /// </summary>
        private void RememberListedChecks()
        {
            foreach (ListViewItem item in lvListFilterFields.Items)
            {
                previouslySelectedValues.Remove(item.Text);
                if (item.Checked) previouslySelectedValues.Add(item.Text);
            }
        }

        private void lvListFilterFields_ItemChecked(object sender, EventArgs e)
        {
            // Select All and the item checks set each other. Without this flag, ticking Select All
            // would set each item, and each ItemChecked would set Select All again.
            if (_chkIsUpdating) return;
            try
            {
                _chkIsUpdating = true;
                // An empty list leaves Select All unticked.
                chkSelectAll.Checked =
                    lvListFilterFields.Items.Count > 0 &&
                    lvListFilterFields.CheckedItems.Count == lvListFilterFields.Items.Count;
            }
            finally
            {
                _chkIsUpdating = false;
            }
        }


        private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            if (_chkIsUpdating) return;
            try
            {
                _chkIsUpdating = true;
                bool isChecked = chkSelectAll.Checked;
                lvListFilterFields.BeginUpdate();
                // Only the items in the current, possibly filtered, view change.
                foreach (ListViewItem item in lvListFilterFields.Items)
                    item.Checked = isChecked;
                lvListFilterFields.EndUpdate();
            }
            finally
            {
                _chkIsUpdating = false;
            }
        }


        // ==== Modal Save handler ====
        private void btnSave_Click(object sender, EventArgs e)
        {
            ApplySelectionsFromUI();

            if (!_embedMode)
            {
                // Signal "OK" to the modal caller
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            // In embed mode, do nothing else here (no close, no DialogResult)
        }

        // ==== Embed mode: apply selections ====
        public void ApplySelectionsFromUI()
        {
            // The result is always a new list, never null, in the server's order. Values a search
            // hides keep the ticks they had when they were last listed.
            RememberListedChecks();
            if (previouslySelectedValues.Count == 0)
            {
                SelectedValues = new List<string>();
            }
            else
            {
                SelectedValues = allValues
                    .Where(v => previouslySelectedValues.Contains(v))
                    .ToList();
            }

            Exclude = chkExclude.Checked;

            // Do NOT close (embed mode), do not set DialogResult
        }

        /// <summary>
        /// Returns an empty list, never null, on blank input, on missing data, or on any parse
        /// error. Errors go only to the console.
        /// </summary>
        public static List<string> GetStringListFromJson(string jsonString)
        {
            if (string.IsNullOrWhiteSpace(jsonString))
                return new List<string>();

            try
            {
                // Deserialize the JSON into the wrapper class
                QueryDatasourceResponse wrapper = JsonSerializer.Deserialize<QueryDatasourceResponse>(jsonString);

                // Check for null or empty data
                if (wrapper?.data == null)
                    return new List<string>();

                // Flatten 2D array
                return wrapper.data
                    .SelectMany(innerList => innerList)
                    .Select(obj => obj?.ToString() ?? string.Empty)
                    .ToList();
            }
            catch (System.Text.Json.JsonException jsonEx)
            {
                Console.WriteLine("JSON deserialization error: " + jsonEx.Message);
                return new List<string>();
            }
            catch (Exception ex)
            {
                Console.WriteLine("An unexpected error occurred: " + ex.Message);
                return new List<string>();
            }
        }

        public List<string> GetSelectedValues()
        {
            return SelectedValues ?? new List<string>();
        }

        public bool GetExcludeState()
        {
            return Exclude;
        }

        private void AdjustListColumnWidth()
        {
            if (lvListFilterFields.InvokeRequired)
            {
                lvListFilterFields.Invoke((MethodInvoker)AdjustListColumnWidth);
                return;
            }
            if (lvListFilterFields.Columns.Count == 0) return;
            // The header is hidden, so the single column is stretched to fill the list width.
            lvListFilterFields.Columns[0].Width = lvListFilterFields.ClientSize.Width;
        }

        private void FilterListForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clears the wait cursor in case the form closes while a load is still running.
            Application.UseWaitCursor = false;
        }

        // ==== QueryDatasourceResponse wrapper ====
        public class QueryDatasourceResponse
        {
            /// <summary>
            /// Matches the "ARRAYS" return format: one inner list per row, one entry per field.
            /// </summary>
            public List<List<object>> data { get; set; } = new List<List<object>>();
        }

        private class QueryResponse
        {
            public List<string> data { get; set; }
        }
    }
}
