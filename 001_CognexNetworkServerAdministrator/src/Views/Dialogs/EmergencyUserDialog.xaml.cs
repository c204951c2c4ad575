/*
 * Edits an emergency user in a child window. OK closes with a true result only after the user form
 * validates, Cancel closes with false, and Escape and Enter reuse those two handlers. Focusing a
 * password box empties both password fields on the bound view model, so the entry and its
 * confirmation are typed again together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Cognex.NetworkServer.Administrator.Client.ViewModels.Dialogs;

namespace Cognex.NetworkServer.Administrator.Client.Views.Dialogs
{
    public partial class EmergencyUserDialog : ChildWindow
    {
        public EmergencyUserDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // userForm has validation logic
            if (this.userForm.ValidateItem())
            {
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Dialog keyboard support for OK and Cancel. "Esc" closes the dialog without
        /// doing anything. "Enter" accepts changes.
        /// </summary>
        private void AddUpdateUserWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.CancelButton_Click(sender, e);
            }
            else if ((e.Key == Key.Enter) && OKButton.IsEnabled)
            {
                this.OKButton_Click(sender, e);
            }
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null when DataContext is not this view model, and then nothing is
            // cleared.
            EmergencyUserDialogViewModel viewModel = DataContext as EmergencyUserDialogViewModel;

            if (viewModel!= null)
            {
                // Both fields are emptied, not just the focused one, so a new password is not
                // compared against an old confirmation.
                viewModel.Password1 = string.Empty;
                viewModel.Password2 = string.Empty;
            }
        }
    }
}
