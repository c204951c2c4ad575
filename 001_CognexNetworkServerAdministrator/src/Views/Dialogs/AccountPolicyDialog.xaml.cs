/*
 * Hosts the account policy form in a child window and closes with a true result only when the form
 * validates, or with false on cancel. Escape reuses the cancel handler and Enter the OK handler
 * while OK is enabled, so the keyboard takes the same validation path as the buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cognex.NetworkServer.Administrator.Client.Views.Dialogs
{
    public partial class AccountPolicyDialog : ChildWindow
    {
        public AccountPolicyDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // If validation fails, DialogResult stays unset and the window stays open for
            // corrections.
            if (this.dataForm.ValidateItem())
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
        private void ChildWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.CancelButton_Click(sender, e);
            }
            else if ((e.Key== Key.Enter) && OKButton.IsEnabled)
            {
                this.OKButton_Click(sender, e);
            }
        }
    }
}
