/*
 * Drives the emergency user page as one shared instance with four commands: create, edit, remove
 * and password change. Each command is gated on the session user's CDSMANAGE privilege and, except
 * create, on a selected user. The data lives in DataStore.EmergencyUsers; this class listens to
 * its property and collection events to mirror IsBusy and to auto-select a newly added user.
 * Create and edit open EmergencyUserDialogViewModel, whose OK callback hands the result to
 * DataStore.AddUpdate. Password changes go straight to the server through an asynchronous
 * Begin/End pair. Dispose removes the event handlers added in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels.Dialogs;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.Models;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels.Pages
{
    public class EmergencyUserManagementViewModel : PageBase< EmergencyUserManagementViewModel >
    {
        private LocalUser _currentEmergencyUser;
        /// <summary>
        /// Changes to this collection only refresh the command states.
        /// </summary>
        private ObservableCollection<LocalUser> _listOfSelectedEmergencyUsers;

        static public EmergencyUserManagementViewModel Instance
        {
            get
            {
                // Reuses the instance registered with the base class, creating it on first access.
                return SingletonInstance ?? CreateInstance(new EmergencyUserManagementViewModel());
            }
        }

        private EmergencyUserManagementViewModel()
        {
            CreateEmergencyUserCommand = new RelayCommand(CreateEmergencyUser, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE));
            // The lambdas read CurrentEmergencyUser when they run, not when the command is built,
            // so they act on whichever user is selected at that moment.
            RemoveEmergencyUserCommand = new RelayCommand(() => RemoveEmergencyUser(CurrentEmergencyUser), () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && (CurrentEmergencyUser !=null));
            EditEmergencyUserCommand = new RelayCommand(() => UpdateEmergencyUser(CurrentEmergencyUser), () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && (CurrentEmergencyUser != null));
            ChangeEmergencyUserPasswordCommand = new RelayCommand(() => ChangeEmergencyUserPassword(CurrentEmergencyUser), () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && (CurrentEmergencyUser != null));

            // These subscriptions tie this instance to the shared DataStore until Dispose detaches
            // them.
            DataStore.EmergencyUsers.PropertyChanged += EmergencyUsers_PropertyChanged;
            DataStore.EmergencyUsers.Collection.CollectionChanged += EmergencyUsers_CollectionChanged;
            _listOfSelectedEmergencyUsers = new ObservableCollection<LocalUser>();
            _listOfSelectedEmergencyUsers.CollectionChanged += SelectedEmergencyUsers_CollectionChanged;
        }

        /// <summary>
        /// All wiring happens in the constructor, so there is nothing to do here.
        /// </summary>
        public override void Initialize()
        {

        }

        public override void Dispose()
        {
            base.Dispose();
            DataStore.EmergencyUsers.PropertyChanged -= EmergencyUsers_PropertyChanged;
            DataStore.EmergencyUsers.Collection.CollectionChanged -= EmergencyUsers_CollectionChanged;
            _listOfSelectedEmergencyUsers.CollectionChanged -= SelectedEmergencyUsers_CollectionChanged;
        }


        #region Data members

        public FilteredObservableCollection<LocalUser> EmergencyUsers
        {
            get { return IsInDesignMode ? DesignTimeData.EmergencyUsers : DataStore.EmergencyUsers.FilteredCollection; }
        }

        public LocalUser CurrentEmergencyUser 
        { 
            get
            {
                return _currentEmergencyUser;
            }

            set
            {
                _currentEmergencyUser = value;
                // Null (a cleared selection) refreshes the commands too, so they need a user again.
                RefreshEmergencyUserCommands();

                RaisePropertyChanged("CurrentEmergencyUser");
            }

        }

        public override bool IsBusy
        {
            get
            {
                // Mirrors the store's busy flag. This class keeps no copy of it, so
                // EmergencyUsers_PropertyChanged re-raises the notification.
                return DataStore.EmergencyUsers.IsBusy;
            }
        }

        #endregion

        #region Command Handlers

        public RelayCommand CreateEmergencyUserCommand { get; private set; }
        public RelayCommand EditEmergencyUserCommand { get; private set; }
        public RelayCommand RemoveEmergencyUserCommand { get; private set; }
        public RelayCommand ChangeEmergencyUserPasswordCommand { get; private set; }

        #endregion


        #region Command Implementations

        internal void EmergencyUsers_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Any property change on the store re-raises IsBusy, whichever property actually
            // changed.
            RaisePropertyChanged("IsBusy");
        }

        void EmergencyUsers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Note: When a new Emergency user is added, we are assuming that the asynchronous callback happens on a different
            //thread. As a result, when EmergencyUsers_CollectionChanged method is hit, IsBusy will be TRUE for a
            //short period of time. This means that we can't select it even if the EmergencyUserAdded event is called.
            if (!IsBusy && CurrentEmergencyUser == null && e.NewItems != null)
            {
                // Only the first added item is selected, and only when nothing is selected yet, so
                // an existing selection is never replaced.
                CurrentEmergencyUser = e.NewItems[0] as LocalUser;
            }
        }

        private void SelectedEmergencyUsers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshEmergencyUserCommands();
        }

        private void RefreshEmergencyUserCommands()
        {
            CreateEmergencyUserCommand.RaiseCanExecuteChanged();
            RemoveEmergencyUserCommand.RaiseCanExecuteChanged();
            EditEmergencyUserCommand.RaiseCanExecuteChanged();
            ChangeEmergencyUserPasswordCommand.RaiseCanExecuteChanged();
        }

        internal void CreateEmergencyUser()
        {
            // At or above MAX_LOCAL_USER_COUNT the dialog is not opened. For example, with a limit
            // of 5 and 5 users, only the warning appears.
            if (DataStore.EmergencyUsers.Collection.Count >= SolutionConfiguration.MAX_LOCAL_USER_COUNT)
            {
                System.Windows.MessageBox.Show(String.Format(ApplicationStrings.EmergencyUserMaxCountWarningMessage, SolutionConfiguration.MAX_LOCAL_USER_COUNT), ApplicationStrings.EmergencyUserMaxCountWarningTitle, System.Windows.MessageBoxButton.OK);
            }
            else
            {
                // A fresh LocalUser has no CognexUID, so the dialog opens in creation mode and the
                // validator requires a password.
                EmergencyUserDialogViewModel emDLG = new EmergencyUserDialogViewModel(new LocalUser(), EmergencyUserDialogOK);
                emDLG.ShowWindow();
            }
        }
        
        /// <summary>
        /// Display Change Password dialog. When the result is OK, ChangePasswordOK is called.
        /// </summary>
        internal void ChangeEmergencyUserPassword(LocalUser emergencyUser)
        {
            // The password starts empty. The dialog collects the new one and passes the
            // credentials to ChangePasswordOK.
            var changePasswordDialog = new ChangePasswordDialogViewModel(new UserCredentials(emergencyUser.Login, ""), ChangePasswordOK);
            changePasswordDialog.ShowWindow();
        }

        internal void ChangePasswordOK(UserCredentials userCredentials)
        {
            // Returns before the server replies. The callback later runs ChangePasswordSuccessfull
            // with the same credentials.
            ConnectionManager.Default.LocalUsers.Begin_SetPassword(userCredentials, ar => ChangePasswordSuccessfull(ar, userCredentials), null);
        }

        internal void ChangePasswordSuccessfull(IAsyncResult ar, UserCredentials credentials)
        {
            // A server failure is shown to the user on the UI thread.
            try
            {
                // Failures surface as exceptions from End_SetPassword. A successful change is not
                // reported to the user.
                ConnectionManager.Default.LocalUsers.End_SetPassword(ar);
            }
            catch (Exception ex)
            {
                DispatcherHelper.RunAsync(() => App.ShowError(ex));
            }
        }

        internal void RemoveEmergencyUser(LocalUser emergencyUser)
        {
            // Only an OK answer removes the user. Cancel, or closing the box, leaves the store
            // untouched.
            if (System.Windows.MessageBox.Show(
                ApplicationStrings.RemoveEmergencyUserConfirmation, 
                ApplicationStrings.RemoveEmergencyUserTitle, 
                System.Windows.MessageBoxButton.OKCancel) == 
                System.Windows.MessageBoxResult.OK)
            {                
                DataStore.EmergencyUsers.Remove(emergencyUser);
            }
        }

        internal void UpdateEmergencyUser(LocalUser u)
        {
            // Passes the selected user object itself to the dialog; the OK callback then stores
            // whatever the dialog hands back.
            EmergencyUserDialogViewModel emergencyUserDialogVM = new EmergencyUserDialogViewModel(u, EmergencyUserDialogOK);

            emergencyUserDialogVM.ShowWindow();
        }

        internal void EmergencyUserDialogOK(LocalUser user)
        {
            // The login is passed along with the user, and the same call serves both creation and
            // editing.
            DataStore.EmergencyUsers.AddUpdate(user, user.Login);
        }
        #endregion
    }
}
