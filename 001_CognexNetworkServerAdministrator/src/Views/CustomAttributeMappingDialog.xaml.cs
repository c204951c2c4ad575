/*
 * A modal child window that only reports the user's choice: setting DialogResult closes it, with
 * true for OK and false for Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class CustomAttributeMappingDialog : ChildWindow
    {
        public CustomAttributeMappingDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
