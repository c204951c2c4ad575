/*
 * Dialog that closes with DialogResult true only when its data form validates, and with false on
 * Cancel. Escape acts as Cancel, and Enter acts as OK but only while the OK button is enabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class AuditSettingsDialog : ChildWindow
    {
        public AuditSettingsDialog()
        {
            InitializeComponent();
            
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataForm.ValidateItem())
            {
                // The form is collapsed only on a valid result; an invalid form stays visible and
                // the window stays open.
                this.dataForm.Visibility = Visibility.Collapsed;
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
                // Enter goes through the same handler as the button, so it is subject to the same
                // validation.
                this.OKButton_Click(sender, e);
            }
        }
    }
}
