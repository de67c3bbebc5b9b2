/*
 * Shows the assembly version, the licence status and key, and the update-on-startup setting,
 * whether it is opened as a dialog or hosted as a pane page. On load it fills the fields from
 * stored values, shows the cached status at once and then replaces it with whatever
 * LicenseManager.EnsureStatusAsync returns. Activating saves the typed key before forcing a fresh
 * status check, so the check sees the new key. Closing chooses between Close and the task pane's
 * back navigation, depending on how the form is hosted.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using TabWeaver.Properties;

namespace TabWeaver
{
    /// <summary>
    /// Version, licence status and key entry, and the update-on-startup option. Shown modally from
    /// About and hosted in the task pane when the licence blocks a command.
    /// </summary>
    public partial class AboutForm : Form, ITaskPanePage
    {
        public AboutForm()
        {
            InitializeComponent();
            Load += AboutForm_Load;

            // Activate is enabled only while the key box holds non-blank text; Load and
            // ActivateAsync apply the same rule directly.
            txtLicenseKey.TextChanged += (s, e) => btnActivate.Enabled = !string.IsNullOrWhiteSpace(txtLicenseKey.Text);
            // ActivateAsync disables the button first, so a second click cannot start a second
            // check while one is still running.
            btnActivate.Click += async (s, e) => await ActivateAsync();
            btnClose.Click += (s, e) => CloseView();
        }

        public string PaneTitle => "About TabWeaver";
        public bool ShowBackButton => true;
        public void OnNavigatedTo() { }
        public void OnNavigatedFrom() { }

        private async void AboutForm_Load(object sender, EventArgs e)
        {
            lblVersion.Text = "Version " + typeof(AboutForm).Assembly.GetName().Version;
            txtLicenseKey.Text = LicenseManager.GetLicenseKey() ?? string.Empty;
            // Setting Text fires TextChanged only when the text actually changes, so an empty
            // stored key would leave the button unset without this line.
            btnActivate.Enabled = !string.IsNullOrWhiteSpace(txtLicenseKey.Text);

            // The handler is attached after the stored value is shown, so loading does not save.
            chkCheckUpdatesOnStartup.Checked = Settings.Default.CheckUpdatesOnStartup;
            chkCheckUpdatesOnStartup.CheckedChanged += (s, args) =>
            {
                Settings.Default.CheckUpdatesOnStartup = chkCheckUpdatesOnStartup.Checked;
                Settings.Default.Save();
            };

            // The cached status can be null, which ShowStatus shows as "checking...", until the
            // awaited status replaces it.
            ShowStatus(LicenseManager.GetCachedStatus());
            var status = await LicenseManager.EnsureStatusAsync();
            // The form can be closed while the check is awaited, and its controls must not be
            // touched after disposal, so the result is dropped.
            if (!IsDisposed)
            {
                ShowStatus(status);
            }
        }

        private async System.Threading.Tasks.Task ActivateAsync()
        {
            btnActivate.Enabled = false;
            txtStatusMessage.Text = "Validating the license key...";
            try
            {
                // The key is saved first so that the forced refresh checks the newly typed key
                // rather than the old one.
                LicenseManager.SaveLicenseKey(txtLicenseKey.Text);
                var status = await LicenseManager.EnsureStatusAsync(forceRefresh: true);
                if (!IsDisposed)
                {
                    ShowStatus(status);
                }
            }
            finally
            {
                // Runs even when saving or the check throws, so the button is never left disabled
                // with a usable key in the box.
                if (!IsDisposed)
                {
                    btnActivate.Enabled = !string.IsNullOrWhiteSpace(txtLicenseKey.Text);
                }
            }
        }

        /// <summary>
        /// A null status means nothing is known yet; otherwise AllowUsage decides both the status
        /// wording and the message colour.
        /// </summary>
        private void ShowStatus(LicenseStatus status)
        {
            if (status == null)
            {
                lblStatus.Text = "Status: checking...";
                lblLicenseType.Text = "License type: -";
                txtStatusMessage.Text = string.Empty;
                return;
            }

            lblStatus.Text = "Status: " + (status.AllowUsage ? "Licensed" : "Not licensed");
            lblLicenseType.Text = "License type: " + (string.IsNullOrWhiteSpace(status.LicenseType) ? "None" : status.LicenseType);
            if (status.ExpiresUtc.HasValue)
            {
                // The expiry date is appended in invariant year-month-day form, whatever the
                // user's culture.
                lblLicenseType.Text += " (expires " + status.ExpiresUtc.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ")";
            }

            txtStatusMessage.Text = status.StatusMessage ?? string.Empty;
            txtStatusMessage.ForeColor = status.AllowUsage ? System.Drawing.SystemColors.ControlText : System.Drawing.Color.Maroon;
        }

        private void CloseView()
        {
            // Hosted in the task pane the form is not top-level and leaves through the controller.
            if (TopLevel || Modal)
            {
                Close();
            }
            else
            {
                // With no controller instance the click does nothing.
                TaskPaneController.Instance?.NavigateBack();
            }
        }
    }
}
