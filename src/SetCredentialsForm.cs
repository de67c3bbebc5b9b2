/*
 * Takes a site address and an authentication method, checks the address, saves its parts through
 * CredentialStore and moves the task pane to the matching credential-entry page through
 * TaskPaneController. Address checking runs in order: TryCreateUri builds the Uri, the host must
 * be online.tableau.com with one label in front, and TryGetSiteNameFromUri finds the site name in
 * the fragment or else the path. On load the page fills in the last saved address and method.
 * While the SSO option is disabled, its tooltip is shown by hand.
 */
using System;
using System.Windows.Forms;

namespace TabWeaver
{
    public partial class SetCredentialsForm : Form, ITaskPanePage
    {
        /// <summary>
        /// The store holds these as plain strings ("UsernamePassword", "PAT", "SSO"), written in
        /// BtnContinue_Click and matched in SetCredentialsForm_Load, so those literals must change
        /// together with these names.
        /// </summary>
        public enum AuthMethod
        {
            UsernamePassword,
            PAT,
            SSO
        }

        private const string AuthMethodKey = "tabweaver.tableau.authmethod";

        /// <summary>
        /// Set when the SSO tooltip is shown so mouse moves inside the group box don't call Show
        /// again on every event.
        /// </summary>
        bool isSsoTooltipVisible = false;

        /// <summary>
        /// queryType is stored only to pass on to the next credential page; showSignInFailedMessage
        /// is read in SetCredentialsForm_Load.
        /// </summary>
        public SetCredentialsForm(bool showSignInFailedMessage = false, QueryType queryType = QueryType.Table)
        {
            this.showSignInFailedMessage = showSignInFailedMessage;
            _queryType = queryType;
            InitializeComponent();

            // Load runs after the TextChanged handler below is attached, so filling in a saved
            // address there also enables Continue.
            this.Load += SetCredentialsForm_Load;

            // Initially disable tooltip when enabled
            toolTipSSO.Active = !rdoSSO.Enabled;

            // Update tooltip enabled state when rdoSSO changes
            rdoSSO.EnabledChanged += (s, e) =>
            {
                toolTipSSO.Active = !rdoSSO.Enabled;
            };

            // Handle mouse move over grpAuthMethod
            grpAuthMethod.MouseMove += (s, e) =>
            {
                // A disabled radio button gets no mouse events, so the hover is tracked on the
                // group box. rdoSSO.Bounds is in the group box's coordinates, the same as
                // e.Location.
                bool isMouseOverRdoSSO = rdoSSO.Bounds.Contains(e.Location);

                if (!rdoSSO.Enabled && isMouseOverRdoSSO && !isSsoTooltipVisible)
                {
                    // Shown 10 pixels right of the button's left edge and below its bottom edge,
                    // for 3000 ms.
                    toolTipSSO.Show("Single Sign-On - coming soon!",
                                    grpAuthMethod,
                                    rdoSSO.Left + 10,
                                    rdoSSO.Bottom + 10,
                                    3000);
                    isSsoTooltipVisible = true;
                }
                else if (!isMouseOverRdoSSO || rdoSSO.Enabled)
                {
                    if (isSsoTooltipVisible)
                    {
                        toolTipSSO.Hide(grpAuthMethod);
                        isSsoTooltipVisible = false;
                    }
                }
            };

            // Hide tooltip when leaving grpAuthMethod
            grpAuthMethod.MouseLeave += (s, e) =>
            {
                toolTipSSO.Hide(grpAuthMethod);
                isSsoTooltipVisible = false;
            };
            txtSiteAddress.TextChanged += (s, e) =>
            {
                this.btnContinue.Enabled = !string.IsNullOrWhiteSpace(txtSiteAddress.Text);
            };

            this.btnContinue.Click += BtnContinue_Click;
        }

