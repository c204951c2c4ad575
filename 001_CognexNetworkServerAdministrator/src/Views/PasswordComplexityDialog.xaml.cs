using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Cognex.NetworkServer.Administrator.Client.Helpers;
using System.Windows.Media;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class PasswordComplexityDialog : ChildWindow
    {
        /// <summary>
        /// Replacement editor for PasswordRequiredLength, created while the DataForm generates its
        /// fields.
        /// </summary>
        private TextBox passwordLengthTextBox;

        public PasswordComplexityDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes only when the form validates.
        /// </summary>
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
        /// Escape cancels. Enter submits only while OK is enabled.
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
        //Set the text cursor(caret) because DataForm is setting the caret to transparent when nested in ChildWindow.
        //There is a layout issue where the caret is not visible in the textbox of the field that has errors.
        //The passwordLength binding is set to update its source on every property change.
        private void dataForm_AutoGeneratingField(object sender, System.Windows.Controls.DataFormAutoGeneratingFieldEventArgs e)
        {
            SolidColorBrush mySolidColorBrush = new SolidColorBrush();
            mySolidColorBrush.Color = Colors.Black;
            // Only the required-length field gets the custom TextBox. Its binding updates the
            // source on every keystroke, so validation runs while the user types instead of
            // waiting for focus to leave the field.
            if (e.PropertyName == "PasswordRequiredLength")
            {
                passwordLengthTextBox = new TextBox();
                // A black caret brush keeps the caret visible inside the nested DataForm.
                passwordLengthTextBox.CaretBrush = mySolidColorBrush;
                e.Field.ReplaceTextBox(passwordLengthTextBox, TextBox.TextProperty, (binding) => { binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged; });
            }
        }      
    }
}
