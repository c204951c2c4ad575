/*
 * A singleton page that lets a user holding the CDSMANAGE privilege create, edit and remove device
 * groups and devices in the device directory tree held by DataStore. Three RelayCommands wrap the
 * create, edit and remove methods. The remove and edit commands decide whether they can run from
 * SelectedDevice, so its setter re-raises their CanExecuteChanged. Busy state is forwarded from
 * DataStore's DirectoryIsBusyChanged event as IsDirectoryListBusy; the handler is attached in the
 * constructor and detached in Dispose. Edits live on DirectoryNode objects flagged as dirty.
 * ApplyChanges gathers those nodes, clears their flags and pushes devices and groups to DataStore
 * in two batches, and DirtyChanged simply runs ApplyChanges.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Generic;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel.DataAnnotations;
using Administrator.Client;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class DeviceManagementViewModel : PageBase<DeviceManagementViewModel>
    {
        #region members
        /// <summary>
        /// Backing field for SelectedDevice; it is null until the view sets a selection.
        /// </summary>
        private DirectoryNode _selectedDevice;
        #endregion

        #region constructor 
        /// <summary>
        /// Private so that the only way to get an instance is the Instance property, which creates
        /// it once and then reuses SingletonInstance.
        /// </summary>
        private DeviceManagementViewModel()
        {
            //Setup RelayCommands for Device-Directory management.
            RemoveDeviceGroupCommand = new RelayCommand<DirectoryNode>(RemoveDeviceGroupFromDirectory, (DirectoryNode device) => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && SelectedDevice != null && !SelectedDevice.IsDeviceDirectory && SelectedDevice.IsDeviceGroup);
            // The same test as for removal, so edit and remove are always enabled together.
            EditDeviceGroupCommand = new RelayCommand<DirectoryNode>(EditDeviceGroupInDirectory, (DirectoryNode device) => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE) && SelectedDevice != null && SelectedDevice.IsDeviceGroup && !SelectedDevice.IsDeviceDirectory);
            // Only the privilege is checked, so adding works with no selection; a null parameter
            // is then resolved to the first directory node in CreateDeviceGroupInDirectory.
            AddDeviceGroupCommand = new RelayCommand<DirectoryNode>(CreateDeviceGroupInDirectory, (DirectoryNode device) => Session.CurrentUser.HasPrivilege(PrivilegeTree.CDSMANAGE));
            DataStore.DirectoryIsBusyChanged += DataStore_DirectoryIsBusyChanged;
        }

        private void DataStore_DirectoryIsBusyChanged()
        {
            // Bindings re-read IsDirectoryListBusy, which reads DataStore.DirectoryIsBusy live, so
            // no value is cached here.
            RaisePropertyChanged("IsDirectoryListBusy");
        }
		
		public override void Dispose()
        {
            base.Dispose();
            //Remove the IsDirectoryBusyChanged even
            DataStore.DirectoryIsBusyChanged -= DataStore_DirectoryIsBusyChanged;
        }

        public static DeviceManagementViewModel Instance
        {
            get
            {
                return SingletonInstance ?? CreateInstance(new DeviceManagementViewModel());
            }
        }

        /// <summary>
        /// Removes the specified devicegroup or device from the DataStore.
        /// Checks for empty devicegroup and unsaved data prior to removing a devicegroup.
        /// This method is used as delegate in the RemoveDeviceGroupCommand.
        /// </summary>
        /// <param name="device"></param>
        internal void RemoveDeviceGroupFromDirectory(DirectoryNode device)
        {
            if (device != null)
            {
                if (device.IsDeviceGroup)
                {
                    // The group is fetched before the checks, but it is only used if both checks
                    // pass.
                    CognexDeviceGroup cognexDeviceGroup = device.GetCurrentDeviceGroup();
                    // A group that still holds devices is refused, so devices are never orphaned
                    // by removing their group.
                    if (device.Devices.Count > 0)
                    {
                        MessageBox.Show(ApplicationStrings.DeviceGroup_NotEmpty_Warning, ApplicationStrings.Warning, MessageBoxButton.OK);
                        return;
                    }

                    // IsDirty covers the whole directory, so an unsaved change on any node blocks
                    // removing any group.
                    if (IsDirty)
                    {
                        MessageBox.Show(ApplicationStrings.Device_NotSaved_Warning, ApplicationStrings.Warning, MessageBoxButton.OK);
                        return;
                    }
                    DataStore.DeviceGroups.Remove(cognexDeviceGroup);
                }
                else if (device.IsDevice)
                {
                    CognexDevice cognexDevice = device.GetCurrentDevice();
                    // Devices need an OK confirmation; a group that passes the checks above is
                    // removed without asking.
                    if (MessageBox.Show(ApplicationStrings.Device_Removal_Confirmation, ApplicationStrings.Device_Removal_Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        DataStore.Devices.Remove(cognexDevice);
                    }
                }
                else
                    MessageBox.Show(ApplicationStrings.Device_Removal_Warning, ApplicationStrings.Warning, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// This method is used as a delegate for the AddDeviceGroupCommand.
        /// Creates a devicegroup DVMobj and displays the devicegroup-popup for data entry.
        /// </summary>
        /// <param name="parentDirectoryNode"></param>
        internal void CreateDeviceGroupInDirectory(DirectoryNode parentDirectoryNode)
        {
            DirectoryNode targetDirectoryNode = parentDirectoryNode;
            // With no parameter and a non-empty directory, the first directory node becomes the
            // target; with an empty directory the target stays null.
            if (targetDirectoryNode == null && DeviceDirectory.Count > 0)
            {
                // if no device group is selected --> use root node.
                targetDirectoryNode = DeviceDirectory[0];
            }

            // check if user tries to create a root level device group
            if (targetDirectoryNode == null)
            {
                // Only reached when the directory is empty: the new node is marked dirty so that
                // ApplyChanges picks it up, and it has no parent view model.
                DirectoryNode groupToAdd = new DirectoryNode() { ParentId = "DeviceDirectory", ParentViewModel = null, IsDirty = true };
                groupToAdd.DisplayWindow();
            }
            else
            {
                // Groups can only be nested under groups, so a device as target shows a warning
                // and nothing is created.
                if (!targetDirectoryNode.IsDeviceGroup)
                {
                    MessageBox.Show(ApplicationStrings.DeviceGroup_InDeviceCreation_Warning);
                    return;
                }

                // The new node links to its parent both by Id and by reference, and is flagged
                // dirty so that it is saved on the next ApplyChanges.
                DirectoryNode groupToAdd = new DirectoryNode() { ParentId = targetDirectoryNode.Id, ParentViewModel = targetDirectoryNode, IsDirty = true };
                groupToAdd.DisplayWindow();
            } 
        }

        /// <summary>
        /// This method is used as delegate for the EditDeviceGroupCommand.
        /// Launches the edit-popup for the specified devicegroup.
        /// </summary>
        /// <param name="device"></param>
        internal void EditDeviceGroupInDirectory(DirectoryNode device)
        {
            if (device != null)
            {
                if (device.IsDeviceGroup)
                {
                    // The node opens its own edit window; this method only filters out non-group
                    // nodes.
                    device.DisplayWindow();
                }
                else
                {
                    MessageBox.Show(ApplicationStrings.Device_Edit_Warning, ApplicationStrings.Warning, MessageBoxButton.OK);
                }
            }
        }
        #endregion

        #region properties
        public ObservableCollection<DirectoryNode> DeviceDirectory
        {
            // Design-time data lets the designer render the tree without DataStore.
            get { return IsInDesignMode ? DesignTimeData.Directory : DataStore.DeviceDirectory; }
        }

        /// <summary>
        /// Gets or sets the selected device
        /// </summary>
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

                // Both commands read SelectedDevice in their can-execute tests, so they must be
                // re-evaluated on every change.
                RemoveDeviceGroupCommand.RaiseCanExecuteChanged();
                EditDeviceGroupCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsDirectoryListBusy
        {
            get
            {
                return DataStore.DirectoryIsBusy;   
            }
        }

        /// <summary>
        /// Gets the RelayCommand that performs the Delegate method for removing a devicegroup from the device-directory
        /// </summary>
        public RelayCommand<DirectoryNode> RemoveDeviceGroupCommand { get; private set; }
        /// <summary>
        /// Gets the RelayCommand that performs the Delegate method for editing a devicegroup from the device-directory
        /// </summary>
        public RelayCommand<DirectoryNode> EditDeviceGroupCommand { get; private set; }
        /// <summary>
        /// Gets the RelayCommand that performs the Delegate method for creating a devicegroup in the device-directory
        /// </summary>
        public RelayCommand<DirectoryNode> AddDeviceGroupCommand { get; private set; }
        #endregion

        #region public methods
        public override void Initialize()
        {
        }

        public override bool IsDirty
        {
            get
            {
                // Each top-level node is checked itself and through CheckSiblingsAreDirty(true);
                // the first hit returns true, and an empty directory yields false.
                foreach (var vm in DeviceDirectory)
                {
                    if (vm.IsDirty)
                        return true;
                    if (vm.CheckSiblingsAreDirty(true))   //children are ignored as they are included.
                        return true;
                }
                return false;
            }
        }

        public override void DiscardChanges()
        {
            // The tree is rebuilt from DataStore, replacing the edited nodes; DirtyChanged then
            // runs ApplyChanges, which sends only nodes still flagged dirty.
            DataStore.BuildDirectoryTree();
            DirtyChanged();
        }

        public override void ApplyChanges()
        {
            // Top-level dirty nodes are added directly, and GetChangedDevices appends changed
            // nodes below them into the same list.
            List<DirectoryNode> changedNodes = new List<DirectoryNode>();
            foreach (DirectoryNode deviceViewModel in DeviceDirectory)
            {
                if (deviceViewModel.IsDirty)
                    changedNodes.Add(deviceViewModel);
                deviceViewModel.GetChangedDevices(changedNodes);
            }

            List<CognexDevice> cognexDevices = new List<CognexDevice>();
            List<CognexDeviceGroup> cognexDeviceGroups = new List<CognexDeviceGroup>();
            foreach (var item in changedNodes)
            {
                // The flag is cleared before the data is sent, so a node is not collected twice by
                // a later call.
                item.IsDirty = false;
                if (item.IsDevice)
                {
                    cognexDevices.Add(item.GetCurrentDevice());
                }
                else if (item.IsDeviceGroup)
                {
                    cognexDeviceGroups.Add(item.GetCurrentDeviceGroup());
                }
            }

            // Empty batches are skipped, so a call with no changes makes no DataStore update.
            if (cognexDevices.Count > 0)
                DataStore.Devices.AddUpdate(cognexDevices);
            if (cognexDeviceGroups.Count > 0)
                DataStore.DeviceGroups.AddUpdate(cognexDeviceGroups);
        }

        public override void DirtyChanged()
        {
            // Any dirty change is saved at once instead of waiting for an explicit apply.
            ApplyChanges();
        }
        #endregion
    }
}