        private void BtnContinue_Click(object sender, EventArgs e)
        {
            // A rejected address shows a warning and stores nothing. An accepted one is saved
            // before the controller check below, so the values are saved even if no navigation
            // follows.
            string url = txtSiteAddress.Text.Trim();

            if (!TryParseSiteAddress(url, out string pod, out string siteName, out string normalizedUrl))
            {
                MessageBox.Show("Invalid Tableau Cloud Site URL.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CredentialStore.SetSecret("tabweaver.tableau.cloudpod", pod);
            CredentialStore.SetSecret("tabweaver.tableau.sitename", siteName);
            CredentialStore.SetSecret("tabweaver.tableau.siteaddress", normalizedUrl);

            // PAT is checked first, then SSO; any other state, including no choice, counts as
            // UsernamePassword.
            var authMethod = rdoPAT.Checked
                    ? "PAT"
                    : rdoSSO.Checked
                    ? "SSO"
                    : "UsernamePassword";

            CredentialStore.SetSecret(AuthMethodKey, authMethod);

            var taskPaneController = TaskPaneController.Instance;
            if (taskPaneController == null) return;

            switch (authMethod)
            {
                case "UsernamePassword":
                    taskPaneController.NavigateTo(() => new EnterUsernamePasswordForm(_queryType));
                    break;
                case "PAT":
                    taskPaneController.NavigateTo(() => new EnterPATForm(_queryType));
                    break;
                case "SSO":
                    taskPaneController.NavigateTo(() => new EnterSSOForm());
                    break;
            }
        }

        private bool TryParseSiteAddress(string url, out string pod, out string siteName, out string normalizedUrl)
        {
            pod = null;
            siteName = null;
            normalizedUrl = null;
            if (!TryCreateUri(url, out var uri))
            {
                return false;
            }

            var hostParts = uri.Host.Split('.');
            // Only labels 1 to 3 are compared, so the first label, the pod, can be any text.
            if (hostParts.Length < 4 || !hostParts[1].Equals("online", StringComparison.OrdinalIgnoreCase) ||
                !hostParts[2].Equals("tableau", StringComparison.OrdinalIgnoreCase) ||
                !hostParts[3].Equals("com", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            pod = hostParts[0];

            if (!TryGetSiteNameFromUri(uri, out siteName))
            {
                return false;
            }
            
            var builder = new UriBuilder(uri);
            // The scheme becomes https whatever was typed, and Port -1 removes any explicit port
            // from the saved address.
            builder.Scheme = Uri.UriSchemeHttps;
            builder.Port = -1;

            normalizedUrl = builder.Uri.AbsoluteUri;
            return true;
        }

        private bool TryCreateUri(string url, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            string normalized = url.Trim();
            string candidateUrl = normalized;

            if (!normalized.Contains("://"))
            {
                candidateUrl = "https://" + normalized;
            }

            if (Uri.TryCreate(candidateUrl, UriKind.Absolute, out uri))
            {
                return true;
            }

            // Reached only when the text has a scheme but doesn't parse. The text after :// is
            // tried again under https.
            int schemeIndex = normalized.IndexOf("://", StringComparison.Ordinal);
            if (schemeIndex >= 0)
            {
                string remainder = normalized.Substring(schemeIndex + 3);
                return Uri.TryCreate("https://" + remainder, UriKind.Absolute, out uri);
            }

            return false;
        }

        private bool TryGetSiteNameFromUri(Uri uri, out string siteName)
        {
            siteName = null;

            // The fragment is searched first because site addresses put "#/site/<name>" there. The
            // path is the fallback.
            string[] fragmentSegments = GetSegments(uri.Fragment.TrimStart('#'));
            if (TryFindSiteName(fragmentSegments, out siteName))
            {
                return true;
            }

            string[] pathSegments = GetSegments(uri.AbsolutePath);
            return TryFindSiteName(pathSegments, out siteName);
        }

        private string[] GetSegments(string path)
        {
            return path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private bool TryFindSiteName(string[] segments, out string siteName)
        {
            siteName = null;

            // Stops one short of the end so segments[i + 1] is always in range. The first "site"
            // segment with a following segment wins. An empty array or a trailing "site" gives
            // false.
            for (int i = 0; i < segments.Length - 1; i++)
            {
                if (segments[i].Equals("site", StringComparison.OrdinalIgnoreCase) &&
                    !string.IsNullOrWhiteSpace(segments[i + 1]))
                {
                    siteName = segments[i + 1];
                    return true;
                }
            }

            return false;
        }

        private const string SignInFailedMessage = "Unable to sign-in. Please reenter your credentials or try another method.";

        readonly bool showSignInFailedMessage = false;

        private readonly QueryType _queryType;

        private void SetCredentialsForm_Load(object sender, EventArgs e)
        {
            // With no saved address the box is set to empty, so Continue stays disabled.
            txtSiteAddress.Text = CredentialStore.GetSecret("tabweaver.tableau.siteaddress") ?? string.Empty;
            txtSignInFailed.Visible = showSignInFailedMessage;
            if (showSignInFailedMessage) txtSignInFailed.Text = SignInFailedMessage;
            {
                var authMethod = CredentialStore.GetSecret(AuthMethodKey);
                // A missing method, and any value other than PAT or SSO, selects Username &
                // Password.
                if (string.IsNullOrWhiteSpace(authMethod)) authMethod = "UsernamePassword";

                switch (authMethod)
                {
                    case "PAT":
                        rdoPAT.Checked = true;
                        break;
                    case "SSO":
                        rdoSSO.Checked = true;
                        break;
                    default:
                        rdoUsernamePassword.Checked = true;
                        break;
                }
            }
        }

        public string PaneTitle => "Set Credentials";

        public bool ShowBackButton => true;

        public void OnNavigatedTo() { }
        public void OnNavigatedFrom() { }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Does nothing when no controller instance exists.
            TaskPaneController.Instance?.NavigateBack();
        }
    }
}
