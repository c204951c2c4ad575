using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.Models;
using GalaSoft.MvvmLight.Threading;
using System.Collections.ObjectModel;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Framework.DataLayer;
using Cognex.NetworkServer.Administrator.Client.ViewModels.ComplexData;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using System.Windows.Controls.Navigation;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel;

namespace Cognex.NetworkServer.Administrator.Client.Service
{
    /// <summary>
    /// Primary source for all retained data being displayed or modified.
    /// </summary>
    public static class DataStore
    {
        #region events
        /// <summary>
        /// Raised when the busy state of the data store changes.
        /// The data grids and related controls should display a message that they are loading.
        /// </summary>
        public static event Action DataStoreIsBusyChanged;

        public static event Action DirectoryIsBusyChanged;

        public static event Action LevelsIsBusyChanged;

        public static event Action PrivilegeHierarchyHasChanged;
        #endregion

        #region read only fields
        // root key value
        private static readonly string ROOTKEY = string.Empty;

        // Backing value for the hierarchy of privileges and user levels.
        private static readonly PrivilegeHierarchy _privilegeHierarchy = new PrivilegeHierarchy();

        // Backing value for the device directory.
        private static readonly ObservableCollection<DirectoryNode> _deviceDirectory = new ObservableCollection<DirectoryNode>();

        // Views the state of the directory nodes.
        private static readonly Dictionary<string, DirectoryNodeMemento> _directoryViewState = new Dictionary<string, DirectoryNodeMemento>();

        // Contracts of the control service client. ConnectionManager.Default is read on the first
        // touch of the store, so SolutionConfiguration.ServiceAddress must be set before it.
        private static readonly IUsers userProxy = ConnectionManager.Default.Users;

        private static readonly ILocalUsers localUserProxy = ConnectionManager.Default.LocalUsers;

        private static readonly IUserLevels userLevelProxy = ConnectionManager.Default.UserLevels;

        private static readonly IPrivileges privilegeProxy = ConnectionManager.Default.Privileges;

        private static readonly IDevices deviceProxy = ConnectionManager.Default.Devices;
        private static readonly IDeviceGroups deviceGroupProxy = ConnectionManager.Default.DeviceGroups;
        private static readonly IProducts productProxy = ConnectionManager.Default.Products;
        private static readonly IServiceConfigurator configuratorProxy = ConnectionManager.Default.ServiceConfigurator;
        private static readonly ISecurity securityProxy = ConnectionManager.Default.Security;
        #endregion

