/*
 * Windows Forms page that turns five button clicks into parameterless events and exposes check
 * boxes, button states and password text as plain properties, so a presenter can drive it without
 * touching controls.
 */
using System;
using System.Windows.Forms;

namespace Cognex.NetworkServer.Manager
{
    /// <summary>
    /// The services page: start and stop the services, their start settings, and the adminserver
    /// user. ServicesPresenter does the work.
    /// </summary>
    public partial class ServicesView : UserControl
    {
        public ServicesView()
        {
            // Runs before the handlers are attached, since those handlers use the button fields.
            InitializeComponent();

            // With no subscriber, the null-conditional Invoke makes a click do nothing.
            _configureButton.Click += (sender, e) => ConfigureServices?.Invoke();
            _startButton.Click += (sender, e) => StartServices?.Invoke();
            _stopButton.Click += (sender, e) => StopServices?.Invoke();
            _resetButton.Click += (sender, e) => ResetDefaultUser?.Invoke();
            _setPasswordButton.Click += (sender, e) => SetDefaultUserPassword?.Invoke();
        }

        public event Action ConfigureServices;

        public event Action StartServices;

        public event Action StopServices;

        public event Action ResetDefaultUser;

        public event Action SetDefaultUserPassword;

        public bool AreServicesRunning
        {
            get { return _runningCheckBox.Checked; }
            // Setting this only changes the box shown; services start and stop through the events.
            set { _runningCheckBox.Checked = value; }
        }

        public bool IsStartEnabled
        {
            get { return _startButton.Enabled; }
            set { _startButton.Enabled = value; }
        }

        public bool IsStopEnabled
        {
            get { return _stopButton.Enabled; }
            set { _stopButton.Enabled = value; }
        }

        public bool AutoServicesStart
        {
            get { return _autoStartCheckBox.Checked; }
            set { _autoStartCheckBox.Checked = value; }
        }

        /// <summary>
        /// There is no setter: the presenter reads the box but cannot set it.
        /// </summary>
        public bool AutoRestartService
        {
            get { return _autoRestartCheckBox.Checked; }
        }

        /// <summary>
        /// Enables the password boxes and the set button.
        /// </summary>
        public bool IsSetAdminEnabled
        {
            get { return _setPasswordButton.Enabled; }
            // The chained assignment gives all four controls the same value. The getter reads only
            // the button, so it matches the others only while nothing else changes them.
            set { _currentPasswordTextBox.Enabled = _newPasswordTextBox.Enabled = _verifyPasswordTextBox.Enabled = _setPasswordButton.Enabled = value; }
        }

        public bool IsResetAdminEnabled
        {
            get { return _resetButton.Enabled; }
            set { _resetButton.Enabled = value; }
        }

        public string CurrentPassword
        {
            // Returns the box's text as typed, which is an empty string when nothing was entered.
            get { return _currentPasswordTextBox.Text; }
            set { _currentPasswordTextBox.Text = value; }
        }

        public string NewPassword
        {
            get { return _newPasswordTextBox.Text; }
            // Assigning an empty string clears the box, for example after a password was set.
            set { _newPasswordTextBox.Text = value; }
        }

        public string VerifyPassword
        {
            get { return _verifyPasswordTextBox.Text; }
            set { _verifyPasswordTextBox.Text = value; }
        }
    }
}
