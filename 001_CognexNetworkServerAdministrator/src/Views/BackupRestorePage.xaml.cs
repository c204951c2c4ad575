/*
 * Binds the backup and restore page to the shared BackupRestoreViewModel instance. The page
 * forwards the list's newly selected backup name into the view model's SelectedBackupItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    /// <summary>
    /// Backup and restore page
    /// </summary>
    public partial class BackupSettingsView : Page
    {
        public BackupSettingsView()
        {
            InitializeComponent();
            DataContext = BackupRestoreViewModel.Instance;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {

        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BackupRestoreViewModel model = (BackupRestoreViewModel)DataContext;
            // A deselection with no added item leaves the previous SelectedBackupItem in place.
            // Only the first added item counts, and it must be a string.
            if (e.AddedItems.Count > 0)
            {
                string selectedItem = (string)e.AddedItems[0];
                model.SelectedBackupItem = selectedItem;
            }
        }
    }

}