        #region Retained Data Objects
        /// <summary>
        /// Data access helper class that holds users.
        /// </summary>
        public static ListSynchronizer<User> Users = new ListSynchronizer<User>(
            userProxy.Begin_GetUsers, userProxy.End_GetUsers, userProxy.Begin_DeleteUserSL, userProxy.End_DeleteUserSL,
            userProxy.Begin_AddUpdateUsers, userProxy.End_AddUpdateUsers, userProxy.Begin_GetUserByLogin, userProxy.End_GetUserByLogin,
            getLastChangeBegin: userProxy.Begin_GetLastChange, getLastChangeEnd: userProxy.End_GetLastChange, comparator: UserComparator);
        /// <summary>
        /// Data access helper class that holds emergency users.
        /// </summary>
        public static ListSynchronizer<LocalUser> EmergencyUsers = new ListSynchronizer<LocalUser>(
            localUserProxy.Begin_GetLocalUsers, localUserProxy.End_GetLocalUsers, localUserProxy.Begin_DeleteLocalUserSL, localUserProxy.End_DeleteLocalUserSL,
            localUserProxy.Begin_AddUpdateLocalUsers, localUserProxy.End_AddUpdateLocalUsers, localUserProxy.Begin_GetLocalUserByLogin, localUserProxy.End_GetLocalUserByLogin,
            getLastChangeBegin: localUserProxy.Begin_GetLastChange, getLastChangeEnd: localUserProxy.End_GetLastChange);
        /// <summary>
        /// Data access helper class that holds user permission levels.
        /// </summary>
        public static ListSynchronizer<UserLevel> UserLevels = new ListSynchronizer<UserLevel>(
            userLevelProxy.Begin_GetUserLevels, userLevelProxy.End_GetUserLevels, userLevelProxy.Begin_DeleteUserLevelSL, userLevelProxy.End_DeleteUserLevelSL,
            userLevelProxy.Begin_AddUpdateUserLevels, userLevelProxy.End_AddUpdateUserLevels, userLevelProxy.Begin_GetUserLevelByName, userLevelProxy.End_GetUserLevelByName,
            getLastChangeBegin: userLevelProxy.Begin_GetLastChange, getLastChangeEnd: userLevelProxy.End_GetLastChange);
        /// <summary>
        /// Data access helper class that holds user privileges.
        /// </summary>
        public static ListSynchronizer<CognexPrivilege> Privileges = new ListSynchronizer<CognexPrivilege>(
            privilegeProxy.Begin_GetPrivileges, privilegeProxy.End_GetPrivileges, privilegeProxy.Begin_DeletePrivilegesSL, privilegeProxy.End_DeletePrivilegesSL,
            privilegeProxy.Begin_AddUpdatePrivileges, privilegeProxy.End_AddUpdatePrivileges, privilegeProxy.Begin_GetPrivilegeByName, privilegeProxy.End_GetPrivilegeByName,
            getLastChangeBegin: privilegeProxy.Begin_GetLastChange, getLastChangeEnd: privilegeProxy.End_GetLastChange);
        /// <summary>
        /// Data access helper class that holds all devices.
        /// </summary>
        public static ListSynchronizer<CognexDevice> Devices = new ListSynchronizer<CognexDevice>(
            deviceProxy.Begin_GetDevices, deviceProxy.End_GetDevices, deviceProxy.Begin_DeleteDevice, deviceProxy.End_DeleteDevice,
            deviceProxy.Begin_AddUpdateDevices, deviceProxy.End_AddUpdateDevices, deviceProxy.Begin_GetDeviceByName, deviceProxy.End_GetDeviceByName,
            getLastChangeBegin: deviceProxy.Begin_GetLastChange, getLastChangeEnd: deviceProxy.End_GetLastChange);
        /// <summary>
        /// Data access helper class that holds all device groups.
        /// </summary>
        public static ListSynchronizer<CognexDeviceGroup> DeviceGroups = new ListSynchronizer<CognexDeviceGroup>(
            deviceGroupProxy.Begin_GetDeviceGroups, deviceGroupProxy.End_GetDeviceGroups, deviceGroupProxy.Begin_DeleteDeviceGroupSL, deviceGroupProxy.End_DeleteDeviceGroupSL,
            deviceGroupProxy.Begin_AddUpdateDeviceGroups, deviceGroupProxy.End_AddUpdateDeviceGroups, deviceGroupProxy.Begin_GetDeviceGroupByName, deviceGroupProxy.End_GetDeviceGroupByName,
            getLastChangeBegin: deviceGroupProxy.Begin_GetLastChange, getLastChangeEnd: deviceGroupProxy.End_GetLastChange);
        /// <summary>
        /// Data access helper class that holds all products.
        /// </summary>
        public static ListSynchronizer<CognexProduct> Products = new ListSynchronizer<CognexProduct>(
            productProxy.Begin_GetProducts, productProxy.End_GetProducts, productProxy.Begin_DeleteProductSL, productProxy.End_DeleteProductSL,
            productProxy.Begin_AddUpdateProducts, productProxy.End_AddUpdateProducts, productProxy.Begin_GetProductByName, productProxy.End_GetProductByName,
            getLastChangeBegin: productProxy.Begin_GetLastChange, getLastChangeEnd: productProxy.End_GetLastChange);
        /// <summary>
        /// Data access helper class that holds all server information.
        /// </summary>
        public static ObjectSynchronizer<ServerInformation> ServerInformation = new ObjectSynchronizer<ServerInformation>(configuratorProxy.Begin_GetServerInfo, configuratorProxy.End_GetServerInfo);
        /// <summary>
        /// Data access helper class that holds all password policy information.
        /// </summary>
        public static ObjectSynchronizer<CognexPasswordPolicy> PasswordPolicy = new ObjectSynchronizer<CognexPasswordPolicy>(
            securityProxy.Begin_GetPasswordPolicy, securityProxy.End_GetPasswordPolicy, securityProxy.Begin_SetPasswordPolicy, securityProxy.End_SetPasswordPolicy);
        /// <summary>
        /// Data access helper class that holds all LDAP configuration information.
        /// </summary>
        public static ObjectSynchronizer<LDAPConnectionConfig> LDAPServerConfig = new ObjectSynchronizer<LDAPConnectionConfig>(
            configuratorProxy.Begin_GetLDAPConfig, configuratorProxy.End_GetLDAPConfig, configuratorProxy.Begin_SetLDAPConfig, configuratorProxy.End_SetLDAPConfig);
        /// <summary>
        /// Data access helper class that holds all service configuration information.
        /// </summary>
        public static ObjectSynchronizer<ControlServiceConfig> ServiceConfig = new ObjectSynchronizer<ControlServiceConfig>(
            configuratorProxy.Begin_GetServiceConfig, configuratorProxy.End_GetServiceConfig, configuratorProxy.Begin_SetServiceConfig, configuratorProxy.End_SetServiceConfig);
        /// <summary>
        /// Data access helper class that supports backing up and restoring the CDS.
        /// </summary>
        public static BackupRestoreService Backups = new BackupRestoreService();
        /// <summary>
        /// Data access helper class that supports importing users from a csv file.
        /// </summary>
        public static UserImporterService Importer = new UserImporterService();
        #endregion

