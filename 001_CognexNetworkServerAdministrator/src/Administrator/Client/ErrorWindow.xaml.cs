using System;
using System.Windows;
using System.Windows.Controls;

namespace Administrator.Client
{
    /// <summary>
    /// Error dialog: a readable message, and below it the technical details when
    /// ShowErrorDetails is set and there are any.
    /// </summary>
    public partial class ErrorWindow : ChildWindow
    {
        /// <summary>
        /// App.ShowError sets this before each error: true only while a debugger is attached.
        /// </summary>
        public static bool ShowErrorDetails { get; set; }

        private ErrorWindow(string message, string details)
        {
            InitializeComponent();
            Title = ErrorResources.ErrorWindowTitle;
            IntroductoryText.Text = message;
            LabelText.Text = ErrorResources.ErrorWindowErrorDetails;
            ErrorTextBox.Text = details ?? string.Empty;
            DetailsPanel.Visibility = ShowErrorDetails && details != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows a message that is already readable text, without details.
        /// </summary>
        public static void CreateNew(string message)
        {
            new ErrorWindow(message, null).Show();
        }

        /// <summary>
        /// Shows the generic error text, with the exception as its details.
        /// </summary>
        public static void CreateNew(Exception exception)
        {
            new ErrorWindow(ErrorResources.ErrorWindowGenericError, exception.ToString()).Show();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
