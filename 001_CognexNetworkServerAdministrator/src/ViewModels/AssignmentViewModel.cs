/*
 * Assigns a user level per user and per directory device. Selecting a device and a user reads the
 * user's Permissions into UserLevelTargets and marks one target Selected. Choosing a target
 * through SelectedUserLevel writes the choice back into that Permissions list and flags the user
 * dirty. ApplyChanges sends the dirty users in Users to DataStore.Users.AddUpdate, and
 * DiscardChanges reloads the users. Lists and busy flags come from the shared DataStore, whose
 * change events are forwarded as property changes from construction until Dispose.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight.Command;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class AssignmentViewModel : PageBase<AssignmentViewModel>
    {
        private DirectoryNode _selectedDevice;
        private User _selectedUser;
        private UserLevelAssignmentTarget _selectedUserLevel;
        private bool _userLevelSelectionEnabled;

        #region Construction/Destruction
        /// <summary>
        /// Private, so the only instance comes from Instance. Apply and Discard both need the
        /// CDSMANAGE privilege and at least one dirty user, and their enabled state is re-read only
        /// when DirtyChanged runs.
        /// </summary>
        private AssignmentViewModel()
        {
            DataStore.DirectoryIsBusyChanged += DataStore_DirectoryIsBusyChanged;
            DataStore.Users.PropertyChanged += DataStore_UsersIsBusyChanged;
            DataStore.UserLevels.PropertyChanged += DataStore_UserLevelIsBusyChanged;

            ApplyChangesCommand = new RelayCommand(ApplyChanges, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && IsDirty);
            DiscardChangesCommand = new RelayCommand(DiscardChanges, () => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && IsDirty);
        }

        static public AssignmentViewModel Instance
        {
            get
            {
                return SingletonInstance ?? CreateInstance(new AssignmentViewModel());
            }
        }

        /// <summary>
        /// Removes the three handlers the constructor added, so DataStore events stop reaching this
        /// instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DataStore.DirectoryIsBusyChanged -= DataStore_DirectoryIsBusyChanged;
            DataStore.Users.PropertyChanged -= DataStore_UsersIsBusyChanged;
            DataStore.UserLevels.PropertyChanged -= DataStore_UserLevelIsBusyChanged;
        }
        #endregion

        #region Observable Data

        #region Users ObservableCollection
        public FilteredObservableCollection<User> Users
        {
            get
            {
                return !IsInDesignMode ? DataStore.Users.FilteredCollection : DesignTimeData.Users;
            }
        }
        #endregion
        #region UserLevelTargets ObservableCollection
        /// <summary>
        /// Null until BuildAssignmentTargets first runs; LoadAssignment and SelectUserLevel iterate
        /// it.
        /// </summary>
        public ObservableCollection<UserLevelAssignmentTarget> UserLevelTargets
        {
            get; private set;
        }
        #endregion
        #region Directory ObservableCollection
        public ObservableCollection<DirectoryNode> Directory
        {
            get
            {
                return !IsInDesignMode ? DataStore.DeviceDirectory : DesignTimeData.Directory;
            }
        }
        #endregion
        #region SelectedDevice
        public DirectoryNode SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    RaisePropertyChanged("SelectedDevice");
                    // A change to either the device or the user re-evaluates whether the level
                    // list is editable and reloads which level is marked.
                    SetUserLevelListAccess();
                    LoadAssignment();
                }
            }
        }
        #endregion

        #region SelectedUser
        public User SelectedUser
        {
            get
            {
                return _selectedUser;
            }
            set
            {
                if (_selectedUser != value)
                {
                    _selectedUser = value;
                    RaisePropertyChanged("SelectedUser");
                    SetUserLevelListAccess();
                    LoadAssignment();
                }
            }
        }


        private void SetUserLevelListAccess()
        {
            // && binds tighter than ||, so the list is disabled when either selection is missing,
            // or when the selected user's login equals Session.UserName and the device IsCDS. For
            // example, a device and another user selected gives enabled.
            if (SelectedDevice == null || SelectedUser == null || Session.UserName == SelectedUser.Login && SelectedDevice.IsCDS)
                UserLevelSelectionEnabled = false;
            else
                UserLevelSelectionEnabled = true;

        }
        #endregion
        #region SelectedUserLevel
        public UserLevelAssignmentTarget SelectedUserLevel
        {
            get
            {
                return _selectedUserLevel;
            }
            set
            {
                if (_selectedUserLevel != value)
                {
                    // The field is set before SelectUserLevel runs, because that method reads
                    // SelectedUserLevel.Id when it writes the permission. DirtyChanged then
                    // re-queries the commands.
                    _selectedUserLevel = value;
                    SelectUserLevel(_selectedUserLevel);
                    RaisePropertyChanged("SelectedUserLevel");
                    DirtyChanged();
                }
            }
        }
        #endregion

        #region IsUserLevelListBusy
        public bool IsUserLevelListBusy
        {
            get
            {
                return DataStore.UserLevels.IsBusy;
            }
        }
        #endregion
        #region IsUserListBusy
        public bool IsUserListBusy
        {
            get
            {
                return DataStore.Users.IsBusy;
            }
        }
        #endregion
        #region IsDirectoryListBusy
        public bool IsDirectoryListBusy
        {
            get
            {
                return DataStore.DirectoryIsBusy;
            }
        }
        #endregion
        #region UserLevelSelectionEnabled
        public bool UserLevelSelectionEnabled
        {
            get
            {
                return _userLevelSelectionEnabled;
            }
            set
            {
                if (_userLevelSelectionEnabled != value)
                {
                    _userLevelSelectionEnabled = value;
                    RaisePropertyChanged("UserLevelSelectionEnabled");
                }
            }
        }
        #endregion
        #endregion

        #region Public Methods
        public override void LoadPageData()
        {
            BuildAssignmentTargets();
            LoadAssignment();
        }

        public void BuildAssignmentTargets()
        {
            // An existing collection is cleared rather than replaced, so views bound to it keep
            // the same instance.
            if (UserLevelTargets == null)
                UserLevelTargets = new ObservableCollection<UserLevelAssignmentTarget>();
            else
                UserLevelTargets.Clear();

            // Index 0 is a target built without a user level, and LoadAssignment falls back to it.
            // With three user levels loaded, the list holds four targets.
            UserLevelTargets.Add(new UserLevelAssignmentTarget());

            foreach (UserLevel uLevel in DataStore.UserLevels.Collection)
            {
                UserLevelTargets.Add(new UserLevelAssignmentTarget(uLevel));
            }
        }
        #endregion
        #region Private/internal Methods

        /// <summary>
        /// Writes _selectedUserLevel directly rather than through the setter, so SelectUserLevel
        /// does not run, permissions stay unchanged and no user is marked dirty. Does nothing until
        /// both a device and a user are selected.
        /// </summary>
        private void LoadAssignment()
        {
            if (_selectedDevice != null && _selectedUser != null)
            {
                foreach (UserLevelAssignmentTarget target in UserLevelTargets)
                {
                    target.Selected = false;
                }

                // The user has no permission for this device, so the no-level target at index 0 is
                // marked.
                if (_selectedUser.Permissions.Count == 0 || !HasPermissionFor(_selectedDevice, _selectedUser.Permissions))
                {
                    _selectedUserLevel = UserLevelTargets[0];
                    RaisePropertyChanged("SelectedUserLevel");
                    _selectedUserLevel.Selected = true;
                    RaisePropertyChanged("UserLevelTargets");
                    return;
                }

                // Only the first permission whose EntityRef equals the device's Id counts. For
                // example, permissions [{A, L2}] with device A and targets [none, L1, L2] mark L2.
                foreach (CognexPermission setting in _selectedUser.Permissions)
                {
                    if (_selectedDevice.Id == setting.EntityRef)
                    {

                        foreach (UserLevelAssignmentTarget target in UserLevelTargets)
                        {
                            if (target.Id == setting.UserLevelRef)
                            {
                                _selectedUserLevel = target;
                                RaisePropertyChanged("SelectedUserLevel");
                                _selectedUserLevel.Selected = true;
                                RaisePropertyChanged("UserLevelTargets");
                                return;
                            }
                        }

                        // The permission names a level that has no target, so nothing is marked
                        // and the selection becomes null.
                        _selectedUserLevel = null;
                        RaisePropertyChanged("SelectedUserLevel");
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Returns true at the first EntityRef that equals the node's Id, and false for an empty
        /// sequence.
        /// </summary>
        private bool HasPermissionFor(DirectoryNode node, IEnumerable<CognexPermission> permissions)
        {
            foreach (CognexPermission settings in permissions)
            {
                if (settings.EntityRef == node.Id)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Applies a target chosen in the view to the selected user's Permissions. The setter has
        /// already stored the target, so SelectedUserLevel.Id here equals selected.Id. A null
        /// target changes nothing.
        /// </summary>
        private void SelectUserLevel(UserLevelAssignmentTarget selected)
        {
            if (selected == null)
                return;

            foreach (UserLevelAssignmentTarget pair in UserLevelTargets)
            {
                pair.Selected = false;
            }

            selected.Selected = true;
            RaisePropertyChanged("UserLevelTargets");



            // With no permission for the device yet, one is added only for a target with a
            // non-empty Id, carrying the device's Id and an empty CognexUID.
            if (SelectedUser.Permissions.Count == 0 || !HasPermissionFor(SelectedDevice, SelectedUser.Permissions))
            {
                if (!string.IsNullOrEmpty(selected.Id))
                {
                    SelectedUser.Permissions.Add(new CognexPermission()
                    {
                        CognexUID = string.Empty,
                        EntityRef = SelectedDevice.Id,
                        UserLevelRef = SelectedUserLevel.Id
                    });
                }
            }
            else
            {
                // The device's permission is removed for an empty-Id target and otherwise gets the
                // new UserLevelRef. The break ends the enumeration right after either change.
                foreach (CognexPermission r in SelectedUser.Permissions)
                {
                    if (r.EntityRef == SelectedDevice.Id)
                    {
                        if (string.IsNullOrEmpty(selected.Id))
                        {
                            SelectedUser.Permissions.Remove(r);
                            break;
                        }

                        r.UserLevelRef = SelectedUserLevel.Id;
                        break;
                    }
                }
            }

            // Set even when Permissions did not change, for example when an empty-Id target is
            // chosen for a device that has no permission.
            SelectedUser.IsDirty = true;
        }
        #endregion
        #region Events
        #region DataStore_UserLevelIsBusyChanged
        private void DataStore_UserLevelIsBusyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("IsUserLevelListBusy");
            // The targets are rebuilt only once the user level load has finished, so they reflect
            // the full collection; the selection is then read again from the new targets.
            if (!IsUserLevelListBusy)
            {
                BuildAssignmentTargets();
                LoadAssignment();
                RaisePropertyChanged("UserLevelTargets");
            }
        }
        #endregion
        #region DataStore_DirectoryIsBusyChanged
        private void DataStore_DirectoryIsBusyChanged()
        {
            RaisePropertyChanged("IsDirectoryListBusy");
        }
        #endregion
        #region DataStore_UsersIsBusyChanged
        /// <summary>
        /// Any change on the users store may alter IsDirty, so the commands are re-queried as well.
        /// </summary>
        private void DataStore_UsersIsBusyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("IsUserListBusy");
            DirtyChanged();
        }
        #endregion

        #endregion

        #region PageBase Members

        public override void Initialize()
        {
            LoadPageData();
        }
        /// <summary>
        /// Scans only the users exposed through the filtered Users collection; the first dirty one
        /// makes the page dirty.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                foreach (User user in Users)
                {
                    if (user.IsDirty)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Calls Load on the users store, then re-reads the marked level for the current selection
        /// and re-queries the commands.
        /// </summary>
        public override void DiscardChanges()
        {
            DataStore.Users.Load();
            LoadAssignment();
            DirtyChanged();
        }

        public override void ApplyChanges()
        {
            List<User> dirtyAssignments = new List<User>();
            foreach (User user in Users)
            {
                if (user.IsDirty)
                    dirtyAssignments.Add(user);
            }

            DataStore.Users.AddUpdate(dirtyAssignments);

            // As this is not a true collection of Dirty objects (it's the full users collection) we need to
            // clear the flag here before the DirtyChanged call...
            foreach (User user in dirtyAssignments)
            {
                user.IsDirty = false;
            }

            DirtyChanged();
        }

        /// <summary>
        /// The commands' CanExecute reads IsDirty, so this runs after each step here that may
        /// change it.
        /// </summary>
        public override void DirtyChanged()
        {
            ApplyChangesCommand.RaiseCanExecuteChanged();
            DiscardChangesCommand.RaiseCanExecuteChanged();
        }
        #endregion


    }
}
