/*
 * Builds the per-user report of owned user levels as a singleton page. LoadPageData fills two
 * lookup tables from DataStore: one from level CognexUID to level name, and one from group, device
 * and product CognexUID to name. Selecting a user rebuilds UserLevelsOwned from that user's
 * permissions by translating each pair of references through the tables. Initialize loads the
 * tables before building the list, because the list reads them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GalaSoft.MvvmLight;

using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
  public class UserReportViewModel : PageBase<UserReportViewModel>
  {
    User _selectedUser;
    
    readonly Dictionary<string, string> _userLevelNames = new Dictionary<string, string>();
    /// <summary>
    /// Groups, devices and products share this one table, and groups are added first. A UID that
    /// appears in more than one kind keeps the first name added.
    /// </summary>
    readonly Dictionary<string, string> _entityNames = new Dictionary<string, string>();
    ObservableCollection<string> _userLevelsOwned = new ObservableCollection<string>();
   
    private UserReportViewModel()
    {
    }

    #region Singleton
    public static UserReportViewModel Instance
    {
      get { return SingletonInstance ?? CreateInstance(new UserReportViewModel()); }
    }
  
    public override void LoadPageData()
    {
      // Clearing first stops names of removed items from surviving a reload.
      _userLevelNames.Clear();
      _entityNames.Clear();

      // Load user level names
      foreach (var level in DataStore.UserLevels.Collection)
      {
        // If a UID appears twice, the first level's name is kept.
        if (!(_userLevelNames.ContainsKey(level.CognexUID)))
        {
          _userLevelNames.Add(level.CognexUID, level.Name);
        }
      }

      // Load group names
      foreach (var group in DataStore.DeviceGroups.Collection)
      {
        if (!(_entityNames.ContainsKey(group.CognexUID)))
        {
          _entityNames.Add(group.CognexUID, group.Name);
        }
      }

      // Load Device names
      foreach (var device in DataStore.Devices.Collection)
      {
        if (!(_entityNames.ContainsKey(device.CognexUID)))
        {
          _entityNames.Add(device.CognexUID, device.Name);
        }
      }

      // Load Product names
      foreach (var product in DataStore.Products.Collection)
      {
        if (!(_entityNames.ContainsKey(product.CognexUID)))
        {
          _entityNames.Add(product.CognexUID, product.Name);
        }
      }
      
    }

    private void ReloadOwnedUserLevelsForSelectedUser()
    {
      if (SelectedUser == null)
      {
        // With no user selected, the current list is emptied rather than replaced.
        UserLevelsOwned.Clear();
        RaisePropertyChanged("UserLevelsOwned");
        return;
      }

      var toSet = new ObservableCollection<string>();

      foreach (CognexPermission permission in SelectedUser.Permissions)
      {
        // A permission missing either reference is left out of the list.
        if (!(string.IsNullOrEmpty(permission.EntityRef)) && !(string.IsNullOrEmpty(permission.UserLevelRef)))
        {
          var userLevelName = string.Empty;
          // An unknown reference gives an empty name instead of failing.
          if (_userLevelNames.ContainsKey(permission.UserLevelRef))
          {
            userLevelName = _userLevelNames[permission.UserLevelRef];
          }

          var entityName = string.Empty;
          if (_entityNames.ContainsKey(permission.EntityRef))
          {
            entityName = _entityNames[permission.EntityRef];
          }

          // For example, level "Operator" on entity "Line1" gives "Operator (Line1).", and an
          // unknown entity gives "Operator ().".
          toSet.Add(String.Format("{0} ({1}).", userLevelName, entityName));
        }
      }

      // Assigning through the setter swaps in the whole new list and raises its change notice.
      UserLevelsOwned = toSet;
    }

    #endregion
    
    #region Properties
    public FilteredObservableCollection<User> Users
    {
      get { return DataStore.Users.FilteredCollection; }
    }

    public User SelectedUser
    {
      get { return _selectedUser; }
      set
      {
        // Selecting the same user again skips the rebuild.
        if (_selectedUser == value)
          return;

        _selectedUser = value;
        RaisePropertyChanged("SelectedUser");
        ReloadOwnedUserLevelsForSelectedUser();
      }
    }

    public ObservableCollection<string> UserLevelsOwned
    {
      get { return _userLevelsOwned; }
      set
      {
        _userLevelsOwned = value;
        RaisePropertyChanged("UserLevelsOwned");
      }
    }
    #endregion

    #region Command Handlers
    public override void Initialize()
    {
      LoadPageData();
      ReloadOwnedUserLevelsForSelectedUser();
    }
    #endregion
  }
}
