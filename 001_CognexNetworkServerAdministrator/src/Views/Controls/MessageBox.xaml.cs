using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cognex.NetworkServer.Administrator.Client.Views.Controls
{
    /// <summary>
    /// A control to display a message within the ChildWindow, emulating WPF MessageBox.
    /// Dialog's Result is set to the button selected by the user, and the dialog closes.
    /// </summary>
    public partial class MessageBox : ChildWindow
    {
        public MessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK button event handler. Sets dialog result and closes the dialog.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Result is set before DialogResult closes the window, so the caller reads it in
            // Closed to learn which button was chosen.
            Result = MessageBoxResult.OK;
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel button event handler. Sets dialog result and closes the dialog.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Escape also routes here, so closing by keyboard reports Cancel.
            Result = MessageBoxResult.Cancel;
            this.DialogResult = false;
        }

        /// <summary>
        /// Dialog keyboard support for OK and Cancel. "Esc" closes the dialog without
        /// doing anything. "Enter" accepts changes.
        /// </summary>
        private void ChildWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape is reported as Cancel even when the Cancel button is hidden.
                this.CancelButton_Click(sender, e);
            }
            else if ((e.Key == Key.Enter) && OKButton.IsEnabled)
            {
                // Enter reports OK only while the OK button is enabled.
                this.OKButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Gets or sets the result of the MessageBox.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Shows dialog with OK button only.
        /// </summary>
        public static MessageBox Show(string messageBoxText)
        {
            // Shows an OK-only box with an empty caption.
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        /// <summary>
        /// Shows dialog with given button combination. Show does not wait for the user, so the
        /// shown dialog is returned: its Result holds the chosen button once Closed is raised.
        /// </summary>
        public static MessageBox Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBox msg = new MessageBox();
            msg.Title = caption;
            msg.Message.Text = messageBoxText;

            if (button == MessageBoxButton.OK)
            {
                // OK-only hides Cancel. Escape still reaches the Cancel handler through KeyDown.
                msg.CancelButton.Visibility = Visibility.Collapsed;
            }
            else if (MessageBoxButton.OKCancel == button)
            {
                // Both buttons are made visible explicitly for OKCancel. Any other button value
                // keeps the XAML defaults.
                msg.OKButton.Visibility = Visibility.Visible;
                msg.CancelButton.Visibility = Visibility.Visible;
            }

            msg.Show();
            return msg;
        }
    }
}
