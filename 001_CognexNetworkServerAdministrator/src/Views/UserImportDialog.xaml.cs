/*
 * Lets the user tick users for import in a grid, then confirm or cancel. Each way of changing the
 * ticks (a mouse press on the grid, a checkbox click, Space on the highlighted row) ends in
 * SelectedUsersChanged so the view model can react to the new selection. OK closes with true only
 * when ValidateImportedItems passes, otherwise focus returns to the grid; both closing paths
 * untick every user in ADUsers, so a later showing with the same view model starts with nothing
 * ticked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Cognex.NetworkServer.Administrator.Client.ViewModels;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    /// <summary>
    /// Displays a user selection/import interface, using data from either
    /// the local machine or a Active Directory server.
    /// </summary>
    public partial class UserImportDialog : ChildWindow
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public UserImportDialog()
        {
            this.GetType().Assembly.GetTypes();
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext has another type; only a null DataContext is
            // skipped.
            var viewModel = (UserImportDialogViewModel)DataContext;

            if (viewModel != null)
            {
                if (viewModel.ValidateImportedItems())
                {
                    DialogResult = true;
                    ClearSelectedUsers();
                }
                else
                {
                    // On failed validation the dialog stays open and the grid gets focus so the
                    // selection can be adjusted.
                    dataGrid1.Focus();
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ClearSelectedUsers();
            DialogResult = false;
        }

        private void ClearSelectedUsers()
        {
            var viewModel = (UserImportDialogViewModel)DataContext;

            if (viewModel != null)
            {
                foreach (var item in viewModel.ADUsers)
                {
                    item.Selected = false;
                }
                // Raised once after the whole batch is unticked rather than once per item.
                viewModel.SelectedUsersChanged();
            }
        }

        #region for Abort #2121
        private void dataGrid1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (UserImportDialogViewModel)DataContext;

            if (viewModel != null)
            {
                viewModel.SelectedUsersChanged();
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (UserImportDialogViewModel)DataContext;

            if (viewModel != null)
            {
                viewModel.SelectedUsersChanged();
            }
        }

        private void dataGrid1_KeyDown(object sender, KeyEventArgs e)
        {
            // The type check also covers the case of no highlighted row, where SelectedItem is
            // null.
            if (e.Key == Key.Space && dataGrid1.SelectedItem is UserImportItem)
            {
                (dataGrid1.SelectedItem as UserImportItem).Selected = !((dataGrid1.SelectedItem as UserImportItem).Selected);

                var viewModel = (UserImportDialogViewModel)DataContext;

                if (viewModel != null)
                {
                    viewModel.SelectedUsersChanged();
                }
            }
        }
        #endregion

    }
}
