/*
 * Child window for adding or updating a user, whose DataContext is set by the code that opens it.
 * OK closes it only after the form validates. Escape and Enter map to Cancel and OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cognex.NetworkServer.Administrator.Client.ViewModels;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class UserDialog : ChildWindow
    {
        public UserDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // When validation fails the dialog stays open, so the form can show its errors.
            if (userForm.ValidateItem())
            {
                // The form is hidden behind the busy indicator before DialogResult closes the
                // window.
                busyIndicator1.IsBusy = true;
                userForm.Visibility = System.Windows.Visibility.Collapsed;
                DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void AddUpdateUserWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CancelButton_Click(sender, e);
            }
            else
                if (e.Key == Key.Enter && OKButton.IsEnabled)
            {
                OKButton_Click(sender, e);
            }
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // With no UserDialogViewModel as DataContext the focus has no effect.
            UserDialogViewModel model = DataContext as UserDialogViewModel;
            if (model != null)
            {
                // Focusing either password box clears both values, so the user retypes the
                // password and its confirmation together.
                model.Password1 = string.Empty;
                model.Password2 = string.Empty;
            }
        }
    }
}