        #region device tree management
        /// <summary>
        /// Device directory co-located with ancestors.
        /// </summary>
        public static ObservableCollection<DirectoryNode> DeviceDirectory
        {
            get { return _deviceDirectory; }
        }

        /// <summary>
        /// Builds a collection of device groups starting with the root.
        /// </summary>
        public static void BuildDirectoryTree()
        {
            // save the state of the nodes.
            SaveDirectoryViewState();

            // clear the directory.
            DeviceDirectory.Clear();

            // collection of top level nodes
            List<DirectoryNode> nodes = new List<DirectoryNode>();

            // Key is the parent id, value is a collection of device nodes
            Dictionary<string, List<Cognex.NetworkServer.Administrator.Client.ViewModels.DirectoryNode>> listLookup = new Dictionary<string, List<Cognex.NetworkServer.Administrator.Client.ViewModels.DirectoryNode>>();

            // build the child lists and item lists
            BuildChildList<CognexDeviceGroup>(DeviceGroups.Collection, ref listLookup, ref nodes);
            BuildChildList<CognexDevice>(Devices.Collection, ref listLookup, ref nodes);

            // assign the children to their parents
            foreach (var node in nodes)
            {
                // Groups and devices are matched by Id against ParentId, so a device or group
                // whose parent id matches no loaded group's Id is never attached. It is shown only
                // when its ParentId equals ROOTKEY.
                if (listLookup.ContainsKey(node.Id))
                {
                    foreach (var item in listLookup[node.Id])
                    {
                        node.Devices.Add(item);
                        // ParentViewModel is set only after the child is in its parent's Devices
                        // collection; the inline note requires this order.
                        item.ParentViewModel = node; // Order matters here, put this after adding child to parent.
                    }
                }
            }

            // populate the device directory with those items with the root as a parent
            if (listLookup.ContainsKey(ROOTKEY))
            {
                foreach (var node in listLookup[ROOTKEY])
                {
                    node.Expanded = true; // show all directory nodes by default
                    DeviceDirectory.Add(node);
                }
            }

            // add the products
            foreach (CognexProduct item in Products.Collection)
            {
                // A product node is shown only when it supports permissions. Products are appended
                // after the root-level groups and devices and are never nested.
                DirectoryNode node = new DirectoryNode(item);
                if (node.PermissionsSupported)
                {
                    DeviceDirectory.Add(node);
                }
            }

            // restore the state of the nodes
            RestoreDirectoryViewState();
        }

