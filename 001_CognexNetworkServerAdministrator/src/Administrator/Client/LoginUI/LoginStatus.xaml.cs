/*
 * Shows either the signed-in user's name or a logged-out state, and offers a logout button, all
 * backed by the shared LoginViewModel singleton. The host page calls LoggedIn or LoggedOut to
 * switch visual states. LogOut and IsUserLoggedOut read the DataContext back as a LoginViewModel,
 * so any other DataContext makes LogOut do nothing and IsUserLoggedOut report true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using System.Globalization;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Administrator.Client.LoginUI
{
    public partial class LoginStatus : UserControl
    {
        public LoginStatus()
        {         
            InitializeComponent();
            this.DataContext = LoginViewModel.Instance;
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            this.LogOut();
        }

        public void LogOut()
        {
            LoginViewModel thisModel = this.DataContext as LoginViewModel;
            if (thisModel != null)
            {
                thisModel.LogoutOperation();
            }
        }

        public bool IsUserLoggedOut()
        {
            LoginViewModel thisModel = this.DataContext as LoginViewModel;
            if (thisModel != null)
            {
                return thisModel.LoggedOut;
            }
            // With no view model there is no session to end, so the control counts as logged out.
            return true;
        }

        public void LoggedIn()
        {
            // The user name is passed as an argument, so braces in a name are shown as they are.
            // A null name shows as empty text.
            this.welcomeText.Text = String.Format(CultureInfo.CurrentUICulture, "{0}", Session.CurrentUser.UserName ?? "");
            // Session.CurrentUser must be set before this is called; the state names must match
            // visual states defined in the control's XAML.
            VisualStateManager.GoToState(this, "loggedIn", true);
        }

        public void LoggedOut()
        {
            VisualStateManager.GoToState(this, "loggedOut", true);

        }
    }
}
