/*
 * Lists, creates and restores server backups through the configuration client from
 * ConnectionManager.Default, using its Begin/End asynchronous calls. Each public method sets
 * IsBusy, then starts a request and passes the client as the async state. The matching callback
 * casts that state back and completes the call through FailSafe.Query. The backup list is then
 * written to BackupItems on the UI thread, and a finished backup runs Load again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

namespace Cognex.NetworkServer.Administrator.Client.Framework.DataLayer
{
    public partial class BackupRestoreService : ObservableObject, IBusy
    {
        private bool _isBusy;
        /// <summary>
        /// Starts empty, so bindings have a collection before the first Load returns.
        /// </summary>
        private ObservableCollection<string> _backupItems = new ObservableCollection<string>();

        public ObservableCollection<string> BackupItems
        {
            get { return _backupItems; }
            set
            {
                _backupItems = value;
                RaisePropertyChanged("BackupItems");
            }
        }

        public void Load()
        {
            IsBusy = true;

            var configurationClient = ConnectionManager.Default.ServiceConfigurator;
            configurationClient.Begin_GetBackups(GetBackupsCallback, configurationClient);
        }

        private void GetBackupsCallback(IAsyncResult result)
        {
            var configurationClient = (IServiceConfigurator)result.AsyncState;
            List<string> backupList = FailSafe.Query(configurationClient.End_GetBackups, result, this);
            // A null result leaves the current BackupItems as they are.
            if (backupList != null)
            {
                DispatcherHelper.RunAsync(() =>
                {
                    // A new collection is assigned rather than cleared, so the setter raises
                    // change notification for bound views.
                    BackupItems = new ObservableCollection<string>();
                    foreach (string item in backupList)
                    {
                        BackupItems.Add(item);
                    }
                });
            }
        }

        public void CreateBackup()
        {
            IsBusy = true;

            var configurationClient = ConnectionManager.Default.ServiceConfigurator;
            configurationClient.Begin_Backup(BackupCallback, configurationClient);
        }

        public void RestoreBackup(string selectedBackup)
        {
            IsBusy = true;

            var configurationClient = ConnectionManager.Default.ServiceConfigurator;
            // selectedBackup is passed unchanged to the service as the backup to restore.
            configurationClient.Begin_Restore(selectedBackup, RestoreCallback, configurationClient);
        }

        private void BackupCallback(IAsyncResult result)
        {
            var configurationClient = (IServiceConfigurator)result.AsyncState;
            FailSafe.Query(configurationClient.End_Backup, result, this);
            // The list is read again on the UI thread, so it shows the new backup.
            DispatcherHelper.RunAsync(Load);
        }

        private void RestoreCallback(IAsyncResult result)
        {
            var configurationClient = (IServiceConfigurator)result.AsyncState;
            // Unlike BackupCallback, this does not reload the list; it only completes the end
            // call.
            FailSafe.Query(configurationClient.End_Restore, result, this);
        }

        /// <summary>
        /// Implements IBusy; each public request sets it true, and every set raises IsBusy change
        /// notification.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
    }
}
