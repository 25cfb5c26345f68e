namespace CalviRio {

    partial class AgentConnectForm {

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AgentConnectForm));
            this.mMainPanel = new System.Windows.Forms.Panel();
            this.mDownloadProgress = new System.Windows.Forms.ProgressBar();
            this.mConfigureProxyLabel = new System.Windows.Forms.LinkLabel();
            this.mErrorMessageLabel = new System.Windows.Forms.Label();
            this.mPortTextBox = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.mHeaderImage = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.mRegisterButton = new System.Windows.Forms.Button();
            this.mSignInTitleLabel = new System.Windows.Forms.Label();
            this.mUsernameLabel = new System.Windows.Forms.Label();
            this.mSecurityKeyTextBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.mHostTextBox = new System.Windows.Forms.TextBox();
            this.mClearButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.mAgentName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.mAutorization = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.mRefreshStatus = new System.Windows.Forms.LinkLabel();
            this.mMainPanel.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mHeaderImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // mMainPanel
            // 
            this.mMainPanel.BackColor = System.Drawing.Color.White;
            this.mMainPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.mMainPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mMainPanel.Controls.Add(this.mRefreshStatus);
            this.mMainPanel.Controls.Add(this.mRegisterButton);
            this.mMainPanel.Controls.Add(this.label4);
            this.mMainPanel.Controls.Add(this.label3);
            this.mMainPanel.Controls.Add(this.textBox3);
            this.mMainPanel.Controls.Add(this.label2);
            this.mMainPanel.Controls.Add(this.mAutorization);
            this.mMainPanel.Controls.Add(this.label1);
            this.mMainPanel.Controls.Add(this.mAgentName);
            this.mMainPanel.Controls.Add(this.mClearButton);
            this.mMainPanel.Controls.Add(this.mDownloadProgress);
            this.mMainPanel.Controls.Add(this.mConfigureProxyLabel);
            this.mMainPanel.Controls.Add(this.mErrorMessageLabel);
            this.mMainPanel.Controls.Add(this.mPortTextBox);
            this.mMainPanel.Controls.Add(this.panel3);
            this.mMainPanel.Controls.Add(this.label10);
            this.mMainPanel.Controls.Add(this.label6);
            this.mMainPanel.Controls.Add(this.mSignInTitleLabel);
            this.mMainPanel.Controls.Add(this.mUsernameLabel);
            this.mMainPanel.Controls.Add(this.mSecurityKeyTextBox);
            this.mMainPanel.Controls.Add(this.label7);
            this.mMainPanel.Controls.Add(this.mHostTextBox);
            this.mMainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mMainPanel.Location = new System.Drawing.Point(0, 0);
            this.mMainPanel.Name = "mMainPanel";
            this.mMainPanel.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.mMainPanel.Size = new System.Drawing.Size(438, 424);
            this.mMainPanel.TabIndex = 13;
            // 
            // mDownloadProgress
            // 
            this.mDownloadProgress.Location = new System.Drawing.Point(23, 382);
            this.mDownloadProgress.Name = "mDownloadProgress";
            this.mDownloadProgress.Size = new System.Drawing.Size(359, 14);
            this.mDownloadProgress.TabIndex = 26;
            this.mDownloadProgress.Visible = false;
            this.mDownloadProgress.Click += new System.EventHandler(this.mDownloadProgress_Click);
            // 
            // mConfigureProxyLabel
            // 
            this.mConfigureProxyLabel.AutoSize = true;
            this.mConfigureProxyLabel.Location = new System.Drawing.Point(338, 163);
            this.mConfigureProxyLabel.Name = "mConfigureProxyLabel";
            this.mConfigureProxyLabel.Size = new System.Drawing.Size(81, 13);
            this.mConfigureProxyLabel.TabIndex = 4;
            this.mConfigureProxyLabel.TabStop = true;
            this.mConfigureProxyLabel.Text = "Configure Proxy";
            this.mConfigureProxyLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mConfigureProxyLabel_LinkClicked);
            // 
            // mErrorMessageLabel
            // 
            this.mErrorMessageLabel.BackColor = System.Drawing.Color.Transparent;
            this.mErrorMessageLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mErrorMessageLabel.ForeColor = System.Drawing.Color.Red;
            this.mErrorMessageLabel.Location = new System.Drawing.Point(23, 358);
            this.mErrorMessageLabel.Name = "mErrorMessageLabel";
            this.mErrorMessageLabel.Size = new System.Drawing.Size(359, 22);
            this.mErrorMessageLabel.TabIndex = 25;
            this.mErrorMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.mErrorMessageLabel.Click += new System.EventHandler(this.mErrorMessageLabel_Click);
            // 
            // mPortTextBox
            // 
            this.mPortTextBox.Location = new System.Drawing.Point(271, 156);
            this.mPortTextBox.Name = "mPortTextBox";
            this.mPortTextBox.Size = new System.Drawing.Size(55, 20);
            this.mPortTextBox.TabIndex = 3;
            this.mPortTextBox.Text = "5054";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Transparent;
            this.panel3.Controls.Add(this.mHeaderImage);
            this.panel3.Controls.Add(this.pictureBox2);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(10, 10);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding(0, 5, 5, 0);
            this.panel3.Size = new System.Drawing.Size(416, 53);
            this.panel3.TabIndex = 23;
            // 
            // mHeaderImage
            // 
            this.mHeaderImage.Dock = System.Windows.Forms.DockStyle.Right;
            this.mHeaderImage.Location = new System.Drawing.Point(311, 5);
            this.mHeaderImage.Name = "mHeaderImage";
            this.mHeaderImage.Size = new System.Drawing.Size(100, 48);
            this.mHeaderImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.mHeaderImage.TabIndex = 15;
            this.mHeaderImage.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(0, 5);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(165, 48);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox2.TabIndex = 14;
            this.pictureBox2.TabStop = false;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.ForeColor = System.Drawing.Color.Gray;
            this.label10.Location = new System.Drawing.Point(25, 99);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(319, 15);
            this.label10.TabIndex = 22;
            this.label10.Text = "Enter preferred agent name along with platform host port.";
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label6.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.Gray;
            this.label6.Location = new System.Drawing.Point(10, 404);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(416, 18);
            this.label6.TabIndex = 15;
            this.label6.Text = "© 2006-2009 Sample Company, All Rights Reserved.";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mRegisterButton
            // 
            this.mRegisterButton.Location = new System.Drawing.Point(254, 319);
            this.mRegisterButton.Name = "mRegisterButton";
            this.mRegisterButton.Size = new System.Drawing.Size(75, 23);
            this.mRegisterButton.TabIndex = 6;
            this.mRegisterButton.Text = "Register";
            this.mRegisterButton.UseVisualStyleBackColor = true;
            this.mRegisterButton.Click += new System.EventHandler(this.mRegisterButton_Click);
            // 
            // mSignInTitleLabel
            // 
            this.mSignInTitleLabel.AutoSize = true;
            this.mSignInTitleLabel.BackColor = System.Drawing.Color.Transparent;
            this.mSignInTitleLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mSignInTitleLabel.Location = new System.Drawing.Point(24, 79);
            this.mSignInTitleLabel.Name = "mSignInTitleLabel";
            this.mSignInTitleLabel.Size = new System.Drawing.Size(146, 18);
            this.mSignInTitleLabel.TabIndex = 4;
            this.mSignInTitleLabel.Text = "Agent Configuration";
            // 
            // mUsernameLabel
            // 
            this.mUsernameLabel.AutoSize = true;
            this.mUsernameLabel.BackColor = System.Drawing.Color.Transparent;
            this.mUsernameLabel.Location = new System.Drawing.Point(40, 233);
            this.mUsernameLabel.Name = "mUsernameLabel";
            this.mUsernameLabel.Size = new System.Drawing.Size(69, 13);
            this.mUsernameLabel.TabIndex = 2;
            this.mUsernameLabel.Text = "Security Key:";
            this.mUsernameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mSecurityKeyTextBox
            // 
            this.mSecurityKeyTextBox.Enabled = false;
            this.mSecurityKeyTextBox.Location = new System.Drawing.Point(119, 230);
            this.mSecurityKeyTextBox.Name = "mSecurityKeyTextBox";
            this.mSecurityKeyTextBox.Size = new System.Drawing.Size(209, 20);
            this.mSecurityKeyTextBox.TabIndex = 0;
            this.mSecurityKeyTextBox.Text = "WEFO-WEFOI";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Location = new System.Drawing.Point(35, 159);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(76, 13);
            this.label7.TabIndex = 9;
            this.label7.Text = "Host And Port:";
            // 
            // mHostTextBox
            // 
            this.mHostTextBox.Location = new System.Drawing.Point(117, 156);
            this.mHostTextBox.Name = "mHostTextBox";
            this.mHostTextBox.Size = new System.Drawing.Size(148, 20);
            this.mHostTextBox.TabIndex = 2;
            this.mHostTextBox.Text = "localhost";
            // 
            // mClearButton
            // 
            this.mClearButton.Location = new System.Drawing.Point(130, 319);
            this.mClearButton.Name = "mClearButton";
            this.mClearButton.Size = new System.Drawing.Size(118, 23);
            this.mClearButton.TabIndex = 28;
            this.mClearButton.Text = "Change Platform";
            this.mClearButton.UseVisualStyleBackColor = true;
            this.mClearButton.Click += new System.EventHandler(this.mClearButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(42, 132);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 30;
            this.label1.Text = "Agent Name:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mAgentName
            // 
            this.mAgentName.Enabled = false;
            this.mAgentName.Location = new System.Drawing.Point(117, 129);
            this.mAgentName.Name = "mAgentName";
            this.mAgentName.Size = new System.Drawing.Size(209, 20);
            this.mAgentName.TabIndex = 29;
            this.mAgentName.Text = "<#name>";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(38, 259);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 32;
            this.label2.Text = "Authorization:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // mAutorization
            // 
            this.mAutorization.Enabled = false;
            this.mAutorization.Location = new System.Drawing.Point(119, 256);
            this.mAutorization.Name = "mAutorization";
            this.mAutorization.Size = new System.Drawing.Size(209, 20);
            this.mAutorization.TabIndex = 31;
            this.mAutorization.Text = "Pending From Platform";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(32, 285);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 34;
            this.label3.Text = "Last Successful:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // textBox3
            // 
            this.textBox3.Enabled = false;
            this.textBox3.Location = new System.Drawing.Point(119, 282);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(209, 20);
            this.textBox3.TabIndex = 33;
            this.textBox3.Text = "3/13/2008 1:00pm";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(23, 195);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(114, 18);
            this.label4.TabIndex = 35;
            this.label4.Text = "Platform Status";
            // 
            // mRefreshStatus
            // 
            this.mRefreshStatus.AutoSize = true;
            this.mRefreshStatus.Location = new System.Drawing.Point(337, 237);
            this.mRefreshStatus.Name = "mRefreshStatus";
            this.mRefreshStatus.Size = new System.Drawing.Size(77, 13);
            this.mRefreshStatus.TabIndex = 36;
            this.mRefreshStatus.TabStop = true;
            this.mRefreshStatus.Text = "Refresh Status";
            // 
            // AgentConnectForm
            // 
            this.AcceptButton = this.mRegisterButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(438, 424);
            this.Controls.Add(this.mMainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AgentConnectForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NMS Agent Config";
            this.mMainPanel.ResumeLayout(false);
            this.mMainPanel.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mHeaderImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel mMainPanel;
        private System.Windows.Forms.TextBox mPortTextBox;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button mRegisterButton;
        private System.Windows.Forms.Label mSignInTitleLabel;
        private System.Windows.Forms.TextBox mHostTextBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.PictureBox mHeaderImage;
        private System.Windows.Forms.Label mErrorMessageLabel;
        private System.Windows.Forms.LinkLabel mConfigureProxyLabel;
        private System.Windows.Forms.ProgressBar mDownloadProgress;
        private System.Windows.Forms.Label mUsernameLabel;
        private System.Windows.Forms.TextBox mSecurityKeyTextBox;
        private System.Windows.Forms.Button mClearButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox mAgentName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox mAutorization;
        private System.Windows.Forms.LinkLabel mRefreshStatus;
    }
}
