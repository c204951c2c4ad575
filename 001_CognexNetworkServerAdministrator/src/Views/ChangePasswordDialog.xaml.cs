/*
 * Password-change dialog that closes with DialogResult true only when its data form validates, and
 * with false on Cancel. Escape maps to Cancel, and Enter maps to OK while the OK button is
 * enabled. Whenever a password box gains focus, both password fields in the
 * ChangePasswordDialogViewModel are cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cognex.NetworkServer.Administrator.Client.ViewModels;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class ChangePasswordDialog : ChildWindow
    {
        public ChangePasswordDialog()
        {
            InitializeComponent();           
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataForm.ValidateItem())
            {
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;

        }

        private void ChildWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.CancelButton_Click(sender, e);
            }
            else if (e.Key == Key.Enter && this.OKButton.IsEnabled == true)
            {
                this.OKButton_Click(sender, e);
            }
        }

        private void PasswordBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cast requires the DataContext to be a ChangePasswordDialogViewModel. Both fields
            // are emptied so the password and its confirmation are always typed again together.
            var viewModel = (ChangePasswordDialogViewModel)this.DataContext;
            viewModel.Password1 = String.Empty;
            viewModel.Password2 = String.Empty;
        }
    }
}