        /// <summary>
        /// Saves the expanded status and selection of the directory nodes.
        /// </summary>
        private static void SaveDirectoryViewState()
        {
            // State is keyed by node Id. Dictionary.Add throws if two nodes in the current tree
            // share an Id, for example a device and a group with equal Ids.
            _directoryViewState.Clear();
            WalkDirectory(DeviceDirectory, (DirectoryNode node) =>
            {
                _directoryViewState.Add(node.Id, node.GetState());
            });
        }

        /// <summary>
        /// Restores the expanded status and selection of the directory nodes.
        /// </summary>
        private static void RestoreDirectoryViewState()
        {
            // We deliberately do nothing on first load.
            // Its progressively slower and uses more memory as the tree grows.
            if (_directoryViewState.Count == 0)
            {
                // An empty saved state means nothing has been built yet, so restoring is skipped
                // and the default expansion from BuildDirectoryTree stays.
                return;
            }

            WalkDirectory(DeviceDirectory, (DirectoryNode node) =>
            {
                // Nodes that are new since the last build have no saved state and keep their
                // defaults. State for nodes that have since been removed is simply ignored.
                if (_directoryViewState.ContainsKey(node.Id))
                {
                    node.RestoreState(_directoryViewState[node.Id]);
                }
            });
        }

        /// <summary>
        /// Walks the complete device tree to apply the operation to every node.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="process"></param>
        private static void WalkDirectory(IEnumerable<DirectoryNode> devices, Action<DirectoryNode> process)
        {
            // Depth-first, pre-order: a parent is processed before its children. Recursion depth
            // equals the depth of the group nesting.
            foreach (var node in devices)
            {
                process(node);
                if (node.Devices.Count > 0)
                {
                    WalkDirectory(node.Devices, process);
                }
            }
        }


        /// <summary>
        /// Builds the lookup tables and collections for a set of device nodes
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="childLists"></param>
        /// <param name="items"></param>
        private static void BuildChildList<T>(IEnumerable<T> collection, ref Dictionary<string, List<Cognex.NetworkServer.Administrator.Client.ViewModels.DirectoryNode>> childLists, ref List<DirectoryNode> items)
        {
            foreach (T item in collection)
            {
                // add the node to the collection
                DirectoryNode node = new DirectoryNode(item);
                items.Add(node);

                // add a new list of children if one isn't around already
                if (!childLists.ContainsKey(node.ParentId))
                {
                    childLists.Add(node.ParentId, new List<DirectoryNode>());
                }

                // add this node to the child lookup table to parenting the devices to the directory later
                childLists[node.ParentId].Add(node);
            }
        }
        #endregion

        #region Privilege/User Level Hierarchy Management

        public static PrivilegeHierarchy PrivilegeHierarchy
        {
            get { return _privilegeHierarchy; }
        }

        /// <summary>
        /// Rebuilds from whatever Privileges currently holds. Listeners are notified synchronously
        /// on the calling thread; the busy handlers call this on the UI thread.
        /// </summary>
        public static void BuildPrivilegeHierarchy()
        {
            PrivilegeHierarchy.CreatePrivilegeHierarchy(Privileges.Collection);
            if (PrivilegeHierarchyHasChanged != null)
            {
                PrivilegeHierarchyHasChanged();
            }
        }
        #endregion

