/*
 * Signs in, lists the data sources on the signed-in site and hands the chosen one to the query
 * builder, all as a task pane page. Load signs in with the credentials given to the constructor; a
 * failed sign-in replaces this page with the credentials page, and a successful one reads the list
 * through GetDataSourcesAsync with the token and site id that AuthContext holds. Each list item
 * keeps its data source id in Tag, and Continue reads it to build the next page. The query type is
 * carried unchanged to both follow-on pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace TabWeaver
{
    /// <summary>
    /// The page every new query starts on: signs in (with the given credentials, or with none,
    /// the saved ones), lists the site's data sources and opens the query builder on the chosen
    /// one. A failed sign-in opens SetCredentialsForm with the sign-in failed text.
    /// </summary>
    public class AuthorizationForm : Form, ITaskPanePage
    {
        /// <summary>
        /// Passed as given to EnsureSignedInAsync; they are never read again after Load.
        /// </summary>
        private readonly string _name;
        private readonly string _secret;
        private readonly QueryType _queryType;

        public AuthorizationForm(string name, string secret, QueryType queryType = QueryType.Table)
        {
            _name = name;
            _secret = secret;
            _queryType = queryType;
            InitializeComponent();
            Load += AuthorizationForm_Load;

            lvDataSources.SelectedIndexChanged += (s, e) =>
            {
                // MultiSelect is off, so this means exactly one row is selected.
                btnContinue.Enabled = lvDataSources.SelectedItems.Count == 1;
            };

            btnContinue.Click += (s, e) =>
            {
                if (lvDataSources.SelectedItems.Count != 1) return;
                string dataSourceLuid = (string)lvDataSources.SelectedItems[0].Tag;
                // The factory captures the id now, so the page built later keeps this data source
                // even if the selection changes.
                TaskPaneController.Instance?.NavigateTo(() => new QueryBuilderForm(dataSourceLuid, null, _queryType));
            };

            btnCancel.Click += (s, e) =>
            {
                TaskPaneController.Instance?.NavigateBack();
            };
        }

        private async void AuthorizationForm_Load(object sender, EventArgs e)
        {
            lblStatus.Text = "Signing in...";
            // Load can run inside the pane's Push; a sign-in that fails at once navigates only
            // after that Push has made this page the current one.
            await Task.Yield();
            var result = await AuthorizationService.EnsureSignedInAsync(_name, _secret);
            // The page may have been left and disposed while signing in; then nothing more is
            // done.
            if (IsDisposed) return;
            if (!result.Success)
            {
                TaskPaneController.Instance?.NavigateTo(() => new SetCredentialsForm(true, _queryType));
                return;
            }

            lblStatus.Text = "Loading data sources...";
            try
            {
                var dataSources = await GetDataSourcesAsync(AuthContext.AuthToken, AuthContext.SiteId);
                if (IsDisposed) return;

                // Redraw is held off while the list is rebuilt, and Clear makes a reload replace
                // the rows instead of appending to them.
                lvDataSources.BeginUpdate();
                lvDataSources.Items.Clear();
                foreach (var ds in dataSources)
                {
                    var item = new ListViewItem(ds.Name) { Tag = ds.Id };
                    item.SubItems.Add(ds.Project ?? string.Empty);
                    lvDataSources.Items.Add(item);
                }
                lvDataSources.EndUpdate();
                lblStatus.Text = "Select a data source:";
            }
            catch (Exception ex)
            {
                // Any failure, including the HttpRequestException raised for a non-success
                // response, is shown here and the list is left as it was.
                lblStatus.Text = "Unable to load data sources: " + ex.Message;
            }
        }

        /// <summary>
        /// One row of the API's data source list; Id is what ends up in the list item's Tag.
        /// </summary>
        internal sealed class DataSourceInfo
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Project { get; set; }
        }

        /// <summary>
        /// Reads every page of the site's data source list from the REST API, sorted by name.
        /// </summary>
        internal static async Task<List<DataSourceInfo>> GetDataSourcesAsync(string token, string siteId)
        {
            var list = new List<DataSourceInfo>();
            string pod = AuthorizationService.CurrentPod();
            using (var client = new HttpClient())
            {
                // Headers set once on the client go with every page request.
                client.DefaultRequestHeaders.Add("X-Tableau-Auth", token);
                client.DefaultRequestHeaders.Add("Accept", "application/json");

                int pageNumber = 1;
                while (true)
                {
                    // With 2500 data sources, pages 1, 2 and 3 return 1000, 1000 and 500 rows;
                    // after page 3 the count of 2500 reaches totalAvailable and the loop stops.
                    var url = AuthorizationService.RestUrl(pod, $"sites/{siteId}/datasources?pageSize=1000&pageNumber={pageNumber}");
                    var response = await client.GetAsync(url);
                    // The body is read before the status check so that an error carries the
                    // server's text, as in "(401) ...".
                    string json = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"({(int)response.StatusCode}) {json}");

                    var doc = JObject.Parse(json);
                    // A response with no data source array counts as an empty page, which ends the
                    // loop.
                    var page = doc["datasources"]?["datasource"] as JArray ?? new JArray();
                    foreach (var ds in page)
                    {
                        list.Add(new DataSourceInfo
                        {
                            Id = (string)ds["id"],
                            Name = (string)ds["name"],
                            Project = (string)ds["project"]?["name"]
                        });
                    }

                    // When totalAvailable is absent the total falls back to the rows read so far,
                    // so the loop stops after the first page.
                    int total = (int?)doc["pagination"]?["totalAvailable"] ?? list.Count;
                    // The empty-page test also ends the loop when the server reports a larger
                    // total than it actually returns.
                    if (page.Count == 0 || list.Count >= total) break;
                    pageNumber++;
                }
            }
            // Sorting happens once, after every page is in, ignoring case under the current
            // culture.
            return list.OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        public string PaneTitle => "Select Data Source";
        public bool ShowBackButton => true;
        public void OnNavigatedTo() { }
        public void OnNavigatedFrom() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private Label lblStatus;
        private ListView lvDataSources;
        private ColumnHeader colName;
        private ColumnHeader colProject;
        private Button btnCancel;
        private Button btnContinue;

        private void InitializeComponent()
        {
            lblStatus = new Label();
            lvDataSources = new ListView();
            colName = new ColumnHeader();
            colProject = new ColumnHeader();
            btnCancel = new Button();
            btnContinue = new Button();
            SuspendLayout();
            // 
            // lblStatus
            // 
            lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblStatus.Font = new Font("Open Sans SemiBold", 9.900001F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblStatus.Location = new Point(0, 0);
            lblStatus.Margin = new Padding(0);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(334, 40);
            lblStatus.TabIndex = 0;
            // 
            // lvDataSources
            // 
            lvDataSources.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lvDataSources.Columns.AddRange(new ColumnHeader[] { colName, colProject });
            lvDataSources.Font = new Font("Open Sans", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lvDataSources.FullRowSelect = true;
            lvDataSources.HideSelection = false;
            lvDataSources.Location = new Point(0, 44);
            lvDataSources.Margin = new Padding(8, 7, 8, 7);
            lvDataSources.MultiSelect = false;
            lvDataSources.Name = "lvDataSources";
            lvDataSources.Size = new Size(334, 480);
            lvDataSources.TabIndex = 1;
            lvDataSources.UseCompatibleStateImageBehavior = false;
            lvDataSources.View = View.Details;
            // 
            // colName
            // 
            colName.Text = "Data Source";
            colName.Width = 200;
            // 
            // colProject
            // 
            colProject.Text = "Project";
            colProject.Width = 110;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnCancel.BackColor = SystemColors.ControlDarkDark;
            btnCancel.Cursor = Cursors.Hand;
            btnCancel.FlatStyle = FlatStyle.System;
            btnCancel.Font = new Font("SimSun", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnCancel.ForeColor = SystemColors.HighlightText;
            btnCancel.Location = new Point(0, 721);
            btnCancel.Margin = new Padding(8, 7, 8, 7);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(70, 30);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "<";
            btnCancel.UseVisualStyleBackColor = false;
            // 
            // btnContinue
            // 
            btnContinue.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnContinue.BackColor = SystemColors.MenuHighlight;
            btnContinue.Cursor = Cursors.Hand;
            btnContinue.Enabled = false;
            btnContinue.FlatStyle = FlatStyle.System;
            btnContinue.Font = new Font("Open Sans", 9.900001F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnContinue.ForeColor = SystemColors.HighlightText;
            btnContinue.Location = new Point(264, 721);
            btnContinue.Margin = new Padding(8, 7, 8, 7);
            btnContinue.Name = "btnContinue";
            btnContinue.Size = new Size(70, 30);
            btnContinue.TabIndex = 2;
            btnContinue.Text = "Continue";
            btnContinue.UseVisualStyleBackColor = false;
            // 
            // AuthorizationForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(334, 751);
            Controls.Add(btnCancel);
            Controls.Add(btnContinue);
            Controls.Add(lvDataSources);
            Controls.Add(lblStatus);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(8, 7, 8, 7);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AuthorizationForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Select a Tableau Data Source";
            ResumeLayout(false);
        }

        #endregion
    }
}
