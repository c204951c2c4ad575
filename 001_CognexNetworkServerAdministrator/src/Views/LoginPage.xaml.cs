using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight.Threading;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class LoginView : Page
    {
        // since the login form will call its validate method in both
        // validateingItem, and itemvalidated events, set this flag if we
        // want the operation to be a real login attempt, and not a validation operation
        private bool _validationTriggeredByLoginButton;

        public LoginView()
        {
            InitializeComponent();
            this.DataContext = LoginViewModel.Instance;
        }

        /// <summary>
        /// Subscribe on load and unsubscribe on unload. The singleton view model outlives the page,
        /// so otherwise old pages would keep receiving LoginFinished.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            LoginViewModel model = DataContext as LoginViewModel;
            if (model != null)
            {
                model.LoginFinished += Login_LoginFinished;
            }
        }

        private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            LoginViewModel model = DataContext as LoginViewModel;
            if (model != null)
            {
                model.LoginFinished -= Login_LoginFinished;
            }
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before the login starts, so the validation that follows the login result is
            // allowed through in loginForm_ValidatingItem.
            _validationTriggeredByLoginButton = true;

            LoginViewModel viewModel = DataContext as LoginViewModel;
            if (viewModel != null)
            {
                viewModel.LoginOperation();
            }
        }

        /// <summary>
        /// a method to run when the login process has been completed.
        /// due to onunhandled exceptions need to be run on the main thread,
        /// it is easiest to push them all to the main thread
        /// </summary>
        private void Login_LoginFinished()
        {
            // LoginFinished may arrive off the UI thread, so validation, and any exception it
            // raises, is marshalled to the dispatcher.
            DispatcherHelper.RunAsync(() =>
            {
                loginForm.ValidateItem();
            });
        }

        private void LoginWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter only submits while the login button is enabled.
            if (e.Key == Key.Enter && loginButton.IsEnabled)
            {
                LoginButton_Click(sender, e);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Set the installer link before the model handles navigation.
            SetCertificateDetectionUrl();

            LoginViewModel model = DataContext as LoginViewModel;
            if (model != null)
            {
                model.OnNavigatedTo(e);
            }
        }

        void SetCertificateDetectionUrl()
        {
            try
            {
                // The installer link uses the host that served the application, on the fixed
                // unsecured port. If no valid URI can be built, the link is hidden.
                Uri installer = new Uri("http://" + Application.Current.Host.Source.Host + ":" + SolutionConfiguration.UnSecurePort + "/Admin/Cognex Certificate Authority Installer.exe");
                CertificateDetectionLink.NavigateUri = installer;
                CertificateDetectionLink.TargetName = "_blank";
            }
            catch (UriFormatException)
            {
                // hosted in a browser environment... cant see the host
                CertificateDetectionLink.Visibility = Visibility.Collapsed;
            }
        }

        private void passwordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Select the whole password so typing replaces it.
            if (sender != null && sender is PasswordBox)
            {
                ((PasswordBox)sender).SelectAll();
            }
        }

        private void userNameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                TextBox tb = sender as TextBox;
                // Select only when there is text, so focusing an empty box changes nothing.
                if ((tb != null) && (tb.Text.Length > 0))
                {
                    tb.SelectAll();
                }
            }
        }

        /// <summary>
        /// Any validation not started by a login click is cancelled. The flag is cleared either
        /// way, so one click admits exactly one validation.
        /// </summary>
        private void loginForm_ValidatingItem(object sender, CancelEventArgs e)
        {
            if (!_validationTriggeredByLoginButton)
            {
                e.Cancel = true;
            }

            _validationTriggeredByLoginButton = false;
        }
    }
}