        /// <summary>
        /// Loads all the data store collections.
        /// </summary>
        public static void Load()
        {
            // Setup some busy events to give a chance for the UI to render some stuff.
            SetupBusyEvents();

            // Start pulling the server stuff.
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSACCOUNTMANAGEMENT)) Users.Load();
            // Each collection is loaded only if the signed-in user holds the matching privilege.
            // Anything not loaded stays empty, and views that read it see no items.
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE)) EmergencyUsers.Load();
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE)) UserLevels.Load();
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE)) Privileges.Load(); 
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE)) Devices.Load();
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE)) DeviceGroups.Load();
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE)) Products.Load();

            // Server settings are fetched only with CDSSERVERSETTINGS. ServerInformation is not
            // fetched here even though its busy state is watched.
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS)) LDAPServerConfig.Get();
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS)) ServiceConfig.Get();
            if (Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSSERVERSETTINGS)) PasswordPolicy.Get();
        }

        /// <summary>
        /// Resets the store, for example on sign-out, and detaches the busy handlers. Server
        /// settings objects and Backups are not cleared. Call Load again only after Clear,
        /// otherwise SetupBusyEvents attaches every handler a second time.
        /// </summary>
        public static void Clear()
        {
            Users.Clear();
            EmergencyUsers.Clear();
            UserLevels.Clear();
            Privileges.Clear();
            Devices.Clear();
            DeviceGroups.Clear();
            Products.Clear();
            DeviceDirectory.Clear();
            PrivilegeHierarchy.Dispose();

            UnWindBusyEvents();
        }

        /// <summary>
        /// A user matches when the surname or the given name starts with the filter, ignoring case.
        /// A null user, or one with both names null, never matches.
        /// </summary>
        private static bool UserComparator(User user, string filter)
        {
            bool result = false;
            if (user != null)
            {
                if (user.Surname != null)
                {
                    // Both sides are upper-cased with the current culture before the ordinal
                    // prefix test, so "smi" matches "Smith". A null filter throws once a name is
                    // non-null.
                    result |= user.Surname.ToUpper().StartsWith(filter.ToUpper(), StringComparison.Ordinal);
                }
                if (user.GivenName != null)
                {
                    result |= user.GivenName.ToUpper().StartsWith(filter.ToUpper(), StringComparison.Ordinal);
                }
            }
            return result;
        }

        #region IsBusy Processing
        // backup events

        private static void SetupBusyEvents()
        {
            Users.PropertyChanged += IsBusyHaveChanged;
            EmergencyUsers.PropertyChanged += IsBusyHaveChanged;
            UserLevels.PropertyChanged += IsBusyHaveChanged;
            Privileges.PropertyChanged += IsBusyHaveChanged;
            Devices.PropertyChanged += IsBusyHaveChanged;
            DeviceGroups.PropertyChanged += IsBusyHaveChanged;
            Products.PropertyChanged += IsBusyHaveChanged;
            ServerInformation.PropertyChanged += IsBusyHaveChanged;
            LDAPServerConfig.PropertyChanged += IsBusyHaveChanged;
            ServiceConfig.PropertyChanged += IsBusyHaveChanged;
            PasswordPolicy.PropertyChanged += IsBusyHaveChanged;

            // Device directory changed.
            Devices.PropertyChanged += DirectoryIsBusyHaveChanged;
            DeviceGroups.PropertyChanged += DirectoryIsBusyHaveChanged;
            Products.PropertyChanged += DirectoryIsBusyHaveChanged;

            // Level changed.
            UserLevels.PropertyChanged += LevelsIsBusyHaveChanged;
            Privileges.PropertyChanged += LevelsIsBusyHaveChanged;

            Privileges.PropertyChanged += PrivilegesIsBusyHaveChanged;

            // backup stuff
            Backups.PropertyChanged += IsBusyHaveChanged;

        }

        private static void UnWindBusyEvents()
        {
            Users.PropertyChanged -= IsBusyHaveChanged;
            EmergencyUsers.PropertyChanged -= IsBusyHaveChanged;
            UserLevels.PropertyChanged -= IsBusyHaveChanged;
            Privileges.PropertyChanged -= IsBusyHaveChanged;
            Devices.PropertyChanged -= IsBusyHaveChanged;
            DeviceGroups.PropertyChanged -= IsBusyHaveChanged;
            Products.PropertyChanged -= IsBusyHaveChanged;
            ServerInformation.PropertyChanged -= IsBusyHaveChanged;
            LDAPServerConfig.PropertyChanged -= IsBusyHaveChanged;
            ServiceConfig.PropertyChanged -= IsBusyHaveChanged;
            PasswordPolicy.PropertyChanged -= IsBusyHaveChanged;

            // Device directory changed.
            Devices.PropertyChanged -= DirectoryIsBusyHaveChanged;
            DeviceGroups.PropertyChanged -= DirectoryIsBusyHaveChanged;
            Products.PropertyChanged -= DirectoryIsBusyHaveChanged;

            // Level changed.
            UserLevels.PropertyChanged -= LevelsIsBusyHaveChanged;
            Privileges.PropertyChanged -= LevelsIsBusyHaveChanged;

            Privileges.PropertyChanged -= PrivilegesIsBusyHaveChanged;

            // backup stuff
            Backups.PropertyChanged -= IsBusyHaveChanged;
        }

        public static bool IsBusy
        {
            // The overall flag includes Backups and ServerInformation, so a backup in progress
            // shows the loading message even when no data is loading.
            get { return Users.IsBusy || EmergencyUsers.IsBusy || UserLevels.IsBusy || Privileges.IsBusy || Devices.IsBusy || DeviceGroups.IsBusy || Products.IsBusy || ServerInformation.IsBusy || LDAPServerConfig.IsBusy || ServiceConfig.IsBusy || PasswordPolicy.IsBusy|| Backups.IsBusy; }
        }

        public static bool DirectoryIsBusy
        {
            get { return DeviceGroups.IsBusy || Devices.IsBusy || Products.IsBusy; }
        }

        public static bool LevelsIsBusy
        {
            get { return UserLevels.IsBusy || Privileges.IsBusy; }
        }

        /// <summary>
        /// Last reported state for each busy flag, used to detect transitions. These are not reset
        /// by Clear.
        /// </summary>
        private static bool _oldIsBusy = false;
        private static bool _oldDirectoryIsBusy = false;
        private static bool _oldLevelsIsBusy = false;
        private static bool _oldPrivilegesIsBusy = false;

        /// <summary>
        /// Fires DataStoreIsBusyChanged only on a true/false transition of the combined IsBusy.
        /// Many synchronizers raise PropertyChanged for any property, so without the _oldIsBusy
        /// latch listeners would be flooded with repeated notifications. The handler is marshalled
        /// to the UI thread because PropertyChanged may arrive from a service callback.
        /// </summary>
        private static void IsBusyHaveChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsBusy != _oldIsBusy)
            {
                _oldIsBusy = IsBusy;
                if (DataStoreIsBusyChanged != null)
                {
                    DispatcherHelper.RunAsync(() => { DataStoreIsBusyChanged(); });
                }
            }
        }

        /// <summary>
        /// When the directory sources go from busy to idle, the tree is rebuilt on the UI thread.
        /// The tree is rebuilt only on the busy-to-idle edge, so it is rebuilt once per round of
        /// loads rather than after each of the three sources. It is rebuilt even when only some of
        /// the sources were loaded.
        /// </summary>
        private static void DirectoryIsBusyHaveChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DirectoryIsBusy != _oldDirectoryIsBusy)
            {
                _oldDirectoryIsBusy = DirectoryIsBusy;
                if (DirectoryIsBusyChanged != null)
                {
                    DispatcherHelper.RunAsync(DirectoryIsBusyChanged);
                }
                if (!DirectoryIsBusy)
                {
                    DispatcherHelper.RunAsync(BuildDirectoryTree);
                }
            }
        }

        /// <summary>
        /// Privileges is watched here and also by LevelsIsBusyHaveChanged, so a single load can
        /// queue BuildPrivilegeHierarchy twice. Each handler keeps its own latch, so neither
        /// suppresses the other.
        /// </summary>
        private static void PrivilegesIsBusyHaveChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Privileges.IsBusy != _oldPrivilegesIsBusy)
            {
                _oldPrivilegesIsBusy = Privileges.IsBusy;
                if (!Privileges.IsBusy)
                {
                    DispatcherHelper.RunAsync(BuildPrivilegeHierarchy);
                }
            }
        }

        /// <summary>
        /// Levels count as idle only when both UserLevels and Privileges are idle. A busy-to-idle
        /// edge rebuilds the privilege hierarchy after LevelsIsBusyChanged has been queued.
        /// </summary>
        private static void LevelsIsBusyHaveChanged(object sender, PropertyChangedEventArgs e)
        {
            if (LevelsIsBusy != _oldLevelsIsBusy)
            {
                _oldLevelsIsBusy = LevelsIsBusy;
                if (LevelsIsBusyChanged != null)
                {
                    DispatcherHelper.RunAsync(LevelsIsBusyChanged);
                }
                if (!LevelsIsBusy)
                {
                    DispatcherHelper.RunAsync(BuildPrivilegeHierarchy);
                }
            }
        }
        #endregion
    }
}
