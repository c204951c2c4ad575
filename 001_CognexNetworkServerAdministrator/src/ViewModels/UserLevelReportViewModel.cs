/*
 * Builds a report of who holds a chosen user level, and on which device, device group or product.
 * LoadPageData flattens every user's permissions into one list and fills two lookup tables:
 * permission UID to user display name, and entity UID to entity name. Selecting a user level then
 * filters that list by UserLevelRef and turns each match into one text line. Only LoadPageData
 * refreshes these caches, so Initialize runs it before rebuilding the owner list.
 */
namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Cognex.NetworkServer.Administrator.Client.Framework;
    using Cognex.NetworkServer.Administrator.Client.Service;
    using Cognex.NetworkServer.ServiceBase.Internal;

    public class UserLevelReportViewModel : PageBase<UserLevelReportViewModel>
    {
        UserLevel _selectedUserLevel;

        readonly List<CognexPermission> _permissions = new List<CognexPermission>();
        readonly Dictionary<string, string> _userNames = new Dictionary<string, string>();
        readonly Dictionary<string, string> _entityNames = new Dictionary<string, string>();

        ObservableCollection<string> _usersOwningUserLevel = new ObservableCollection<string>();

        private UserLevelReportViewModel()
        {
        }

        /// <summary>
        /// Lazy singleton: the first read creates the instance through CreateInstance, and the
        /// private constructor stops other code from making more.
        /// </summary>
        public static UserLevelReportViewModel Instance
        {
            get
            {
                return SingletonInstance ?? CreateInstance(new UserLevelReportViewModel());
            }
        }

        /// <summary>
        /// Clearing first makes a repeat call rebuild from current data instead of adding to stale
        /// entries.
        /// </summary>
        public override void LoadPageData()
        {
            _userNames.Clear();
            _permissions.Clear();
            _entityNames.Clear();

            // In design mode users come from DesignTimeData, while devices, groups and products
            // below are always read from DataStore.
            foreach (var user in IsInDesignMode ? DesignTimeData.Users : DataStore.Users.Collection)
            {
                foreach (var permission in user.Permissions)
                {
                    _permissions.Add(permission);

                    // Keyed by the permission's own CognexUID, not the user's; if a UID repeats,
                    // the first user seen keeps the name.
                    if (!_userNames.ContainsKey(permission.CognexUID))
                    {
                        _userNames.Add(permission.CognexUID, FormatUserName(user.GivenName, user.Surname));
                    }
                }
            }

            // Devices, then groups, then products share one table; on a duplicate UID the earlier
            // collection's name wins.
            foreach (var camera in DataStore.Devices.Collection)
            {
                if (!_entityNames.ContainsKey(camera.CognexUID))
                {
                    _entityNames.Add(camera.CognexUID, camera.Name);
                }
            }

            foreach (var group in DataStore.DeviceGroups.Collection)
            {
                if (!_entityNames.ContainsKey(group.CognexUID))
                {
                    _entityNames.Add(group.CognexUID, group.Name);
                }
            }

            foreach (var product in DataStore.Products.Collection)
            {
                if (!_entityNames.ContainsKey(product.CognexUID))
                {
                    _entityNames.Add(product.CognexUID, product.Name);
                }
            }
        }

        /// <summary>
        /// For example ("A", "B") gives "A B" and ("", "B") gives "B"; if both are empty, lastname
        /// is returned as it is.
        /// </summary>
        string FormatUserName(string firstname, string lastname)
        {
            if (string.IsNullOrEmpty(firstname))
            {
                return lastname;
            }

            if (string.IsNullOrEmpty(lastname))
            {
                return firstname;
            }

            return firstname + " " + lastname;
        }

        void ReloadUserLevelOwnersForSelectedUserLevel()
        {
            // With no selection, the current collection is cleared in place instead of replaced,
            // and the change is still raised.
            if (SelectedUserLevel == null)
            {
                UsersOwningUserLevel.Clear();
                RaisePropertyChanged("UsersOwningUserLevel");
                return;
            }

            var list = new ObservableCollection<string>();

            foreach (var ownedUserPermissions in _permissions)
            {
                if (ownedUserPermissions.UserLevelRef.Equals(SelectedUserLevel.CognexUID))
                {
                    var entityName = string.Empty;

                    if (_entityNames.ContainsKey(ownedUserPermissions.EntityRef))
                    {
                        entityName = _entityNames[ownedUserPermissions.EntityRef];
                    }

                    var userName = string.Empty;

                    if (_userNames.ContainsKey(ownedUserPermissions.CognexUID))
                    {
                        userName = _userNames[ownedUserPermissions.CognexUID];
                    }

                    // An unknown UID leaves its name empty: a user "A B" on entity "Cam1" gives "A
                    // B (Cam1).", and a missing entity gives "A B ().".
                    list.Add(userName + " (" + entityName + ").");
                }
            }

            // A new collection is assigned rather than filled, so the setter's notification makes
            // bound views pick up the whole list.
            UsersOwningUserLevel = list;
        }

        public ObservableCollection<UserLevel> UserLevels
        {
            get { return IsInDesignMode ? DesignTimeData.UserLevels : DataStore.UserLevels.Collection; }
        }

        public UserLevel SelectedUserLevel
        {
            get
            {
                return _selectedUserLevel;
            }

            set
            {
                // This is a reference check, so reselecting the same object skips the reload.
                if (_selectedUserLevel == value) return;

                _selectedUserLevel = value;
                RaisePropertyChanged("SelectedUserLevel");
                ReloadUserLevelOwnersForSelectedUserLevel();
            }
        }

        public ObservableCollection<string> UsersOwningUserLevel
        {
            get
            {
                return _usersOwningUserLevel;
            }
            set
            {
                _usersOwningUserLevel = value;
                RaisePropertyChanged("UsersOwningUserLevel");
            }
        }
        public override void Initialize()
        {
            LoadPageData();
            // Needed because LoadPageData does not touch UsersOwningUserLevel, which would
            // otherwise still hold lines built from the previous data.
            ReloadUserLevelOwnersForSelectedUserLevel();
        }
    }
}
