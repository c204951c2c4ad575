/*
 * A singleton page that shows, for the device-directory node the user selects, which user level
 * each user effectively holds there. Selecting a node runs LoadEffectiveUserLevels, which walks
 * from that node up through its ParentViewModel chain. It records for each user the first
 * permission found, so the grant at the nearest level wins over grants further up. LoadPageData
 * fills an Id-keyed dictionary from Directory. Initialize runs LoadPageData and then loads the
 * levels for the current selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Helpers;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class DeviceReportViewModel : PageBase<DeviceReportViewModel>
    {
        private DirectoryNode _selectedDevice;
        /// <summary>
        /// Filled by LoadPageData; with duplicate Ids the first node seen is kept.
        /// </summary>
        private readonly Dictionary<string, DirectoryNode> _deviceDictionary =
            new Dictionary<string, DirectoryNode>();
        private ObservableCollection<EffectiveUserLevel> _effectiveUserLevels = 
            new ObservableCollection<EffectiveUserLevel>();

        #region constructor 
        private DeviceReportViewModel()
        {
        }

        public static DeviceReportViewModel Instance
        {
            get
            {
                return SingletonInstance ?? CreateInstance(new DeviceReportViewModel());
            }
        }
        #endregion

        public override void LoadPageData()
        {
            // build the device dictionary
            _deviceDictionary.Clear();
            foreach (var flatDevice in Directory)
                if (!_deviceDictionary.ContainsKey(flatDevice.Id))
                    _deviceDictionary.Add(flatDevice.Id, flatDevice);
        }

        /// <summary>
        /// Returns the node itself first, then each ancestor up to one with no parent; a device D
        /// in group G under root R gives [D, G, R], and null gives an empty list.
        /// </summary>
        private IEnumerable<DirectoryNode> EnumerateParents(DirectoryNode dvm)
        {
            List<DirectoryNode> parents = new List<DirectoryNode>();

            // if no device set, return empty list
            if (dvm == null)
                return parents;

            // The current node is added before its parent is tested, so the last node with no
            // parent is still included.
            for (bool continueLoop = true; continueLoop; dvm = dvm.ParentViewModel)
            {
                parents.Add(dvm);
                continueLoop = (dvm.ParentViewModel != null);
            }

            return parents;
        }

        private void LoadEffectiveUserLevels()
        {
            // check if no device is selected
            if (SelectedDevice == null)
            {
                // With no selection the list is emptied and the change is announced, so the grid
                // clears.
                EffectiveUserLevels.Clear();
                RaisePropertyChanged("EffectiveUserLevels");
                return;
            }

            EffectiveUserLevels.Clear();
            ObservableCollection<EffectiveUserLevel> derivedLevels = 
                new ObservableCollection<EffectiveUserLevel>();

            // Holds the UIDs of users already matched, so a grant found nearer the selected node
            // is not overridden by one further up.
            List<string> processedUsers = new List<string>();

            // process all parents in the hierarchy
            foreach (var parent in EnumerateParents(SelectedDevice))
                foreach (var user in DataStore.Users.Collection)
                    // check if user is already in list
                    if (!processedUsers.Contains(user.CognexUID))
                        // scan all permission entries
                        foreach (var permission in user.Permissions)
                            // check for permission on current selected level
                            if (permission.EntityRef.Equals(parent.Id))
                            {
                                // find corresponding user level
                                UserLevel ul = (from userLevel in DataStore.UserLevels.Collection
                                                where userLevel.CognexUID == permission.UserLevelRef
                                                select userLevel).SingleOrDefault();

                                // If the referenced level is missing, scanning this user's
                                // permissions at this level stops, but the user is not marked as
                                // processed and can still match at a higher level.
                                if (ul == null)
                                    break;

                                derivedLevels.Add(new EffectiveUserLevel()
                                {
                                    GrantLocation = parent.Name,
                                    UserName = user.GivenName + " " + user.Surname + " (" + user.Login + ")",
                                    UserLevel = ul.Name
                                });

                                processedUsers.Add(user.CognexUID);
                                break;
                            }

            // Assigned through the setter so that the view is notified of the new collection.
            EffectiveUserLevels = derivedLevels;
        }

        #region properties
        public ObservableCollection<DirectoryNode> Directory
        {
            get 
            {
                return IsInDesignMode ? 
                    DesignTimeData.Directory : 
                    DataStore.DeviceDirectory; 
            }
        }

        public DirectoryNode SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");

                // Every selection change rebuilds the effective-level list at once.
                LoadEffectiveUserLevels();
            }
        }

        public ObservableCollection<EffectiveUserLevel> EffectiveUserLevels
        {
            get
            {
                // Design-time data lets the designer show sample rows without DataStore.
                return IsInDesignMode ?
                    DesignTimeData.EffectiveUserLevels :
                    _effectiveUserLevels;  
            }
            set
            {
                _effectiveUserLevels = value;
                RaisePropertyChanged("EffectiveUserLevels");
            }
        }
        #endregion

        public override void Initialize()
        {
            LoadPageData();
            LoadEffectiveUserLevels();
        }
    }
}
