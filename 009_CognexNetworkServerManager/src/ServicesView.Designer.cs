namespace Cognex.NetworkServer.Manager
{
    public partial class ServicesView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox _servicesGroupBox;
        private System.Windows.Forms.CheckBox _runningCheckBox;
        private System.Windows.Forms.Button _startButton;
        private System.Windows.Forms.Button _stopButton;
        private System.Windows.Forms.CheckBox _autoStartCheckBox;
        private System.Windows.Forms.CheckBox _autoRestartCheckBox;
        private System.Windows.Forms.Button _configureButton;
        private System.Windows.Forms.GroupBox _adminGroupBox;
        private System.Windows.Forms.Label _currentPasswordLabel;
        private System.Windows.Forms.TextBox _currentPasswordTextBox;
        private System.Windows.Forms.Label _newPasswordLabel;
        private System.Windows.Forms.TextBox _newPasswordTextBox;
        private System.Windows.Forms.Label _verifyPasswordLabel;
        private System.Windows.Forms.TextBox _verifyPasswordTextBox;
        private System.Windows.Forms.Button _setPasswordButton;
        private System.Windows.Forms.Button _resetButton;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._servicesGroupBox = new System.Windows.Forms.GroupBox();
            this._runningCheckBox = new System.Windows.Forms.CheckBox();
            this._startButton = new System.Windows.Forms.Button();
            this._stopButton = new System.Windows.Forms.Button();
            this._autoStartCheckBox = new System.Windows.Forms.CheckBox();
            this._autoRestartCheckBox = new System.Windows.Forms.CheckBox();
            this._configureButton = new System.Windows.Forms.Button();
            this._adminGroupBox = new System.Windows.Forms.GroupBox();
            this._currentPasswordLabel = new System.Windows.Forms.Label();
            this._currentPasswordTextBox = new System.Windows.Forms.TextBox();
            this._newPasswordLabel = new System.Windows.Forms.Label();
            this._newPasswordTextBox = new System.Windows.Forms.TextBox();
            this._verifyPasswordLabel = new System.Windows.Forms.Label();
            this._verifyPasswordTextBox = new System.Windows.Forms.TextBox();
            this._setPasswordButton = new System.Windows.Forms.Button();
            this._resetButton = new System.Windows.Forms.Button();
            this._servicesGroupBox.SuspendLayout();
            this._adminGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _servicesGroupBox
            // 
            this._servicesGroupBox.Controls.Add(this._runningCheckBox);
            this._servicesGroupBox.Controls.Add(this._startButton);
            this._servicesGroupBox.Controls.Add(this._stopButton);
            this._servicesGroupBox.Controls.Add(this._autoStartCheckBox);
            this._servicesGroupBox.Controls.Add(this._autoRestartCheckBox);
            this._servicesGroupBox.Controls.Add(this._configureButton);
            this._servicesGroupBox.Location = new System.Drawing.Point(8, 8);
            this._servicesGroupBox.Name = "_servicesGroupBox";
            this._servicesGroupBox.Size = new System.Drawing.Size(344, 132);
            this._servicesGroupBox.Text = "Services";
            // 
            // _runningCheckBox
            // 
            this._runningCheckBox.AutoCheck = false;
            this._runningCheckBox.Location = new System.Drawing.Point(12, 20);
            this._runningCheckBox.Name = "_runningCheckBox";
            this._runningCheckBox.Size = new System.Drawing.Size(200, 24);
            this._runningCheckBox.Text = "Services running";
            // 
            // _startButton
            // 
            this._startButton.Location = new System.Drawing.Point(12, 46);
            this._startButton.Name = "_startButton";
            this._startButton.Size = new System.Drawing.Size(80, 26);
            this._startButton.Text = "Start";
            // 
            // _stopButton
            // 
            this._stopButton.Location = new System.Drawing.Point(98, 46);
            this._stopButton.Name = "_stopButton";
            this._stopButton.Size = new System.Drawing.Size(80, 26);
            this._stopButton.Text = "Stop";
            // 
            // _autoStartCheckBox
            // 
            this._autoStartCheckBox.Location = new System.Drawing.Point(12, 78);
            this._autoStartCheckBox.Name = "_autoStartCheckBox";
            this._autoStartCheckBox.Size = new System.Drawing.Size(230, 24);
            this._autoStartCheckBox.Text = "Start the services automatically";
            // 
            // _autoRestartCheckBox
            // 
            this._autoRestartCheckBox.Checked = true;
            this._autoRestartCheckBox.Location = new System.Drawing.Point(12, 100);
            this._autoRestartCheckBox.Name = "_autoRestartCheckBox";
            this._autoRestartCheckBox.Size = new System.Drawing.Size(230, 24);
            this._autoRestartCheckBox.Text = "Restart the services on failure";
            // 
            // _configureButton
            // 
            this._configureButton.Location = new System.Drawing.Point(252, 98);
            this._configureButton.Name = "_configureButton";
            this._configureButton.Size = new System.Drawing.Size(80, 26);
            this._configureButton.Text = "Apply";
            // 
            // _adminGroupBox
            // 
            this._adminGroupBox.Controls.Add(this._currentPasswordLabel);
            this._adminGroupBox.Controls.Add(this._currentPasswordTextBox);
            this._adminGroupBox.Controls.Add(this._newPasswordLabel);
            this._adminGroupBox.Controls.Add(this._newPasswordTextBox);
            this._adminGroupBox.Controls.Add(this._verifyPasswordLabel);
            this._adminGroupBox.Controls.Add(this._verifyPasswordTextBox);
            this._adminGroupBox.Controls.Add(this._setPasswordButton);
            this._adminGroupBox.Controls.Add(this._resetButton);
            this._adminGroupBox.Location = new System.Drawing.Point(8, 148);
            this._adminGroupBox.Name = "_adminGroupBox";
            this._adminGroupBox.Size = new System.Drawing.Size(344, 148);
            this._adminGroupBox.Text = "adminserver user";
            // 
            // _currentPasswordLabel
            // 
            this._currentPasswordLabel.Location = new System.Drawing.Point(12, 24);
            this._currentPasswordLabel.Name = "_currentPasswordLabel";
            this._currentPasswordLabel.Size = new System.Drawing.Size(112, 20);
            this._currentPasswordLabel.Text = "Current password";
            // 
            // _currentPasswordTextBox
            // 
            this._currentPasswordTextBox.UseSystemPasswordChar = true;
            this._currentPasswordTextBox.Location = new System.Drawing.Point(130, 21);
            this._currentPasswordTextBox.Name = "_currentPasswordTextBox";
            this._currentPasswordTextBox.Size = new System.Drawing.Size(202, 20);
            // 
            // _newPasswordLabel
            // 
            this._newPasswordLabel.Location = new System.Drawing.Point(12, 52);
            this._newPasswordLabel.Name = "_newPasswordLabel";
            this._newPasswordLabel.Size = new System.Drawing.Size(112, 20);
            this._newPasswordLabel.Text = "New password";
            // 
            // _newPasswordTextBox
            // 
            this._newPasswordTextBox.UseSystemPasswordChar = true;
            this._newPasswordTextBox.Location = new System.Drawing.Point(130, 49);
            this._newPasswordTextBox.Name = "_newPasswordTextBox";
            this._newPasswordTextBox.Size = new System.Drawing.Size(202, 20);
            // 
            // _verifyPasswordLabel
            // 
            this._verifyPasswordLabel.Location = new System.Drawing.Point(12, 80);
            this._verifyPasswordLabel.Name = "_verifyPasswordLabel";
            this._verifyPasswordLabel.Size = new System.Drawing.Size(112, 20);
            this._verifyPasswordLabel.Text = "Verify password";
            // 
            // _verifyPasswordTextBox
            // 
            this._verifyPasswordTextBox.UseSystemPasswordChar = true;
            this._verifyPasswordTextBox.Location = new System.Drawing.Point(130, 77);
            this._verifyPasswordTextBox.Name = "_verifyPasswordTextBox";
            this._verifyPasswordTextBox.Size = new System.Drawing.Size(202, 20);
            // 
            // _setPasswordButton
            // 
            this._setPasswordButton.Location = new System.Drawing.Point(122, 110);
            this._setPasswordButton.Name = "_setPasswordButton";
            this._setPasswordButton.Size = new System.Drawing.Size(100, 26);
            this._setPasswordButton.Text = "Set password";
            // 
            // _resetButton
            // 
            this._resetButton.Location = new System.Drawing.Point(228, 110);
            this._resetButton.Name = "_resetButton";
            this._resetButton.Size = new System.Drawing.Size(104, 26);
            this._resetButton.Text = "Reset to default";
            // 
            // ServicesView
            // 
            this.Controls.Add(this._servicesGroupBox);
            this.Controls.Add(this._adminGroupBox);
            this.Name = "ServicesView";
            this.Size = new System.Drawing.Size(360, 304);
            this._servicesGroupBox.ResumeLayout(false);
            this._adminGroupBox.ResumeLayout(false);
            this._adminGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
