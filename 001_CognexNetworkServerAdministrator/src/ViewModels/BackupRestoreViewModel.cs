/*
 * Lists server backups, creates new ones and restores a selected one, all through
 * DataStore.Backups. Both commands require the CDSSERVERSETTINGS privilege, and Restore also needs
 * a non-empty SelectedBackupItem. Each PropertyChanged from the store is forwarded as IsBusy and
 * BackupItems changes, so the view re-reads both.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight.Command;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class BackupRestoreViewModel : PageBase<BackupRestoreViewModel>
    {
        public static BackupRestoreViewModel Instance
        {
            get
            {
                return SingletonInstance ?? CreateInstance(new BackupRestoreViewModel());
            }
        }

        /// <summary>
        /// Starts empty, which keeps Restore disabled until an item is chosen.
        /// </summary>
        string _selectBackupItem = string.Empty;

        private BackupRestoreViewModel()
        {
            RestoreCommand = new RelayCommand(RestoreBackup, () => !string.IsNullOrEmpty(SelectedBackupItem) && Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS));
            BackupCommand = new RelayCommand(CreateBackup, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS));

            DataStore.Backups.PropertyChanged += IsBusyChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            DataStore.Backups.PropertyChanged -= IsBusyChanged;
        }
        /// <summary>
        /// Loads only outside the designer and only for a user holding CDSSERVERSETTINGS.
        /// </summary>
        public override void LoadPageData()
        {
            if (!IsInDesignMode && Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS))
                DataStore.Backups.Load();
        }

        private void CreateBackup()
        {
            // BusyMessage has no notification of its own, so it is raised here before the store
            // call starts the backup.
            BusyMessage = ApplicationStrings.Creating_Backup; RaisePropertyChanged("BusyMessage");
            DataStore.Backups.CreateBackup();
        }

        private void RestoreBackup()
        {
            BusyMessage = ApplicationStrings.Restoring_Backup; RaisePropertyChanged("BusyMessage");
            DataStore.Backups.RestoreBackup(SelectedBackupItem);
        }

        public ObservableCollection<string> BackupItems
        {
            get { return DataStore.Backups.BackupItems; }
        }


        public string SelectedBackupItem
        {
            get { return _selectBackupItem; }
            set
            {
                if (_selectBackupItem == value) return;
                _selectBackupItem = value;
                // Restore's CanExecute reads this value, so it is re-queried on each change.
                RestoreCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged("SelectedBackupItem");
            }
        }

        public override bool IsBusy
        {
            get
            {
                return DataStore.Backups.IsBusy;
            }
        }

        public string BusyMessage { get; set; }

        private void IsBusyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("IsBusy");
            RaisePropertyChanged("BackupItems");
        }

        public RelayCommand BackupCommand { get; private set; }
        public RelayCommand RestoreCommand { get; private set; }
        public override void Initialize()
        {
            LoadPageData();
        }
    }
}
