/*
 * Collects a SQL Server name and authentication choice, checks the fields, then tests the
 * connection on a BackgroundWorker so the form keeps repainting while it waits. OK runs the three
 * validators, and StartBw disables the inputs, copies them into a BwArgs and starts the worker.
 * Bw_DoWork calls SqlServerUtility.ValidateSqlServer and wraps the outcome in a BwResult.
 * Bw_RunWorkerCompleted then either stores the database list and closes with OK, or shows the
 * error and re-enables the inputs. The caller reads the values through GetConnectionInfo once the
 * dialog has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PtCoreServer.Store.SqlServer;

namespace DbAdmin
{
    public class SqlServerSelectDialog : Form
    {
        /// <summary>
        /// Holds the ErrorProvider, so Dispose releases it along with the form.
        /// </summary>
        private IContainer components;

        public SqlServerSelectDialog()
        {
            this.InitializeComponent();
            // Clears the "[message]" placeholder set by the designer.
            this.mMessageLabel.Text = string.Empty;
            this.mAnimatedPictureBox.SetImage(Images.Loading);
            // WorkerSupportsCancellation must be true because FormClosing calls CancelAsync, which
            // throws InvalidOperationException on a worker that does not support cancellation.
            this._bw = new BackgroundWorker();
            this._bw.WorkerSupportsCancellation = true;
            this._bw.DoWork += new DoWorkEventHandler(this.Bw_DoWork);
            this._bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Bw_RunWorkerCompleted);
        }

        private void SqlServerSelectDialog_Load(object sender, EventArgs e)
        {
            // Items are KeyValuePair values added straight to Items, so DisplayMember "Value"
            // shows the text and GetAuthType casts SelectedItem back to read the Key.
            this.mAuthTypeComboBox.ValueMember = "Key";
            this.mAuthTypeComboBox.DisplayMember = "Value";
            this.mAuthTypeComboBox.Items.Add(new KeyValuePair<SqlServerAuthType, string>(SqlServerAuthType.Windows, "Windows Authentication"));
            this.mAuthTypeComboBox.Items.Add(new KeyValuePair<SqlServerAuthType, string>(SqlServerAuthType.Sql, "SQL Server Authentication"));
            // This raises SelectedIndexChanged, which disables login and password for the default
            // Windows choice.
            this.mAuthTypeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Call after the dialog returns OK. The values come from the controls as they are now, so
        /// the text is untrimmed.
        /// </summary>
        public void GetConnectionInfo(out string server, out SqlServerAuthType authType, out string login, out string password, out DatabaseInfoCollection databaseInfoList)
        {
            server = this.mServerTextBox.Text;
            authType = this.GetAuthType();
            login = this.mLoginTextBox.Text;
            password = this.mPasswordTextBox.Text;
            // Holds whatever the last successful worker run stored, so it is null if the user
            // cancelled without connecting.
            databaseInfoList = this._databaseInfoList;
        }

        private void mAuthTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Login and password are editable only for SQL Server authentication; with Windows
            // authentication they are ignored by the validators.
            bool enable = this.SqlServerAuth;
            this.mLoginTextBox.Enabled = enable;
            this.mPasswordTextBox.Enabled = enable;
        }

        private SqlServerAuthType GetAuthType()
        {
            // Unboxing throws if nothing is selected, so this is valid only after Load has set
            // SelectedIndex.
            return ((KeyValuePair<SqlServerAuthType, string>)this.mAuthTypeComboBox.SelectedItem).Key;
        }

        /// <summary>
        /// True only when the selected item's Key is SqlServerAuthType.Sql.
        /// </summary>
        private bool SqlServerAuth
        {
            get
            {
                return this.GetAuthType() == SqlServerAuthType.Sql;
            }
        }

        private void mOKButton_Click(object sender, EventArgs e)
        {
            // The && short-circuit means the checks after the first failure are skipped, so only
            // one field is marked at a time.
            if (this.ValidateServer() &&
                this.ValidateLogin() &&
                this.ValidatePassword())
            {
                this.StartBw();
            }
        }

        private bool ValidateServer()
        {
            bool ok = true;

            // A whitespace-only name trims to length 0, so "   " is marked "Required." just like
            // an empty box.
            if (this.mServerTextBox.Text.Trim().Length == 0)
            {
                this.mErrorProvider.SetError(this.mServerTextBox, "Required.");
                ok = false;
            }
            // Clears any mark left by an earlier failed check.
            if (ok)
            {
                this.mErrorProvider.SetError(this.mServerTextBox, string.Empty);
            }
            return ok;
        }

        /// <summary>
        /// Passes whenever Windows authentication is selected, whatever the login box holds; only
        /// SQL Server authentication makes the field required.
        /// </summary>
        private bool ValidateLogin()
        {
            bool ok = true;

            // A whitespace-only entry counts as empty, but the untrimmed text is what gets sent
            // on.
            if (this.SqlServerAuth && this.mLoginTextBox.Text.Trim().Length == 0)
            {
                this.mErrorProvider.SetError(this.mLoginTextBox, "Required if SQL Server Authentication is selected.");
                ok = false;
            }
            if (ok)
            {
                this.mErrorProvider.SetError(this.mLoginTextBox, string.Empty);
            }
            return ok;
        }

        private bool ValidatePassword()
        {
            bool ok = true;

            if (this.SqlServerAuth && this.mPasswordTextBox.Text.Trim().Length == 0)
            {
                this.mErrorProvider.SetError(this.mPasswordTextBox, "Required if SQL Server Authentication is selected.");
                ok = false;
            }
            if (ok)
            {
                this.mErrorProvider.SetError(this.mPasswordTextBox, string.Empty);
            }
            return ok;
        }

        /// <summary>
        /// The Leave handlers run the same validators as OK, so a mark appears or clears as soon as
        /// focus leaves a field.
        /// </summary>
        private void mServerTextBox_Leave(object sender, EventArgs e)
        {
            this.ValidateServer();
        }

        /// <summary>
        /// Empty, so leaving the combo box neither sets nor clears any error mark.
        /// </summary>
        private void mAuthTypeComboBox_Leave(object sender, EventArgs e)
        {
        }

        private void mLoginTextBox_Leave(object sender, EventArgs e)
        {
            this.ValidateLogin();
        }

        private void mPasswordTextBox_Leave(object sender, EventArgs e)
        {
            this.ValidatePassword();
        }

        private void StartBw()
        {
            // IsBusy stops a second connection attempt while one is running; CancellationPending
            // stops a new one once the form has started closing.
            if (!this._bw.IsBusy && !this._bw.CancellationPending)
            {
                this.mMessageLabel.Text = "Connecting to server...";
                this.mServerTextBox.Enabled = false;
                this.mAuthTypeComboBox.Enabled = false;
                this.mLoginTextBox.Enabled = false;
                this.mPasswordTextBox.Enabled = false;
                this.mOKButton.Enabled = false;
                // Cancel is disabled while connecting because, as the form's CancelButton, it
                // would close the dialog mid-attempt.
                this.mCancelButton.Enabled = false;
                this.StartActivityIndicator();

                // Inputs are copied here on the UI thread because Bw_DoWork runs on a worker
                // thread and must not read the controls.
                BwArgs args = default(BwArgs);
                args.ServerName = this.mServerTextBox.Text;
                args.AuthType = this.GetAuthType();
                args.Login = this.mLoginTextBox.Text;
                args.Password = this.mPasswordTextBox.Text;
                // BwArgs is a struct, so the worker receives a boxed copy that later edits to the
                // controls cannot change.
                this._bw.RunWorkerAsync(args);
            }
        }

        /// <summary>
        /// With Just My Code enabled, the debugger treats this method as non-user code and does not
        /// stop inside it.
        /// </summary>
        [DebuggerNonUserCode]
        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BwArgs args = (BwArgs)e.Argument;
            BwResult ret = default(BwResult);

            string error;
            DatabaseInfoCollection databaseInfoList;
            // The call reports success through its return value; on success only databaseInfoList
            // is used, on failure only error.
            if (SqlServerUtility.ValidateSqlServer(args.ServerName, args.AuthType, args.Login, args.Password, out error, out databaseInfoList))
            {
                ret.Succeed = true;
                ret.DatabaseInfoList = databaseInfoList;
            }
            else
            {
                ret.Succeed = false;
                ret.ErrorMessage = error;
            }

            // The boxed BwResult reaches Bw_RunWorkerCompleted through e.Result.
            e.Result = ret;
        }

        /// <summary>
        /// Runs on the UI thread, so it can update controls directly. It sorts the outcome into
        /// cancelled, exception, failed check or success, and only success sets dialogOK.
        /// </summary>
        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool dialogOK = false;
            string error = string.Empty;
            if (e.Cancelled)
            {
                error = "Cancelled.";
            }
            else if (e.Error != null)
            {
                // An exception thrown in Bw_DoWork arrives here through e.Error rather than on the
                // worker thread.
                error = string.Format("Unable to migrate data. Error={0}", e.Error.Message);
            }
            else
            {
                // e.Result is read only in this branch because reading it when e.Error is set or
                // the run was cancelled throws instead of returning.
                BwResult result = (BwResult)e.Result;
                if (result.Succeed)
                {
                    dialogOK = true;
                    this._databaseInfoList = result.DatabaseInfoList;
                }
                else
                {
                    error = result.ErrorMessage;
                }
            }

            // The indicator is stopped before either branch, so it never keeps spinning after the
            // dialog closes or shows an error.
            this.StopActivityIndicator();

            if (dialogOK)
            {
                // Setting DialogResult closes the modal dialog. _databaseInfoList is assigned only
                // on this path, so GetConnectionInfo returns it as null after any failed attempt.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // On failure the message from ValidateSqlServer or the exception replaces
                // "Connecting to server...", and the dialog stays open for another try.
                this.mMessageLabel.Text = error;
                this.mServerTextBox.Enabled = true;
                this.mAuthTypeComboBox.Enabled = true;
                // Matches mAuthTypeComboBox_SelectedIndexChanged: login and password stay editable
                // only for SQL Server authentication.
                this.mLoginTextBox.Enabled = GetAuthType() == SqlServerAuthType.Sql;
                this.mPasswordTextBox.Enabled = GetAuthType() == SqlServerAuthType.Sql;
                this.mOKButton.Enabled = true;
            }

            // Cancel is re-enabled whatever the outcome.
            this.mCancelButton.Enabled = true;
        }

        /// <summary>
        /// Start runs the animation and Visible shows the box; StopActivityIndicator reverses both
        /// steps in the same order.
        /// </summary>
        public void StartActivityIndicator()
        {
            this.mAnimatedPictureBox.Start();
            this.mAnimatedPictureBox.Visible = true;
            // Lets the indicator and the enabled state of the controls repaint before the caller
            // goes on.
            Application.DoEvents();
        }

        public void StopActivityIndicator()
        {
            this.mAnimatedPictureBox.Stop();
            this.mAnimatedPictureBox.Visible = false;
            Application.DoEvents();
        }

        /// <summary>
        /// Runs on every close, including Cancel and the title-bar close button.
        /// </summary>
        private void SqlServerSelectDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // CancelAsync only sets CancellationPending. Bw_DoWork does not read that flag.
            this._bw.CancelAsync();
        }

        /// <summary>
        /// Only the components container is disposed here; the BackgroundWorker created in the
        /// constructor is not added to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls and wires the Leave, SelectedIndexChanged, Click, Load
        /// and FormClosing handlers. AcceptButton makes Enter act like OK and run the validators.
        /// CancelButton, whose DialogResult is Cancel, lets Escape close the dialog without a
        /// connection test.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.label1 = new Label();
            this.mServerTextBox = new TextBox();
            this.mAuthTypeComboBox = new ComboBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.mLoginTextBox = new TextBox();
            this.mPasswordTextBox = new TextBox();
            this.mOKButton = new Button();
            this.mCancelButton = new Button();
            this.mErrorProvider = new ErrorProvider(this.components);
            this.mMessageLabel = new Label();
            this.mAnimatedPictureBox = new AnimatedPictureBox();
            ((ISupportInitialize)this.mErrorProvider).BeginInit();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(67, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server name";
            this.mServerTextBox.Location = new Point(110, 6);
            this.mServerTextBox.Name = "mServerTextBox";
            this.mServerTextBox.Size = new Size(250, 20);
            this.mServerTextBox.TabIndex = 1;
            this.mServerTextBox.Leave += new EventHandler(this.mServerTextBox_Leave);
            this.mAuthTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.mAuthTypeComboBox.FormattingEnabled = true;
            this.mAuthTypeComboBox.Location = new Point(110, 32);
            this.mAuthTypeComboBox.Name = "mAuthTypeComboBox";
            this.mAuthTypeComboBox.Size = new Size(250, 21);
            this.mAuthTypeComboBox.TabIndex = 2;
            this.mAuthTypeComboBox.SelectedIndexChanged += new EventHandler(this.mAuthTypeComboBox_SelectedIndexChanged);
            this.mAuthTypeComboBox.Leave += new EventHandler(this.mAuthTypeComboBox_Leave);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 35);
            this.label2.Name = "label2";
            this.label2.Size = new Size(75, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Authentication";
            this.label3.AutoSize = true;
            this.label3.Location = new Point(28, 62);
            this.label3.Name = "label3";
            this.label3.Size = new Size(33, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Login";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(28, 88);
            this.label4.Name = "label4";
            this.label4.Size = new Size(53, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Password";
            this.mLoginTextBox.Location = new Point(126, 59);
            this.mLoginTextBox.Name = "mLoginTextBox";
            this.mLoginTextBox.Size = new Size(234, 20);
            this.mLoginTextBox.TabIndex = 6;
            this.mLoginTextBox.Leave += new EventHandler(this.mLoginTextBox_Leave);
            this.mPasswordTextBox.Location = new Point(126, 85);
            this.mPasswordTextBox.Name = "mPasswordTextBox";
            this.mPasswordTextBox.Size = new Size(234, 20);
            this.mPasswordTextBox.TabIndex = 7;
            this.mPasswordTextBox.UseSystemPasswordChar = true;
            this.mPasswordTextBox.Leave += new EventHandler(this.mPasswordTextBox_Leave);
            this.mOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.mOKButton.Location = new Point(225, 221);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new Size(75, 23);
            this.mOKButton.TabIndex = 8;
            this.mOKButton.Text = "&OK";
            this.mOKButton.UseVisualStyleBackColor = true;
            this.mOKButton.Click += new EventHandler(this.mOKButton_Click);
            this.mCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.mCancelButton.DialogResult = DialogResult.Cancel;
            this.mCancelButton.Location = new Point(306, 221);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new Size(75, 23);
            this.mCancelButton.TabIndex = 9;
            this.mCancelButton.Text = "&Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            this.mErrorProvider.ContainerControl = this;
            this.mMessageLabel.Location = new Point(15, 116);
            this.mMessageLabel.Name = "mMessageLabel";
            this.mMessageLabel.Size = new Size(366, 66);
            this.mMessageLabel.TabIndex = 11;
            this.mMessageLabel.Text = "[message]";
            this.mAnimatedPictureBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.mAnimatedPictureBox.Location = new Point(15, 194);
            this.mAnimatedPictureBox.Name = "mAnimatedPictureBox";
            this.mAnimatedPictureBox.Size = new Size(50, 50);
            this.mAnimatedPictureBox.TabIndex = 10;
            base.AcceptButton = this.mOKButton;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.mCancelButton;
            base.ClientSize = new Size(393, 256);
            base.Controls.Add(this.mMessageLabel);
            base.Controls.Add(this.mAnimatedPictureBox);
            base.Controls.Add(this.mCancelButton);
            base.Controls.Add(this.mOKButton);
            base.Controls.Add(this.mPasswordTextBox);
            base.Controls.Add(this.mLoginTextBox);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.mAuthTypeComboBox);
            base.Controls.Add(this.mServerTextBox);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SqlServerSelectDialog";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select SQL Server";
            base.Load += new EventHandler(this.SqlServerSelectDialog_Load);
            base.FormClosing += new FormClosingEventHandler(this.SqlServerSelectDialog_FormClosing);
            ((ISupportInitialize)this.mErrorProvider).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Set only by a successful worker run and handed out by GetConnectionInfo.
        /// </summary>
        private DatabaseInfoCollection _databaseInfoList;
        /// <summary>
        /// Created once per dialog, so IsBusy in StartBw covers every attempt made while the form
        /// is open.
        /// </summary>
        private BackgroundWorker _bw;
        private Label label1;
        private TextBox mServerTextBox;
        private ComboBox mAuthTypeComboBox;
        private Label label2;
        private Label label3;
        private Label label4;
        private TextBox mLoginTextBox;
        private TextBox mPasswordTextBox;
        private Button mOKButton;
        private Button mCancelButton;
        private ErrorProvider mErrorProvider;
        private AnimatedPictureBox mAnimatedPictureBox;
        private Label mMessageLabel;

        /// <summary>
        /// A snapshot of the inputs passed to the worker through RunWorkerAsync.
        /// </summary>
        private struct BwArgs
        {
            /// <summary>
            /// Copied from mServerTextBox untrimmed, so surrounding spaces reach ValidateSqlServer
            /// as typed.
            /// </summary>
            public string ServerName;
            public SqlServerAuthType AuthType;
            public string Login;
            public string Password;
        }

        /// <summary>
        /// DatabaseInfoList is set only when Succeed is true; ErrorMessage only when it is false.
        /// </summary>
        private struct BwResult
        {
            public bool Succeed;
            public DatabaseInfoCollection DatabaseInfoList;
            public string ErrorMessage;
        }
    }
}
