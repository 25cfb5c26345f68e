/*
 * Runs a dialog where the user confirms a platform host and port, checks them against that host,
 * and writes the result back into a ClientConfiguration. A caller creates the form, calls
 * Initialize with a configuration, shows it, and on an OK dialog result reads the updated object
 * from GetSettings; any other close leaves the result at Cancel. The register click passes
 * ShouldDownload and DownloadProgress as callbacks into SolviVel.UpdateAssembly, so those methods
 * drive the confirmation prompt and the progress bar while the update runs. Proxy settings load on
 * first use and reload after the proxy dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CalviRio.Resources;
using NordaTor.Internal;

namespace CalviRio {
    public partial class AgentConnectForm : Form {

        private static readonly string AGENT_CONFIG = "Agent Configuration";
        /// <summary>
        /// Keeps only the text after the last backslash of the registry root; with no backslash
        /// LastIndexOf gives -1, so the whole string is kept.
        /// </summary>
        private static readonly string COMPANY = Constants.RegistryRootCompany.Substring(Constants.RegistryRootCompany.LastIndexOf('\\') + 1);
        private static readonly string SIGNIN = " Sign In";
        private static readonly string DASH = " - ";

        private ProxySettingsV2 _proxySettings;
        private ClientConfiguration _settings;

        public AgentConnectForm() {
            InitializeComponent();
            // Set after InitializeComponent so that closing the dialog any way other than a
            // successful register reports Cancel.
            DialogResult = DialogResult.Cancel;
            mSignInTitleLabel.Text = Constants.ProductName + " " + AGENT_CONFIG + SIGNIN;
            mMainPanel.BackgroundImage = ImageLibrary.yellow_to_white;
            mHeaderImage.Image = ImageLibrary.agent_config_48;
            // Appends to the title the designer set rather than replacing it.
            this.Text += COMPANY + DASH + AGENT_CONFIG;
        }

        /// <summary>
        /// Must run before the register button is clicked, because the click reads
        /// _settings.ProductModule from this field.
        /// </summary>
        public void Initialize(ClientConfiguration settings)
        {
            _settings = settings;
            // Joins user and password with a "P" so ParseUsernamePassword can split them again at
            // the first "P"; user "ab" and password "cd" show as "abPcd".
            mSecurityKeyTextBox.Text = settings.Username + "P" + settings.Password; 
            mHostTextBox.Text = settings.Host;
            mPortTextBox.Text = settings.Port.ToString();
        }

        public ClientConfiguration GetSettings() {
            return _settings;
        }

        // Returns whether the user wants to download the service
        private bool ShouldDownload(string host,string platformVersion, string localVersion)
        {
            string message = Constants.PlatformName + " " + host + " is running " + platformVersion + " of the software.  You will need to download this version to connect.  Do you wish to proceed?";
            DialogResult result = MessageBox.Show(message, "Download Version Request", MessageBoxButtons.OKCancel);
            
            // Only OK counts as consent; Cancel or closing the box returns false.
            if (result == DialogResult.OK)
            {
                return true;
            }

            return false;
        }

        // Returns whether to cancel the download
        private bool DownloadProgress(Uri uri, long downloaded, long size) {
            // A value of 0 marks the start of a download, so the bar is shown and the status turns
            // green once; DoEvents repaints because the download runs on the UI thread.
            if (mDownloadProgress.Value == 0) {
                mDownloadProgress.Visible = true;
                mErrorMessageLabel.ForeColor = Color.Green;
                mErrorMessageLabel.Text = "Downloading required version from host..";
                Application.DoEvents();
            }

            if (size <= 0) {
                // Not a valid percent value
                mDownloadProgress.Value = (mDownloadProgress.Value + 10) % 100;
            } else {
                // Multiplying before dividing keeps integer precision: 512 of 2048 bytes gives 25.
                mDownloadProgress.Value = (int)(downloaded * 100 / size);
            }
            // Resetting to 0 on completion lets a later download show the bar again.
            if (downloaded == size) {
                mDownloadProgress.Value = 0;
                mDownloadProgress.Visible = false;
                Application.DoEvents();
            }
            
            // A negative size is treated as a failed download; a size of 0 only moves the bar.
            if ( size < 0 )
            {
                mErrorMessageLabel.ForeColor = Color.Red;
                mErrorMessageLabel.Text = "Error downloading check connection to host..";

            }
            
            // Don't cancel download
            return false;
        }

        private void mConfigureProxyLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ConfigureProxyServer();
        }

        public ProxySettingsV2 ProxySettings {
            get {
                // A null value, including one assigned through the setter, makes the next read
                // load the settings again.
                if (_proxySettings == null) _proxySettings = ProxySettingsV2Ods.Get();
                return _proxySettings;
            }
            set {
                _proxySettings = value;
            }
        }

        public void ConfigureProxyServer() {

            ProxyUIUtility.ConfigureProxy(this);
            // Reloads after the proxy dialog so the property reflects what the user saved.
            ProxySettings = ProxySettingsV2Ods.Get();
             
        }

        private void mRegisterButton_Click(object sender, EventArgs e)
        {
            // Inputs stay disabled during the blocking update and are re-enabled at the end, even
            // after Close on success.
            SetEnabled(false);

            string host = mHostTextBox.Text;
            string port = mPortTextBox.Text;

            string username, password;
            // An empty key becomes a GUID in "N" form, 32 lowercase hex digits with no "P", so it
            // parses to that whole string as username and an empty password.
            string securityKey = (mSecurityKeyTextBox.Text.Length > 0) ? mSecurityKeyTextBox.Text : GetNewSecurityKey();
            ParseUsernamePassword(securityKey, out username, out password);
            
            PtAssemblyCode resultCode = SolviVel.UpdateAssembly(host, port, false, _settings.ProductModule, new ShouldDownload(ShouldDownload), new DownloadProgress(DownloadProgress));
            if (resultCode == PtAssemblyCode.Success) {
                ClientConfiguration settings = GetSettings();
                // The settings object is changed in place, so the caller's own configuration
                // receives the new host, port and credentials.
                if (settings != null) {
                    settings.Host = host;
                    settings.Port = Convert.ToUInt16(port);
                    settings.Username = username;
                    settings.Password = password;
                    settings.CurrentVersion = BinManager.GetCurrentVersion(settings.ProductModule);
                }
                DialogResult = DialogResult.OK;
                Close();
            }
            else if (resultCode == PtAssemblyCode.Restart) {
                // On Restart the form stays open and no settings are written.
                MessageBox.Show("Studio needs to be restarted to apply update.", "Studio Update", MessageBoxButtons.OK);
                SolviVel.UpdateCalviRioDllIfExist();
            }
            else {
                SetErrorMessage(resultCode);
            }

            SetEnabled(true);
        }

        /// <summary>
        /// The agent name and status boxes are not touched here and keep their designer state.
        /// </summary>
        private void SetEnabled(bool enabled) {
            mSecurityKeyTextBox.Enabled = enabled;
            mHostTextBox.Enabled = enabled;
            mPortTextBox.Enabled = enabled;
            mRegisterButton.Enabled = enabled;
        }

        private void SetErrorMessage(PtAssemblyCode resultCode) {
            // Codes not listed here leave the message text unchanged.
            mErrorMessageLabel.ForeColor = Color.Red;
            switch (resultCode) {
                case PtAssemblyCode.BadHost:
                    mErrorMessageLabel.Text = "Invalid host.";
                    mHostTextBox.Select();
                    break;
                case PtAssemblyCode.BadConnection:
                    mErrorMessageLabel.Text = "Unable to connect to platform.";
                    mRegisterButton.Select();
                    break;
                case PtAssemblyCode.BadPort:
                    mErrorMessageLabel.Text = string.Format("Port must have numeric value between 1-65535.(default: {0})", Constants.DefaultPlatformPort);
                    // Clears the port so the user must retype it.
                    mPortTextBox.Text = "";
                    mPortTextBox.Select();
                    break;
                case PtAssemblyCode.DownloadAborted:
                    mErrorMessageLabel.Text = "Couldn't connect, download version aborted.";
                    break;
            }
        }

        private void SetLoginErrorMessage(PtLoginCode resultCode) {
            mErrorMessageLabel.ForeColor = Color.Red;
        }

        /// <summary>
        /// Only clears the inputs; stored settings change only after a successful register.
        /// </summary>
        private void mClearButton_Click(object sender, EventArgs e) {
            mHostTextBox.Text = "";
            mPortTextBox.Text = "";
            mHostTextBox.Select();
        }

        private void mErrorMessageLabel_Click(object sender, EventArgs e) {

        }

        private void mDownloadProgress_Click(object sender, EventArgs e) {

        }

        private void ParseUsernamePassword(string securityKey, out string username, out string password) {
            // Initialize joins them as Username + "P" + Password; a key with no "P" is all user.
            int index = securityKey.IndexOf('P');
            // "abPcd" gives "ab" and "cd"; "abc" gives "abc" and "".
            username = (index < 0) ? securityKey : securityKey.Substring(0, index);
            password = (index < 0) ? "" : securityKey.Substring(index + 1);
        }

        private string GetNewSecurityKey() {
            return Guid.NewGuid().ToString("N");
        }

    }
}
