using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

using Administrator.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
  /// <summary>
  /// Page model for the user grid: create, edit, remove, import users and change passwords.
  /// </summary>
  public class UserManagementViewModel : PageBase<UserManagementViewModel>
  {
    #region Data Members

    User _currentUser;
    ObservableCollection<User> _listOfSelectedUsers;

    #endregion

    #region constructor

    private UserManagementViewModel()
    {
      // These commands also require the user store to be idle, so no action runs during a load or
      // save.
      ImportUsersCommand = new RelayCommand(
        ImportUsers,
        () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && !IsBusy);
      CreateUserCommand = new RelayCommand(
        CreateUser,
        () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && !IsBusy);
      // Removal is blocked if the logged-in user is among those selected, so administrators cannot
      // delete their own account.
      RemoveUserCommand = new RelayCommand(() => RemoveUsers(ListOfSelectedUsers),
        () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && CurrentUser != null && !IsLoggedInUserSelected && !IsBusy);
      // Editing uses a different privilege from create and remove, and works on exactly one
      // selected user.
      EditUserCommand = new RelayCommand(() => UpdateUser(CurrentUser),
        () => (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSACCOUNTMANAGEMENT) && CurrentUser != null && !IsLoggedInUserSelected && ListOfSelectedUsers.Count == 1 && !IsBusy));
      // Changing a password needs a local account, meaning one with no remote auth user. The
      // caller must either hold the account management privilege or be changing their own
      // password.
      ChangePasswordCommand = new RelayCommand(() => ChangePassword(CurrentUser),
        () => (CurrentUser != null) && (Session.CurrentUser != null)
              && String.IsNullOrEmpty(CurrentUser.RemoteAuthUser)
              && (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSACCOUNTMANAGEMENT) || String.Equals(CurrentUser.Login, Session.CurrentUser.UserName)));

      DataStore.Users.PropertyChanged += Users_PropertyChanged;
      DataStore.Users.Collection.CollectionChanged += Users_CollectionChanged;

      // Any change in the selection rechecks which commands can run.
      ListOfSelectedUsers = new ObservableCollection<User>();
      ListOfSelectedUsers.CollectionChanged += SelectedUsers_CollectionChanged;
    }

    #endregion

    #region Singleton
    /// <summary>
    /// Gets this instance.
    /// </summary>
    /// <returns></returns>
    public static UserManagementViewModel Instance
    {
      get { return SingletonInstance ?? CreateInstance(new UserManagementViewModel()); }
    }

    public override void Initialize()
    {
    }

    public override void Dispose()
    {
      base.Dispose();
      DataStore.Users.PropertyChanged -= Users_PropertyChanged;
      DataStore.Users.Collection.CollectionChanged -= Users_CollectionChanged;
      ListOfSelectedUsers.CollectionChanged -= SelectedUsers_CollectionChanged;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the users.
    /// </summary>
    /// <value>The users.</value>
    public FilteredObservableCollection<User> Users
    {
      get
      {
        if (IsInDesignMode)
          return DesignTimeData.Users;
        return DataStore.Users.FilteredCollection;
      }
    }
    /// <summary>
    /// Gets or sets the current user.
    /// This is the currently selected user in the User Management data grid.
    /// </summary>
    /// <value>The current user.</value>
    public User CurrentUser
    {
      get { return _currentUser; }
      set
      {
        // Null (a cleared selection) is announced too, so the details and commands follow it.
        _currentUser = value;
        RaisePropertyChanged("CurrentUser");
        RaisePropertyChanged("IsLoggedInUserSelected");
        RaisePropertyChanged("CurrentUserAccountStatus");
        RaisePropertyChanged("CurrentUserRemoteInformation");
        RefreshUserCommands();
      }
    }

    /// <summary>
    /// This is a collection of currently selected users in the user management data grid.
    /// </summary>
    /// <value>The list of selected users.</value>
    public ObservableCollection<User> ListOfSelectedUsers
    {
      get { return _listOfSelectedUsers; }
      set
      {
        _listOfSelectedUsers = value;
      }
    }

    /// <summary>
    /// Returns true if the logged in user is among the ones currently selected in the user management data grid.
    /// </summary>
    public bool IsLoggedInUserSelected
    {
        get
        {
            // Here the login is compared with case mattering. The check over the selected list
            // below ignores case.
            if (CurrentUser != null && Session.UserName == CurrentUser.Login)
            {
                return true;
            }

            if (ListOfSelectedUsers != null && ListOfSelectedUsers.Count > 0)
            {
                return ListOfSelectedUsers.Where(item => item.Login.Equals(Session.UserName, StringComparison.OrdinalIgnoreCase)).Any();
            }

            return false;
        }
    }

    /// <summary>
    /// Gets the display string for current user's remote authentication name
    /// </summary>
    public String CurrentUserRemoteInformation
    {
        get
        {
            if (CurrentUser == null)
            {
                return "";
            }

            // A null remote name shows "No". An empty one is shown as it is.
            return CurrentUser.RemoteAuthUser ?? ApplicationStrings.No;
        }
    }

    /// <summary>
    /// Gets the display string for current user's account status
    /// </summary>
    public String CurrentUserAccountStatus
    {
        get
        {
            return GetCurrentUserAccountStatus();
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is busy.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is busy; otherwise, <c>false</c>.
    /// </value>
    public override bool IsBusy
    {
      get { return DataStore.Users.IsBusy; }
    }
    #endregion

    #region ManagePage Commands
    public RelayCommand ImportUsersCommand
    {
        get;
        private set;
    }
    public RelayCommand CreateUserCommand
    {
      get;
      private set;
    }
    public RelayCommand EditUserCommand
    {
      get;
      private set;
    }
    public RelayCommand RemoveUserCommand
    {
      get;
      private set;
    }
    public RelayCommand ChangePasswordCommand
    {
      get;
      private set;
    }
    #endregion

    #region Event Handling
    /// <summary>
    /// Licenses the status_ property changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    private void LicenseStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // No event is attached to this handler in this class.
      RaisePropertyChanged("IsRALicensed");
    }

    /// <summary>
    /// Users_s the property changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    internal void Users_PropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      RaisePropertyChanged("IsBusy");
      RefreshUserCommands();
    }

    /// <summary>
    /// Users_s the collection changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
    private void Users_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // If NewItems[0] is set then the UI should select the new item in the grid
        // (via CurrentUser)
        if (!IsBusy && CurrentUser == null && e.NewItems != null)
        {
            CurrentUser = e.NewItems[0] as User;
        }
    }

    /// <summary>
    /// Selecteds the users_ collection changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
    private void SelectedUsers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      RefreshUserCommands();
    }
    #endregion

    #region private methods and Command Handlers

    internal void RefreshUserCommands()
    {
      // The null checks cover calls made while the constructor is still creating the commands,
      // since it attaches handlers and adds the selection list after them.
      if (ImportUsersCommand != null)
        ImportUsersCommand.RaiseCanExecuteChanged();
      if (CreateUserCommand != null)
        CreateUserCommand.RaiseCanExecuteChanged();
      if (RemoveUserCommand != null)
        RemoveUserCommand.RaiseCanExecuteChanged();
      if (EditUserCommand != null)
        EditUserCommand.RaiseCanExecuteChanged();
      if (ChangePasswordCommand != null)
        ChangePasswordCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Returns the display string for the user account status
    /// </summary>
    /// <returns>The display string for the user account status</returns>
    private String GetCurrentUserAccountStatus()
    {
        if (_currentUser != null)
        {
            //  The account status is not applicable to remote users
            if (string.IsNullOrWhiteSpace(_currentUser.RemoteAuthUser))
            {
                // The lockout duration comes from the password policy, and that policy value must
                // already be loaded.
                if (!(_currentUser.IsDisabled(DataStore.PasswordPolicy.Value.LockoutDuration)))
                {
                    return ApplicationStrings.Enabled;
                }

                return ApplicationStrings.Disabled;
            }

            return ApplicationStrings.Not_Available;
        }

        return string.Empty;
    }

    /// <summary>
    /// Changes the password.
    /// </summary>
    /// <param name="user">The user.</param>
    internal void ChangePassword(User user)
    {
      // The dialog starts with an empty password, and the user enters the new one in it.
      var dialog = new ChangePasswordDialogViewModel(new UserCredentials(user.Login, ""), ChangePasswordOK);
      dialog.ShowWindow();
    }
    
    /// <summary>
    /// Changes the password Successfull.
    /// </summary>
    /// <param name="userCredentials">The user credentials.</param>
    internal void ChangePasswordOK(UserCredentials userCredentials)
    {
      ConnectionManager.Default.Users.Begin_SetPassword(userCredentials, ar => ChangePasswordSuccessfull(ar, userCredentials), null);
    }

    /// <summary>
    /// Changes the password Successfull.
    /// </summary>
    /// <param name="ar">The AsyncCallback result.</param>
    /// <param name="credentials">The user credentials.</param>
    internal void ChangePasswordSuccessfull(IAsyncResult ar, UserCredentials credentials)
    {
      // A server failure is shown to the user on the UI thread, and the session keeps its
      // password.
      try
      {
        ConnectionManager.Default.Users.End_SetPassword(ar);
      }
      catch (Exception ex)
      {
        DispatcherHelper.RunAsync(() => App.ShowError(ex));
        return;
      }
      
      // If the user changed their own password, the session keeps the new one so later calls still
      // authenticate. The write is sent to the UI thread.
      if (Session.CurrentUser.UserName == credentials.Login)
      {           
          DispatcherHelper.RunAsync(() =>
          {
              Session.Password = credentials.Password;
          });
      }
    }

    /// <summary>
    /// Removes the users.
    /// </summary>
    /// <param name="users">The users to be removed</param>
    internal void RemoveUsers(ObservableCollection<User> users)
    {
      if (MessageBox.Show(ApplicationStrings.RemoveUserConfirmation, ApplicationStrings.RemoveUserTitle, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
      {
        // The list is copied first, because removing users can change the live selection while it
        // is being read.
        DataStore.Users.Remove(users.ToList());
      }
    }

    /// <summary>
    /// Creates the user.
    /// </summary>
    internal void CreateUser()
    {
      var dialog = new UserDialogViewModel(new User(), UserDialogOK);
      dialog.ShowWindow();
    }

    /// <summary>
    /// Updates the user.
    /// </summary>
    /// <param name="u">The user to be updated.</param>
    internal void UpdateUser(User u)
    {
      var dialog = new UserDialogViewModel(u, UserDialogOK);
      dialog.ShowWindow();
    }

    /// <summary>
    /// A callback to be used by the UserDialogViewModel.
    /// </summary>
    /// <param name="user">The user to add/update.</param>
    internal void UserDialogOK(User user)
    {
        // The login is passed as the key.
        DataStore.Users.AddUpdate(user, user.Login);
    }
        
    /// <summary>
    /// Imports the users.
    /// Displays the user import dialog.
    /// </summary>
    internal void ImportUsers()
    {
        var dialog = new UserImportDialogViewModel(new UserImportConnectionConfig(), UserImportDialogOK);
        dialog.ShowWindow();
    }

    /// <summary>
    /// Called when UserImportDialog returns Ok.
    /// </summary>
    /// <param name="config">The user import connection config.</param>
    internal void UserImportDialogOK(UserImportConnectionConfig config)
    {
        //It doesn't make sense to highlight the result of the import as the import list
        //does not match up against the database.
    }
    #endregion
  }
}
