/*
 * Password-policy dialog that closes with DialogResult true only when its data form validates, and
 * with false on Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class PasswordPolicyDialog : ChildWindow
    {
        public PasswordPolicyDialog()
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

        /// <summary>
        /// Escape maps to Cancel, and Enter maps to OK only while the OK button is enabled, through
        /// the same validation.
        /// </summary>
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
