/*
 * Device-group dialog that sets DialogResult true when its data form validates, and false on
 * Cancel. Escape and Enter are routed to those same handlers, with Enter acting only while the OK
 * button is enabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class DeviceGroupDialog : ChildWindow
    {
        public DeviceGroupDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataForm.ValidateItem())
            {
                DialogResult = true;
                // The busy indicator is switched on only after the input has validated and
                // DialogResult has been set.
                this.busyIndicator.IsBusy = true;                           
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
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
    }
}
