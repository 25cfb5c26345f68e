/*
 * A WinForms dialog for editing WinHTTP proxy settings: the user picks one of five modes, fills in
 * any dependent fields, validates them, and can test or save the result. Initialize sets
 * standalone mode and calls LoadData, which reads the stored settings into the controls and
 * records the starting mode and script URI. GetProxySettings runs all three validators and builds
 * a ProxySettingsV2 only when none fails. The OK and Test buttons both start from
 * GetProxySettings. Every change of radio button or script text is compared with the recorded
 * starting values to decide whether the restart warning is shown.
 */
using System;
using System.Windows.Forms;
using NordaTor.Internal;

namespace NordaTor
{
    /// <summary>
    /// Dialog to configure WinHTTP proxy settings.
    /// </summary>
    public class ProxyDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Settings modes mapped to radio buttons on this form.
        /// </summary>
        private enum SettingsMode
        {
            /// <summary>
            /// Unknown is the enum's default value, so _initialSettingsMode holds it until LoadData
            /// records the real mode; CurrentSettingsMode also returns it when no radio button is
            /// checked.
            /// </summary>
            Unknown,
            DisableLanSettings,
            AutoDetectSettings,
            ConfigurationScript,
            SystemDefault,
            SpecifyProxyServer            
        }

        /// <summary>
        /// Baseline mode captured at the end of LoadData; ServerServiceRestartRequired compares the
        /// live radio selection against it.
        /// </summary>
        private SettingsMode _initialSettingsMode;
        /// <summary>
        /// Set only when the loaded settings use a script, so it stays null in every other mode; it
        /// is the baseline for detecting an edited script URI.
        /// </summary>
        private System.Uri _initialScriptLocation;
        /// <summary>
        /// Shared by the warning label (SetWarningLabel) and the message box shown after OK, so
        /// both show the same text.
        /// </summary>
        private string RestartWarningMessage = "These changes will not take effect until the server is restarted.";
        /// <summary>
        /// Becomes true only through Initialize; it gates loading, saving and testing, so a dialog
        /// used without Initialize never reads, writes or tests stored settings.
        /// </summary>
        private bool _standaloneMode;

        #region Constructors and Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProxyDialog()
        {
            // The designer must build the controls before InitControls touches them; this also
            // puts the combo box items in place before LoadData can select index 1.
            InitializeComponent();
            InitControls();
        }

