/*
 * Runs the user level management page as a singleton: it lists the stored levels and shows the
 * selected level's privileges in a shared privilege tree whose root is Privileges[0]. The tree
 * holds ownership for one level at a time, so changing the selection first writes the tree's owned
 * privileges back into the previous level if it is dirty, then loads the new level's
 * PrivilegesModify into the tree. ApplyChanges gathers every dirty level and sends them to
 * DataStore in one call, and DiscardChanges reloads the levels and rebuilds the tree. The
 * constructor subscribes to DataStore events and Dispose removes them.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using Administrator.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
  public class UserLevelManagementViewModel : PageBase<UserLevelManagementViewModel>
  {        
    UserLevel _selectedUserLevel;
    /// <summary>
    /// Private, so the page is reached only through Instance.
    /// </summary>
    private UserLevelManagementViewModel()
    {
      // Every command needs the CDSMANAGE privilege; edit and remove also need a selection, and
      // apply and discard need a dirty level. These checks run again only when
      // RaiseCanExecuteChanged is called, which happens in the SelectedUserLevel setter and in
      // DirtyChanged.
      AddUserLevelCommand = new RelayCommand(CreateUserLevel, delegate{ return(Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE)); });
      EditUserLevelCommand = new RelayCommand(UpdateUserLevel, delegate{ return Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && (SelectedUserLevel != null); });
      RemoveUserLevelCommand = new RelayCommand(RemoveUserLevel, delegate { return Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && (SelectedUserLevel != null); });
      ApplyChangesCommand = new RelayCommand(ApplyChanges, delegate { return Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && IsDirty; });
      DiscardChangesCommand = new RelayCommand(DiscardChanges, delegate { return Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && IsDirty; });

      DataStore.LevelsIsBusyChanged += DataStore_LevelsIsBusyChanged;
      DataStore.PrivilegeHierarchyHasChanged += DataStore_PrivilegeHierarchyHasChanged;
    }

    void DataStore_PrivilegeHierarchyHasChanged()
    {
        // While the levels are being loaded, the tree is left alone; otherwise it is brought back
        // in line with the selected level.
        if (!DataStore.UserLevels.IsBusy)
        {
            if (_selectedUserLevel != null)
            {
                Privileges[0].UpdateOwnership(_selectedUserLevel.PrivilegesModify);
            }

            RaisePropertyChanged("Privileges");
        }
    }

    void DataStore_LevelsIsBusyChanged()
    {
      RaisePropertyChanged("IsLevelsBusy");
    }

    #region Singleton
    public static UserLevelManagementViewModel Instance
    {
      get { return SingletonInstance ?? CreateInstance(new UserLevelManagementViewModel()); }
    }

    public override void Initialize()
    {
    }

    #region Dispose

    override public void Dispose()
    {
      // Disposes the shared privilege hierarchy along with the page before unhooking both
      // handlers.
      DataStore.PrivilegeHierarchy.Dispose();
      DataStore.LevelsIsBusyChanged -= DataStore_LevelsIsBusyChanged;
      DataStore.PrivilegeHierarchyHasChanged -= DataStore_PrivilegeHierarchyHasChanged;
    }
    #endregion

    #endregion
    
    #region Properties

    public RelayCommand AddUserLevelCommand
    {
      get;
      private set;
    }
    public RelayCommand EditUserLevelCommand
    {
      get;
      private set;
    }
    public RelayCommand RemoveUserLevelCommand
    {
      get;
      private set;
    }

    public ObservableCollection<PrivilegeHierarchyItem> Privileges
    {
      get
      {
        return DataStore.PrivilegeHierarchy.RootPrivilege;
      }
    }

    public ObservableCollection<UserLevel> UserLevels
    {
      get
      {
        return DataStore.UserLevels.Collection;
      }
    }

    public UserLevel SelectedUserLevel
    {
      get { return _selectedUserLevel; }
      set
      {
        // Reassigning the same level does nothing, so its tree edits are neither saved nor
        // reloaded.
        if (_selectedUserLevel != value)
        {
          // This save has to happen before the field changes, because afterwards the tree's state
          // would be lost when the next level's privileges are loaded into it.
          if (_selectedUserLevel != null && _selectedUserLevel.IsDirty)
          {
            List<string> privsList = new List<string>();
            Privileges[0].FillListWithOwnedPrivileges(privsList);
            _selectedUserLevel.PrivilegesModify = privsList;
          }

          _selectedUserLevel = value;

          // With an empty tree there is no root to update, so the step is skipped.
          if (_selectedUserLevel != null && Privileges.Count > 0)
          {
            Privileges[0].UpdateOwnership(_selectedUserLevel.PrivilegesModify);
          }

          RaisePropertyChanged("Privileges");

          RaisePropertyChanged("SelectedUserLevel");
          EditUserLevelCommand.RaiseCanExecuteChanged();
          RemoveUserLevelCommand.RaiseCanExecuteChanged();
          ApplyChangesCommand.RaiseCanExecuteChanged();
          DiscardChangesCommand.RaiseCanExecuteChanged();
        }
      }
    }

    public bool IsLevelsBusy
    {
      get { return DataStore.LevelsIsBusy; }
    }

    #endregion

    #region Command Handlers

    //Level management functions
    #region ManagePage Commands

    public override bool IsDirty
    {
      get
      {
        // True as soon as any level is dirty; an empty list gives false.
        foreach (var userLevel in UserLevels)
        {
          if (userLevel.IsDirty)
          {
            return true;
          }
        }

        return false;
      }
    }

        //We are going to trust this puppy to only be called when
    //the Add User Button is pressed. So we don't need to check
    //for existence.
    internal void CreateUserLevel()
    {
      // The dialog receives a fresh level, and on OK it hands the result to UserLevelDialogOK.
      var dialog = new UserLevelDialogViewModel(new UserLevel(), UserLevelDialogOK);
      dialog.ShowWindow();
    }

    //Don't call this unless the UpdateUserLevel button is enabled.
    //That means it's selected.
    internal void UpdateUserLevel()
    {
      // The selected level itself goes to the dialog, so edits made there act on the listed
      // object.
      var dialog = new UserLevelDialogViewModel(SelectedUserLevel, UserLevelDialogOK);
      dialog.ShowWindow();
    }

    internal void RemoveUserLevel()
    {
      if (MessageBox.Show(ApplicationStrings.RemoveUserLevelConfirmation, ApplicationStrings.RemoveUserLevelTitle, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
      {
        DataStore.UserLevels.Remove(SelectedUserLevel);
      }
    }

    #endregion

    internal void UserLevelDialogOK(UserLevel newLevel)
    {
        // New and edited levels both go through AddUpdate, keyed by name.
        DataStore.UserLevels.AddUpdate(newLevel, newLevel.Name);
    }

    public override void DirtyChanged()
    {
      ApplyChangesCommand.RaiseCanExecuteChanged();
      DiscardChangesCommand.RaiseCanExecuteChanged();
    }

    public override void DiscardChanges()
    {
      // Reloading the levels drops unsaved edits, and the tree is then rebuilt from the reloaded
      // data.
      DataStore.UserLevels.Load();
      DataStore.BuildPrivilegeHierarchy();

      DirtyChanged();
    }

    public override void ApplyChanges()
    {
      List<UserLevel> userLevelsToModify = new List<UserLevel>();

      // Only the selected level's edits are still held in the tree, so its privileges are
      // collected first. With no level selected, only the dirty levels below are sent.
      if (SelectedUserLevel != null && SelectedUserLevel.IsDirty)
      {
        List<string> privsList = new List<string>();
        Privileges[0].FillListWithOwnedPrivileges(privsList);

        SelectedUserLevel.PrivilegesModify = privsList;
        userLevelsToModify.Add(SelectedUserLevel);
        // Clearing the flag now keeps the loop below from adding this level a second time.
        SelectedUserLevel.IsDirty = false;
      }

      foreach (var userLevel in UserLevels)
      {
        // Each dirty level goes into the list once. For example, with A selected and dirty and B
        // dirty, the list becomes [A, B] and both flags are cleared.
        if (userLevel.IsDirty && !userLevelsToModify.Contains(userLevel))
        {
          userLevelsToModify.Add(userLevel);
          userLevel.IsDirty = false;
        }
      }

      // DataStore is only called when at least one level changed.
      if (userLevelsToModify.Count > 0)
      {
          DataStore.UserLevels.AddUpdate(userLevelsToModify);
      }

      userLevelsToModify.Clear();

      // Apply and discard are re-evaluated, and they turn off now that no level is dirty.
      DirtyChanged();
    }
    #endregion
  }
}