        /// <summary>
        /// Initialize the user interface state.
        /// </summary>
        private void InitControls()
        {
            // Replaces the designer's "[warning]" placeholder text.
            mWarningLabel.Text = String.Empty;

            // No radio button is checked at construction, so every dependent field starts
            // read-only or disabled until a mode is chosen.
            mConfigScriptTextBox.ReadOnly = !this.mConfigScriptRB.Checked;
            mProxySchemeComboBox.Enabled = this.mProxyServerRB.Checked;
            mProxyServerTextBox.ReadOnly = !this.mProxyServerRB.Checked;
            mProxyServerPortTextBox.ReadOnly = !this.mProxyServerRB.Checked;
            mBypassProxyForLocalCheckBox.Enabled = this.mProxyServerRB.Checked;
            mProxySchemeComboBox.Items.AddRange(new string[] {"http://", "https://"});
            mProxySchemeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Initialize standalone data and settings. Not callable from inside the plugin.
        /// </summary>
        public void Initialize()
        {
            // set standalone only
            _standaloneMode = true;

            // This is the only caller of LoadData, so _standaloneMode is always true whenever
            // LoadData runs.
            LoadData();
        }
        
        /// <summary>
        /// Load proxy settings to display.
        /// </summary>
        private void LoadData()
        {
            // Stays null unless the standalone read returns an object, and a null sends control
            // into the failure branch below.
            ProxySettingsV2 proxySettings = null;

            if (_standaloneMode)
                proxySettings = ProxySettingsV2Ods.Get();

            // When loading fails the form becomes read-only: all controls are disabled, then
            // Cancel is enabled again so the user can still close the dialog.
            if (proxySettings == null)
            {
                mWarningLabel.Text = "Unable to load proxy settings from server.";
                DisableAllControls();
                // DisableAllControls also disabled Cancel, so it is enabled again here; without
                // this, the title bar or Esc would be the only way to close the dialog.
                mCancelButton.Enabled = true;
                return;
            }

            // load control values from proxy settings
            if (proxySettings.AutoDetectSettings)
            {
                // The checks run in a fixed order: auto-detect, then script, then system default,
                // then an explicit proxy. The first match wins, and an object that matches none of
                // them is shown as disabled LAN settings.
                mAutoDetectRB.Checked = true;
            }
            else if (proxySettings.ScriptLocation != null)
            {
                // proxy script
                mConfigScriptRB.Checked = true;
                // AbsoluteUri shows the normalized form, so the text may differ from what was
                // stored; that form is what later edits are compared against.
                mConfigScriptTextBox.Text = proxySettings.ScriptLocation.AbsoluteUri;
                // This baseline is used by ServerServiceRestartRequired to tell whether the user
                // edited the script address.
                _initialScriptLocation = new Uri(proxySettings.ScriptLocation.AbsoluteUri);    // keep a copy
            }
            else if (proxySettings.UseSystemDefault)
            {
                // Checking a radio button raises its CheckedChanged handler right away, which
                // updates the dependent controls and the warning label.
                mSystemDefaultRB.Checked = true;
            }
            else if (proxySettings.WebProxy != null)
            {
                // proxy server
                mProxyServerRB.Checked = true;

                // set proxy type
                if (proxySettings.WebProxy.Address.Scheme.Equals("https"))
                    mProxySchemeComboBox.SelectedIndex = 1;

                // server and port
                mProxyServerTextBox.Text = proxySettings.WebProxy.Address.Host;
                mProxyServerPortTextBox.Text = proxySettings.WebProxy.Address.Port.ToString();

                // BypassProxyForLocal
                mBypassProxyForLocalCheckBox.Checked = proxySettings.WebProxy.BypassProxyOnLocal;
            }
            else
            {
                // This is the mode that GetProxySettings writes back as an object with none of the
                // four options set.
                mDisableLanSettingsRB.Checked = true;
            }
            // remember initial setting mode
            _initialSettingsMode = CurrentSettingsMode;

            // update restart required warning label
            SetWarningLabel();

            // set controls appropriately
            mConfigScriptTextBox.ReadOnly = !this.mConfigScriptRB.Checked;
            // Applies read-only state again after loading, matching what the CheckedChanged
            // handlers set; the bypass checkbox is left to ProxyServerRB_CheckedChanged.
            mProxyServerTextBox.ReadOnly = !this.mProxyServerRB.Checked;
            mProxyServerPortTextBox.ReadOnly = !this.mProxyServerRB.Checked;
            mProxySchemeComboBox.Enabled = this.mProxyServerRB.Checked;
        }

        /// <summary>
        /// Accessor for proxy settings, including an IsValid check and populating
        /// the ErrorProvider with errors.
        /// </summary>
        /// <returns>&nbsp;</returns>
        public ProxySettingsV2 GetProxySettings()
        {
            // Stays null when any validation fails, and both callers treat null as "keep the
            // dialog open".
            ProxySettingsV2 returnVal = null;

            {
                // Each validator returns 0 or 1, and all three always run so every bad field gets
                // its error icon. For example, proxy mode with an empty host and port "0" gives 0
                // + 1 + 1 = 2, so null is returned.
                Int32 validationStatus = 0;

                // validate inputs and create new ProxySettingsV2 object
                validationStatus += this.ValidateConfigScript();  // 0 for no validation errors, else 1
                validationStatus += this.ValidateProxyAddress();
                validationStatus += ValidateProxyPort();

                // create return value
                if (validationStatus == 0)
                {
                    // For disabled LAN settings the new object is returned with nothing set, and
                    // LoadData maps an object matching none of its checks back to that radio
                    // button.
                    returnVal = new ProxySettingsV2();

                    // don't set anything if disable LAN settings is checked
                    if (!this.mDisableLanSettingsRB.Checked)                    {
                        // which radio button is set?
                        if (this.mAutoDetectRB.Checked)
                        {
                            // Only the property for the chosen mode is set, so a saved object
                            // carries a single mode, in the same precedence LoadData reads.
                            returnVal.AutoDetectSettings = true;
                        }
                        else if (this.mConfigScriptRB.Checked)
                        {
                            // ValidateConfigScript has already trimmed the box and confirmed an
                            // absolute URI, so this constructor receives text that TryCreate
                            // accepted.
                            returnVal.ScriptLocation = new Uri(this.mConfigScriptTextBox.Text);
                        }
                        else if (this.mSystemDefaultRB.Checked)
                        {
                            returnVal.UseSystemDefault = true;
                        }
                        else if (mProxyServerRB.Checked)
                        {
                            if (returnVal.WebProxy == null)
                                returnVal.WebProxy = new System.Net.WebProxy();

                            returnVal.WebProxy.Address = BuildProxyServerUri();
                            // The bypass flag is read only in proxy-server mode; in other modes
                            // the checkbox value is ignored.
                            returnVal.WebProxy.BypassProxyOnLocal = mBypassProxyForLocalCheckBox.Checked;
                        }
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// OK button clicked, check errors, save settings.
        /// </summary>
        /// <param name="sender">
        /// The 'OK' button that triggered this event.
        /// </param>
        /// <param name="e">
        /// Not used.
        /// </param>
        private void OkButton_Click(object sender, System.EventArgs e)
        {
            // Validation also updates the ErrorProvider icons, so on failure the user sees which
            // fields to correct.
            ProxySettingsV2 settings = this.GetProxySettings();
            if (settings != null)
            {
                // Saving happens only in standalone mode; otherwise OK just closes the dialog, and
                // the caller can read GetProxySettings.
                if (_standaloneMode)
                    ProxySettingsV2Ods.Set(settings);

                // The comparison is against the values captured at load, not the values just
                // saved.
                if (ServerServiceRestartRequired())
                {
                    MessageBox.Show(this, this.RestartWarningMessage, "Status",  MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // The OK button has no DialogResult of its own, so this assignment is what closes
                // the modal dialog; when validation fails the form stays open.
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Validate the config script user interface.
        /// </summary>
        /// <returns>
        /// 1 for failure, 0 for sucess.
        /// </returns>
        private Int32 ValidateConfigScript()
        {
            // Outside script mode no check runs and success stays true, so switching away from
            // script mode clears any earlier error on the box.
            bool success = true;

            if (this.mConfigScriptRB.Checked)
            {
                // The trimmed text is written back so that later URI parsing and the restart
                // comparison see the same value.
                this.mConfigScriptTextBox.Text = this.mConfigScriptTextBox.Text.Trim();
                if (this.mConfigScriptTextBox.Text.Length == 0)
                {
                    mErrorProvider.SetError(this.mConfigScriptTextBox, "Required if 'Use an automatic confguration script' is checked.");
                    success = false;
                }

                // Skipped after the empty-text failure so the "Required" message is not replaced
                // by the URI message.
                if (success && !IsConfigScriptUriValid())
                {
                    mErrorProvider.SetError(this.mConfigScriptTextBox, "Must be a valid URI.");
                    success = false;
                }
            }

            if (success)
            {
                // Clearing the error on success removes an icon left by an earlier failed check.
                this.mErrorProvider.SetError(this.mConfigScriptTextBox, string.Empty);
                // Only this validator refreshes the warning, because the script text is the one
                // field the restart check compares.
                this.SetWarningLabel();
            }

            // Returns a count rather than a bool so GetProxySettings can add up the failures.
            return success ? 0 : 1;
        }

        /// <summary>
        /// Check if a URI was entered in the configuration file.
        /// </summary>
        /// <returns>&nbsp;</returns>
        private bool IsConfigScriptUriValid()
        {
            Uri tempUri;
            return (!string.IsNullOrEmpty(this.mConfigScriptTextBox.Text) &&                Uri.TryCreate(mConfigScriptTextBox.Text, UriKind.Absolute, out tempUri));
        }

        /// <summary>
        /// Check if a URI was entered in the proxyt server.
        /// </summary>
        /// <returns>&nbsp;</returns>
        private bool IsProxyServerUriValid()
        {
            string proxyHost = this.mProxySchemeComboBox.Text + this.mProxyServerTextBox.Text;
            Uri tempUri;
            return (Uri.TryCreate(proxyHost, UriKind.Absolute, out tempUri));
        }

        /// <summary>
        /// Build a uri given the user-entered contents.
        /// </summary>
        /// <returns>Constructed Uri for proxy address, or null.</returns>
        private Uri BuildProxyServerUri()
        {
            // The port is trimmed here, while ValidateProxyPort parses the untrimmed text, which
            // Int64.TryParse accepts with surrounding whitespace by default.
            string proxyAddress = string.Format("{0}{1}:{2}",
                this.mProxySchemeComboBox.Text,
                this.mProxyServerTextBox.Text,
                this.mProxyServerPortTextBox.Text.Trim());
            Uri tempUri;
            // Returns null instead of throwing when the combined text is not a valid absolute URI.
            if (Uri.TryCreate(proxyAddress, UriKind.Absolute, out tempUri))
                return tempUri;
            else
                return null;
        }

        /// <summary>
        /// Validate the proxy server address text field.
        /// </summary>
        /// <returns>
        /// 1 for validation failure, 0 for success.
        /// </returns>
        private Int32 ValidateProxyAddress()
        {
            // Has the same shape as ValidateConfigScript: it only checks in proxy-server mode and
            // otherwise clears any old error.
            bool success = true;

            if (this.mProxyServerRB.Checked)
            {
                // Trims the host in place so the text later joined into the proxy URI has no
                // surrounding spaces.
                this.mProxyServerTextBox.Text = this.mProxyServerTextBox.Text.Trim();
                if (this.mProxyServerTextBox.Text.Length == 0)
                {
                    mErrorProvider.SetError(this.mProxyServerTextBox, "Required if 'Specify a proxy server' is checked.");
                    success = false;
                }

                // The URI check runs only if the host is non-empty, so the "Required" message
                // stays in place.
                if (success && !this.IsProxyServerUriValid())
                {
                    mErrorProvider.SetError(this.mProxyServerTextBox, "Must be a valid URI.");
                    success = false;
                }
            }

            if (success)
            {
                this.mErrorProvider.SetError(this.mProxyServerTextBox, string.Empty);
            }

            return success ? 0 : 1;
        }

        /// <summary>
        /// Validate the proxy port, messaging the user if necessary. 
        /// </summary>
        /// <returns>&nbsp;</returns>
        private Int32 ValidateProxyPort()
        {
            // The port is checked only in proxy-server mode; in any other mode the error is
            // cleared.
            bool success = true;

            if (this.mProxyServerRB.Checked)
            {
                if (this.mProxyServerPortTextBox.Text.Trim().Length == 0)
                {
                    mErrorProvider.SetError(this.mProxyServerPortTextBox, "Required.");
                    success = false;
                }

                Int64 portNumber;
                // Parsing into Int64 lets large values such as 99999 parse and then fail the range
                // check instead of failing to parse. Empty text also fails here, and this message
                // replaces "Required." because the ErrorProvider keeps one message per control.
                if ((!Int64.TryParse(mProxyServerPortTextBox.Text, out portNumber)) ||
                    ((portNumber < 1) || (portNumber > 65534)))
                {
                    this.mErrorProvider.SetError(
                        this.mProxyServerPortTextBox,
                        "Must be an integer between 1 and 65534.");
                    success = false;
                }
            }

            if (success)
            {
                this.mErrorProvider.SetError(this.mProxyServerPortTextBox, string.Empty);

            }

            // 0 means the port is valid or not needed; 1 means an error icon is shown.
            return success ? 0 : 1;

        }

        /// <summary>
        /// Validate the config script user interface when the box/control
        /// is exited.
        /// </summary>
        /// <param name="sender">User interface source.</param>
        /// <param name="e">&nbsp;</param>
        private void ConfigScriptTextBox_Leave(object sender, System.EventArgs e)
        {
            // The return value is discarded; the handler runs only for its ErrorProvider and
            // warning label side effects.
            this.ValidateConfigScript();
        }

        /// <summary>
        /// Validate the proxy server address when the box/control is
        /// exited.
        /// </summary>
        /// <param name="sender">User interface source.</param>
        /// <param name="e">&nbsp;</param>
        private void ProxyServerTextBox_Leave(object sender, System.EventArgs e)
        {
            // Same pattern as above: only the error icon on the host box is updated.
            this.ValidateProxyAddress();
        }

        /// <summary>
        /// Validate the proxy port when the box/control is
        /// exited.
        /// </summary>
        /// <param name="sender">User interface source.</param>
        /// <param name="e">&nbsp;</param>
        private void ProxyServerPortTextBox_Leave(object sender, System.EventArgs e)
        {
            // Same pattern as above: only the error icon on the port box is updated.
            this.ValidateProxyPort();
        }

        /// <summary>
        /// Test the connection with the current proxy settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestProxyButton_Click(object sender, System.EventArgs e)
        {
            // If validation fails nothing is disabled or tested, and the error icons explain why.
            ProxySettingsV2 settings = this.GetProxySettings();
            if (settings != null)
            {
                // save current state of controls
                bool state_ConfigScriptTextBox = this.mConfigScriptTextBox.Enabled;
                // Only the Enabled state of the input controls is saved. Their ReadOnly state,
                // used for mode switching, is not touched by DisableAllControls, so it survives
                // the test.
                bool state_ProxySchemeComboBox = this.mProxySchemeComboBox.Enabled;
                bool state_ProxyServerTextBox = this.mProxyServerTextBox.Enabled;
                bool state_ProxyServerPortTextBox = this.mProxyServerPortTextBox.Enabled;
                bool state_BypassProxyForLocalCheckBox = this.mBypassProxyForLocalCheckBox.Enabled;

                // disable controls during test
                this.DisableAllControls();
                // Lets the form repaint its disabled controls before the test call blocks the UI
                // thread.
                Application.DoEvents();


                // run the test
                ProxyTestResult testResult;

                // The using block disposes the object after the message box below closes, so its
                // lifetime covers both the test and the result display.
                using (PtWaitCursor waitCursor = new PtWaitCursor())
                {
                    testResult = ProxyTestResult.Unknown;
                    // The test call takes no arguments, so what it tests is decided inside it; the
                    // settings built above only decide whether the test runs. Outside standalone
                    // mode the result stays Unknown and the failure message shows "Unknown".
                    if (_standaloneMode)
                        testResult = ProxyUtility.TestWebProxyCurrentSettings();

                    // present message based on testResult
                    switch (testResult)
                    {
                        // On success, a note is added when a restart is still needed, because the
                        // service may not yet use the new settings.
                        case ProxyTestResult.ProxyConnectSuccess:
                            {
                                string msg = "Connection successful.";
                                if (ServerServiceRestartRequired())
                                    msg += "\n\nNote that even though the test succeeded, the new\nsettings are not yet in effect for the server service.";
                                MessageBox.Show(this, msg ,
                                    "Connection Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                break;
                            }
                        case ProxyTestResult.Unknown:
                        case ProxyTestResult.ProxyNameResolutionFailure:
                        case ProxyTestResult.ProxyNotSet:
                        case ProxyTestResult.ProxyUnableToConnect:
                        case ProxyTestResult.CommandExecuteFailure:
                            // The failure text uses the enum member's name through ToString.
                            MessageBox.Show(this, String.Format("Connection failed: {0}",
                                testResult.ToString()), "Connection Status",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        // Covers any ProxyTestResult value not listed above.
                        default:
                            MessageBox.Show(this, "Connection failed: unexpected result", "Connection Status",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                    }
                }


                // restore controls to their state before the test
                this.mDisableLanSettingsRB.Enabled = true;
                // Radio buttons and the three buttons are always enabled again here, unlike the
                // input controls, whose saved state is restored.
                this.mAutoDetectRB.Enabled = true;
                this.mConfigScriptRB.Enabled = true;
                this.mConfigScriptTextBox.Enabled = state_ConfigScriptTextBox;
                this.mSystemDefaultRB.Enabled = true;
                this.mProxyServerRB.Enabled = true;
                this.mProxySchemeComboBox.Enabled = state_ProxySchemeComboBox;
                this.mProxyServerTextBox.Enabled = state_ProxyServerTextBox;
                this.mProxyServerPortTextBox.Enabled = state_ProxyServerPortTextBox;
                this.mBypassProxyForLocalCheckBox.Enabled = state_BypassProxyForLocalCheckBox;
                this.mTestProxyButton.Enabled = true;
                this.mOKButton.Enabled = true;
                this.mCancelButton.Enabled = true;
            }
        }

        /// <summary>
        /// Disable all controls on the dialog.
        /// </summary>
        private void DisableAllControls()
        {
            // Sets only Enabled, never ReadOnly, so the mode-driven read-only state of the text
            // boxes is kept for later restoring.
            this.mDisableLanSettingsRB.Enabled = false;
            this.mAutoDetectRB.Enabled = false;
            this.mConfigScriptRB.Enabled = false;
            this.mConfigScriptTextBox.Enabled = false;
            this.mSystemDefaultRB.Enabled = false;
            this.mProxyServerRB.Enabled = false;
            this.mProxySchemeComboBox.Enabled = false;
            this.mProxyServerTextBox.Enabled = false;
            this.mProxyServerPortTextBox.Enabled = false;
            this.mBypassProxyForLocalCheckBox.Enabled = false;
            this.mTestProxyButton.Enabled = false;
            this.mOKButton.Enabled = false;
            this.mCancelButton.Enabled = false;
        }

        /// <summary>
        /// Re-evaluate whether or not display the restart required warning.
        /// </summary>
        /// <param name="sender">UI Sender, not sued.</param>
        /// <param name="e">&nbsp;</param>
        private void DisableLanSettingsRB_CheckedChanged(object sender, System.EventArgs e)
        {
            // Choosing a different mode may change whether a restart is needed, so the label is
            // recomputed.
            this.SetWarningLabel();
        }

        /// <summary>
        /// Re-evaluate whether or not display the restart required warning.
        /// </summary>
        /// <param name="sender">UI Sender, not used.</param>
        /// <param name="e">&nbsp;</param>
        private void AutoDetectRB_CheckedChanged(object sender, System.EventArgs e)
        {
            // Same recalculation as for the other radio buttons.
            this.SetWarningLabel();
        }

        /// <summary>
        /// React to config script RB selected by enabling the corresponding text box
        /// and validating. On deselect, disable the box. Re-evaluate whether or not
        /// to display the restart required warning.
        /// </summary>
        /// <param name="sender">UI Sender, not used.</param>
        /// <param name="e">&nbsp;</param>
        private void ConfigScriptRB_CheckedChanged(object sender, System.EventArgs e)
        {
            // Uses ReadOnly instead of Enabled so the text stays visible and selectable when
            // another mode is chosen.
            this.mConfigScriptTextBox.ReadOnly = !this.mConfigScriptRB.Checked;
            if (this.mConfigScriptRB.Checked)
            {
                // just checked, transfer focus so that the user can
                // being typing
                mConfigScriptTextBox.Focus();
            }
            else
            {
                // trigger validation so that errors show if the user
                // had otherwise typed into the box
                this.ValidateConfigScript();
            }

            // This runs for both the checking and the unchecking event, since either can change
            // the mode comparison.
            this.SetWarningLabel();
        }

        /// <summary>
        /// Re-evaluate whether or not display the restart required warning.
        /// </summary>
        /// <param name="sender">UI Sender, not sued.</param>
        /// <param name="e">&nbsp;</param>
        private void SystemDefaultRB_CheckedChanged(object sender, System.EventArgs e)
        {
            // Same recalculation as for the other radio buttons.
            SetWarningLabel();
        }

        /// <summary>
        /// React to proxy server radio button being checked by enabling the controls.
        /// On deslect disable the contgrols. Validate when transitioning controls.
        /// React to RB changed by changing the restart confirmation.
        /// </summary>
        /// <param name="sender">RB control.</param>
        /// <param name="e">&nbsp;</param>
        private void ProxyServerRB_CheckedChanged(object sender, System.EventArgs e)
        {
            // The combo box and checkbox use Enabled while the two text boxes use ReadOnly,
            // matching InitControls and LoadData.
            this.mProxySchemeComboBox.Enabled = this.mProxyServerRB.Checked;
            this.mProxyServerTextBox.ReadOnly = !this.mProxyServerRB.Checked;
            this.mProxyServerPortTextBox.ReadOnly = !this.mProxyServerRB.Checked;
            mBypassProxyForLocalCheckBox.Enabled = this.mProxyServerRB.Checked;

            if (this.mProxyServerRB.Checked)
            {
                // just checked, transfer focus so that the user can
                // being typing
                mProxySchemeComboBox.Focus();
            }
            else
            {
                // trigger validation so that errors show if the user
                // had otherwise typed into the box
                this.ValidateProxyAddress();
                // Because the radio button is now unchecked, both validators take their non-proxy
                // path, which clears any error icons on the host and port boxes.
                this.ValidateProxyPort();
            }

            // Runs after the field updates so the label reflects the new mode.
            this.SetWarningLabel();
        }

        /// <summary>
        /// Current selected settings mode accessor.
        /// </summary>
        private SettingsMode CurrentSettingsMode
        {
            // The radio buttons share one group box, so at most one is checked; the if-chain
            // returns the first checked one or Unknown.
            get
            {
                SettingsMode retVal = SettingsMode.Unknown;
                if (mDisableLanSettingsRB.Checked)
                    retVal = SettingsMode.DisableLanSettings;
                else if (mAutoDetectRB.Checked)
                    retVal = SettingsMode.AutoDetectSettings;
                else if (mConfigScriptRB.Checked)
                    retVal = SettingsMode.ConfigurationScript;
                else if (mSystemDefaultRB.Checked)
                    retVal = SettingsMode.SystemDefault;
                else if (mProxyServerRB.Checked)
                    retVal = SettingsMode.SpecifyProxyServer;

                return retVal;
            }
        }

        /// <summary>
        /// Set the proxy setting mode restart-required warning label if necessary.
        /// </summary>
        private void SetWarningLabel()
        {
            // Runs on every mode change and on successful script validation, so the label always
            // follows the latest comparison.
            if (this.ServerServiceRestartRequired())
            {
                mWarningLabel.Text = RestartWarningMessage;
            }
            else
            {
                mWarningLabel.Text = String.Empty;
            }
        }

        /// <summary>
        /// Determine if a server restart is required on the basis of the setting mode
        /// (radio button) changing or the configuration script changing (if that has
        /// been selected).
        /// </summary>
        /// <returns>True if the service needs a restart to recognize new settings.</returns>
        private bool ServerServiceRestartRequired()
        {
            // A restart is needed when the mode changed, or when script mode is unchanged but the
            // script address differs.
            bool returnVal = false;
            // For example, loading in auto-detect mode and then choosing system default compares
            // AutoDetectSettings with SystemDefault, so the result is true.
            if (_initialSettingsMode != this.CurrentSettingsMode)
            {
                returnVal = true;
            }
            else
            {
                // if script mode, check if the URI has changed
                if (this.CurrentSettingsMode == SettingsMode.ConfigurationScript)
                {
                    // The script was cleared, so it no longer matches the stored one.
                    if (string.IsNullOrEmpty(mConfigScriptTextBox.Text) && (_initialScriptLocation != null))
                    {
                        returnVal = true;
                    }
                    else if (!string.IsNullOrEmpty(this.mConfigScriptTextBox.Text) && (_initialScriptLocation == null))
                    {
                        // A script address was entered where none was stored.
                        returnVal = true;
                    }
                    else
                    {
                        Uri currentUri;
                        // Both the text and the baseline are present at this point, unless both
                        // are empty. Empty text fails TryCreate, so that case also returns true.
                        if (Uri.TryCreate(
                            this.mConfigScriptTextBox.Text, UriKind.Absolute, out currentUri))
                        {
                            if (!this._initialScriptLocation.Equals(currentUri))
                                returnVal = true;
                        }
                        else
                            returnVal = true;
                    }
                }
            }

            return returnVal;
        }

        #endregion Constructors and Methods

        #region Windows Form Designer Stuff

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox mConfigScriptTextBox;
        private System.Windows.Forms.TextBox mProxyServerTextBox;
        private System.Windows.Forms.CheckBox mBypassProxyForLocalCheckBox;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.Button mOKButton;
        /// <summary>
        /// Attached to the components container in InitializeComponent, so Dispose releases it
        /// together with the container.
        /// </summary>
        private System.Windows.Forms.ErrorProvider mErrorProvider;
        private System.Windows.Forms.TextBox mProxyServerPortTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox mProxySchemeComboBox;
        private System.Windows.Forms.Button mTestProxyButton;
        private System.Windows.Forms.RadioButton mAutoDetectRB;
        private System.Windows.Forms.RadioButton mProxyServerRB;
        private System.Windows.Forms.RadioButton mSystemDefaultRB;
        private System.Windows.Forms.RadioButton mConfigScriptRB;
        private System.Windows.Forms.RadioButton mDisableLanSettingsRB;

        /// <summary>
        /// The designer's placeholder text is cleared in InitControls; after that only
        /// SetWarningLabel and the load-failure path write to it.
        /// </summary>
        private System.Windows.Forms.Label mWarningLabel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Disposing the container also disposes the ErrorProvider created with it;
            // base.Dispose then releases the form and its child controls.
            if ( disposing && ( this.components != null ) )
            {
                this.components.Dispose();
            }
            base.Dispose( disposing );
        }
    
        /// <summary>
        /// Initialize the componentsn on the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label2 = new System.Windows.Forms.Label();
            this.mConfigScriptTextBox = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.mDisableLanSettingsRB = new System.Windows.Forms.RadioButton();
            this.mProxySchemeComboBox = new System.Windows.Forms.ComboBox();
            this.mAutoDetectRB = new System.Windows.Forms.RadioButton();
            this.mConfigScriptRB = new System.Windows.Forms.RadioButton();
            this.mProxyServerPortTextBox = new System.Windows.Forms.TextBox();
            this.mProxyServerRB = new System.Windows.Forms.RadioButton();
            this.mSystemDefaultRB = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.mBypassProxyForLocalCheckBox = new System.Windows.Forms.CheckBox();
            this.mProxyServerTextBox = new System.Windows.Forms.TextBox();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.mTestProxyButton = new System.Windows.Forms.Button();
            this.mWarningLabel = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(29, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Add&ress";
            // 
            // mConfigScriptTextBox
            // 
            this.mConfigScriptTextBox.Location = new System.Drawing.Point(80, 88);
            this.mConfigScriptTextBox.Name = "mConfigScriptTextBox";
            this.mConfigScriptTextBox.Size = new System.Drawing.Size(258, 20);
            this.mConfigScriptTextBox.TabIndex = 15;
            this.mConfigScriptTextBox.Leave += new System.EventHandler(this.ConfigScriptTextBox_Leave);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.mWarningLabel);
            this.groupBox2.Controls.Add(this.mDisableLanSettingsRB);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.mProxySchemeComboBox);
            this.groupBox2.Controls.Add(this.mAutoDetectRB);
            this.groupBox2.Controls.Add(this.mConfigScriptRB);
            this.groupBox2.Controls.Add(this.mProxyServerPortTextBox);
            this.groupBox2.Controls.Add(this.mConfigScriptTextBox);
            this.groupBox2.Controls.Add(this.mProxyServerRB);
            this.groupBox2.Controls.Add(this.mSystemDefaultRB);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.mBypassProxyForLocalCheckBox);
            this.groupBox2.Controls.Add(this.mProxyServerTextBox);
            this.groupBox2.Location = new System.Drawing.Point(12, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(362, 263);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Proxy server";
            // 
            // mDisableLanSettingsRB
            // 
            this.mDisableLanSettingsRB.AutoSize = true;
            this.mDisableLanSettingsRB.Location = new System.Drawing.Point(6, 19);
            this.mDisableLanSettingsRB.Name = "mDisableLanSettingsRB";
            this.mDisableLanSettingsRB.Size = new System.Drawing.Size(216, 17);
            this.mDisableLanSettingsRB.TabIndex = 108;
            this.mDisableLanSettingsRB.TabStop = true;
            this.mDisableLanSettingsRB.Text = "Disable application-specific LAN settings";
            this.mDisableLanSettingsRB.UseVisualStyleBackColor = true;
            this.mDisableLanSettingsRB.CheckedChanged += new System.EventHandler(this.DisableLanSettingsRB_CheckedChanged);
            // 
            // mProxySchemeComboBox
            // 
            this.mProxySchemeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mProxySchemeComboBox.FormattingEnabled = true;
            this.mProxySchemeComboBox.Location = new System.Drawing.Point(32, 160);
            this.mProxySchemeComboBox.Name = "mProxySchemeComboBox";
            this.mProxySchemeComboBox.Size = new System.Drawing.Size(63, 21);
            this.mProxySchemeComboBox.TabIndex = 25;
            // 
            // mAutoDetectRB
            // 
            this.mAutoDetectRB.AutoSize = true;
            this.mAutoDetectRB.Location = new System.Drawing.Point(6, 42);
            this.mAutoDetectRB.Name = "mAutoDetectRB";
            this.mAutoDetectRB.Size = new System.Drawing.Size(143, 17);
            this.mAutoDetectRB.TabIndex = 104;
            this.mAutoDetectRB.TabStop = true;
            this.mAutoDetectRB.Text = "Auto-detect LAN settings";
            this.mAutoDetectRB.UseVisualStyleBackColor = true;
            this.mAutoDetectRB.CheckedChanged += new System.EventHandler(this.AutoDetectRB_CheckedChanged);
            // 
            // mConfigScriptRB
            // 
            this.mConfigScriptRB.AutoSize = true;
            this.mConfigScriptRB.Location = new System.Drawing.Point(6, 65);
            this.mConfigScriptRB.Name = "mConfigScriptRB";
            this.mConfigScriptRB.Size = new System.Drawing.Size(198, 17);
            this.mConfigScriptRB.TabIndex = 105;
            this.mConfigScriptRB.TabStop = true;
            this.mConfigScriptRB.Text = "Use an automatic confguration script";
            this.mConfigScriptRB.UseVisualStyleBackColor = true;
            this.mConfigScriptRB.CheckedChanged += new System.EventHandler(this.ConfigScriptRB_CheckedChanged);
            // 
            // mProxyServerPortTextBox
            // 
            this.mProxyServerPortTextBox.Location = new System.Drawing.Point(288, 160);
            this.mProxyServerPortTextBox.Name = "mProxyServerPortTextBox";
            this.mProxyServerPortTextBox.Size = new System.Drawing.Size(50, 20);
            this.mProxyServerPortTextBox.TabIndex = 35;
            this.mProxyServerPortTextBox.Leave += new System.EventHandler(this.ProxyServerPortTextBox_Leave);
            // 
            // mProxyServerRB
            // 
            this.mProxyServerRB.AutoSize = true;
            this.mProxyServerRB.Location = new System.Drawing.Point(6, 137);
            this.mProxyServerRB.Name = "mProxyServerRB";
            this.mProxyServerRB.Size = new System.Drawing.Size(129, 17);
            this.mProxyServerRB.TabIndex = 107;
            this.mProxyServerRB.TabStop = true;
            this.mProxyServerRB.Text = "Specify a proxy server";
            this.mProxyServerRB.UseVisualStyleBackColor = true;
            this.mProxyServerRB.CheckedChanged += new System.EventHandler(this.ProxyServerRB_CheckedChanged);
            // 
            // mSystemDefaultRB
            // 
            this.mSystemDefaultRB.AutoSize = true;
            this.mSystemDefaultRB.Location = new System.Drawing.Point(6, 114);
            this.mSystemDefaultRB.Name = "mSystemDefaultRB";
            this.mSystemDefaultRB.Size = new System.Drawing.Size(194, 17);
            this.mSystemDefaultRB.TabIndex = 106;
            this.mSystemDefaultRB.TabStop = true;
            this.mSystemDefaultRB.Text = "Use Internet Explorer\'s LAN settings";
            this.mSystemDefaultRB.UseVisualStyleBackColor = true;
            this.mSystemDefaultRB.CheckedChanged += new System.EventHandler(this.SystemDefaultRB_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(256, 163);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Por&t";
            // 
            // mBypassProxyForLocalCheckBox
            // 
            this.mBypassProxyForLocalCheckBox.AutoSize = true;
            this.mBypassProxyForLocalCheckBox.Location = new System.Drawing.Point(32, 187);
            this.mBypassProxyForLocalCheckBox.Name = "mBypassProxyForLocalCheckBox";
            this.mBypassProxyForLocalCheckBox.Size = new System.Drawing.Size(211, 17);
            this.mBypassProxyForLocalCheckBox.TabIndex = 40;
            this.mBypassProxyForLocalCheckBox.Text = "Bypass proxy server for local addresses";
            this.mBypassProxyForLocalCheckBox.UseVisualStyleBackColor = true;
            // 
            // mProxyServerTextBox
            // 
            this.mProxyServerTextBox.Location = new System.Drawing.Point(101, 160);
            this.mProxyServerTextBox.Name = "mProxyServerTextBox";
            this.mProxyServerTextBox.Size = new System.Drawing.Size(142, 20);
            this.mProxyServerTextBox.TabIndex = 30;
            this.mProxyServerTextBox.Leave += new System.EventHandler(this.ProxyServerTextBox_Leave);
            // 
            // mCancelButton
            // 
            this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Location = new System.Drawing.Point(299, 281);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(75, 23);
            this.mCancelButton.TabIndex = 102;
            this.mCancelButton.Text = "&Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            // 
            // mOKButton
            // 
            this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mOKButton.Location = new System.Drawing.Point(218, 281);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new System.Drawing.Size(75, 23);
            this.mOKButton.TabIndex = 101;
            this.mOKButton.Text = "&OK";
            this.mOKButton.UseVisualStyleBackColor = true;
            this.mOKButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // mErrorProvider
            // 
            this.mErrorProvider.ContainerControl = this;
            // 
            // mTestProxyButton
            // 
            this.mTestProxyButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.mTestProxyButton.Location = new System.Drawing.Point(12, 281);
            this.mTestProxyButton.Name = "mTestProxyButton";
            this.mTestProxyButton.Size = new System.Drawing.Size(125, 23);
            this.mTestProxyButton.TabIndex = 103;
            this.mTestProxyButton.Text = "&Test proxy settings";
            this.mTestProxyButton.UseVisualStyleBackColor = true;
            this.mTestProxyButton.Click += new System.EventHandler(this.TestProxyButton_Click);
            // 
            // mWarningLabel
            // 
            this.mWarningLabel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.mWarningLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mWarningLabel.ForeColor = System.Drawing.Color.Red;
            this.mWarningLabel.Location = new System.Drawing.Point(6, 214);
            this.mWarningLabel.Name = "mWarningLabel";
            this.mWarningLabel.Size = new System.Drawing.Size(350, 45);
            this.mWarningLabel.TabIndex = 109;
            this.mWarningLabel.Text = "[warning]";
            // 
            // ProxyDialog
            // 
            this.AcceptButton = this.mOKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancelButton;
            this.ClientSize = new System.Drawing.Size(386, 316);
            this.Controls.Add(this.mTestProxyButton);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.groupBox2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxyDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Proxy Settings";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mErrorProvider)).EndInit();
            this.ResumeLayout(false);

        }
        
        #endregion
    }
}
