using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.Views;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;
using Cognex.NetworkServer.Administrator.Client.ViewModels.ComplexData;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    /// <summary>
    /// This node represents an entry in the directory tree of CDS including all data necessary to display and edit it.
    /// </summary>
    [CustomValidation(typeof(DeviceValidator), "ValidateDevice")]
    public class DirectoryNode : ObservableObject, IMemento<DirectoryNodeMemento>
    {
        #region Properties

        #region Properties for XAML Binding

        /// <summary>
        /// In the GUI editing the Label a edited field is shown which stores the string until it is accepted to be valid.
        /// </summary>
        [Display(Name = "Device_Name", ResourceType = typeof(ApplicationStrings), Order = 0)]
        [Required]
        [StringLength(40, ErrorMessageResourceName = "Device_Name_Field_Length_Exceeded", ErrorMessageResourceType = typeof(ApplicationStrings))]
        public string EditedName
        {
            get => _editedName;
            set
            {
                if (_editedName != value)
                {
                    _editedName = value;
                    RaisePropertyChanged("EditedName");
                }
            }
        }

        /// <summary>
        /// Storage for the Label shown on the GUI for editing.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Determines if the device represented by this Model supports permissions.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool PermissionsSupported
        {
            get
            {
                // Only product nodes report permission support; a device or group listing
                // "Permissions" still returns false, because only the product initializer fills
                // the feature list.
                if (IsProduct && _supportedFeatures.Contains("Permissions"))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Subtree of devices.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public ObservableCollection<DirectoryNode> Devices
        {
            get => _devices;
            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    RaisePropertyChanged("Devices");
                }
            }
        }

        /// <summary>
        /// Determines if the data of this entry was changed and should be stored on the device.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    RaisePropertyChanged("IsDirty");
                }
            }
        }

        /// <summary>
        /// String pointing to a resource which should be diplayed as icon of this entry.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Icon
        {
            get
            {
                if (IsDevice)
                    return DirectoryNode._deviceIcon;
                else if (IsDeviceGroup)
                    return DirectoryNode._deviceGroupIcon;

                // Product nodes and any other type get no icon, so bindings must accept an empty
                // path.
                return string.Empty;
            }
        }

        /// <summary>
        /// Determines if there is an Image stored as product image for this device.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool ProductImageAvailable
        {
            // A non-null but empty array still counts as available here, while ProductImage
            // returns null for it.
            get => _productImage != null;
        }

        /// <summary>
        /// Returns the product image if stored for this entry.
        /// The image is created from the stored data on each access.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public BitmapImage ProductImage
        {
            // Use lazy loading of product images
            get => GetProductImage();
        }

        /// <summary>
        /// If an entry has devices this property tells if
        /// the user interface should show the children.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool Expanded
        {
            get => _expanded;
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    RaisePropertyChanged("Expanded");
                }
            }
        }

        /// <summary>
        /// This could make items unfilterable. 
        /// Because the groups content is always ok these are visible
        /// no matter what state the filter has..
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool AlwaysVisible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    RaisePropertyChanged("AlwaysVisible");
                }
            }
        }

        /// <summary>
        /// True, if this node is a root node, which does not have a parent
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsRoot
        {
            // Throws if ParentId is null; only the product initializer sets it to an empty string,
            // and device and group nodes take it from the model.
            get => ParentId.Equals(string.Empty);
        }

        /// <summary>
        /// Store type of this entry.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public DeviceType Type
        {
            get => _deviceType;
            set
            {
                // No equality check, so every assignment raises Type, even with an unchanged
                // value.
                _deviceType = value;
                RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Determines if this Model represents a device.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsDevice
        {
            get => Type == DeviceType.Device;
        }

        /// <summary>
        /// Determines if this Model represents a device group.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsDeviceGroup
        {
            get => Type == DeviceType.DeviceGroup;
        }

        /// <summary>
        /// Determines if this Model represents a product instance.
        /// This works only for unsaved CDS as a finished CDS would contain device and device group entries only.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsProduct
        {
            get => Type == DeviceType.Product;
        }

        /// <summary>
        /// Determines if this Model represents the node for this CDS.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsCDS
        {
            // Compares against fixed ids; throws if Id was never set, as with the default
            // constructor.
            get => Id.Equals("CognexDirectoryServer");
        }

        /// <summary>
        /// Determines if this Model represents the device directory node.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsDeviceDirectory
        {
            get => Id.Equals("DeviceDirectory");
        }

        /// <summary>
        /// Physical address of a device.
        /// </summary>
        public string PhysicalAddress
        {
            get => _physicalAddress;
        }

        /// <summary>
        /// Unique id which references the data on a device.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Id
        {
            get => _id;
            set
            {
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Unique id of the parent device on a device.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string ParentId
        {
            get => _parentId;
            set
            {
                if (_parentId != value)
                {
                    _parentId = value;
                    RaisePropertyChanged("ParentId");
                }
            }
        }

        /// <summary>
        /// ViewModel of the parent of this entry.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public DirectoryNode ParentViewModel { get; set; }

        #endregion Properties for XAML Binding

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DirectoryNode()
        {
            // The default state is an unnamed device group with no id or parent id, so Id and
            // ParentId based members throw until an Init method runs.
            _devices = new ObservableCollection<DirectoryNode>();
            _deviceType = DeviceType.DeviceGroup;
            _currentValue = new CognexDeviceGroup();
            _isDirty = false;
            _physicalAddress = string.Empty;
            _devices = new ObservableCollection<DirectoryNode>();
            _supportedFeatures = new List<string>();
            _productImage = null;
        }

        /// <summary>
        /// Constructor embedding a model bound to this ViewModel.
        /// </summary>
        /// <param name="item">The Model containing data to display.</param>
        public DirectoryNode(Object item)
            : this()
        {
            // The checks are independent, so a model matching more than one type is initialized by
            // each matching overload in turn, and the last one wins.
            if (item is CognexDevice)
            {
                InitDeviceViewModel(item as CognexDevice);
            }

            if (item is CognexProduct)
            {
                InitDeviceViewModel(item as CognexProduct);
            }

            if (item is CognexDeviceGroup)
            {
                InitDeviceViewModel(item as CognexDeviceGroup);
            }
        }

        /// <summary>
        /// Sets this node up to contain a device node.
        /// </summary>
        /// <param name="device">Device to set this node up with.</param>
        public void InitDeviceViewModel(CognexDevice device)
        {
            // Initialize fields
            _deviceType = DeviceType.Device;
            _currentValue = device;

            // Init basic stuff
            _name = device.Name;
            // Fields are set directly, so no change notifications are raised during
            // initialization.
            _editedName = device.Name;
            _id = device.CognexUID;
            _physicalAddress = device.PhysicalAddress;
            _parentId = device.ParentCognexUID;

            _visible = true; // Because groups stay visible no matter what the filter normally does..
        }

        /// <summary>
        /// Sets this node to represent a product node.
        /// </summary>
        /// <param name="product">Product to use for this node.</param>
        public void InitDeviceViewModel(CognexProduct product)
        {
            // Initialize fields
            _deviceType = DeviceType.Product;
            _currentValue = product;

            // Init basic stuff
            _name = product.Name;
            _editedName = product.Name;
            _id = product.CognexUID;
            _parentId = string.Empty;
            _productImage = product.ProductImage;
            // Products start hidden, unlike devices and groups, which bypass the filter.
            _visible = false;
            // Appends rather than replaces, so calling this twice on one node duplicates the
            // features.
            _supportedFeatures.AddRange(product.SupportedFeatures);
        }

        /// <summary>
        /// Sets this node up to contain a device group node.
        /// </summary>
        /// <param name="deviceGroup">Device group to set this node up with.</param>
        public void InitDeviceViewModel(CognexDeviceGroup deviceGroup)
        {
            // Initialize fields
            _deviceType = DeviceType.DeviceGroup;
            _currentValue = deviceGroup;

            // Init basic stuff
            _name = deviceGroup.Name;
            _editedName = deviceGroup.Name;
            _id = deviceGroup.CognexUID;
            _parentId = deviceGroup.ParentCognexUID;

            _visible = true; // Because groups stay visible no matter what the filter normally does..
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Callable from XAML to open the dialog to modify the entry of this node.
        /// </summary>
        internal void DisplayWindow()
        {
            _deviceGroupDialog = new DeviceGroupDialog();
            _deviceGroupDialog.Closing += _deviceGroupWindow_Closing;
            _deviceGroupDialog.DataContext = this;
            // The field is set without notification, so the dialog shows Name as the starting text
            // and earlier unaccepted edits are dropped.
            _editedName = Name;
            _deviceGroupDialog.Show();
        }

        /// <summary>
        /// New device group name is stored locally and set on device if
        /// transfer is clicked by the user.
        /// </summary>
        void _deviceGroupWindow_Closing(object sender, CancelEventArgs e)
        {
            // Any result other than true (cancel, close, unset) leaves Name and the backend
            // untouched.
            if (_deviceGroupDialog.DialogResult == true)
            {
                // copy new name and set it to device
                Name = EditedName;
                // Deferred on the dispatcher so the backend update runs after the dialog has
                // finished closing.
                DispatcherHelper.RunAsync(UpdateDeviceGroupOnBackend);
            }
        }

        /// <summary>
        /// Assembles the new name of the device group and triggers an update on the backend.
        /// </summary>
        void UpdateDeviceGroupOnBackend()
        {
            if (IsDeviceGroup)
            {
                CognexDeviceGroup dg = GetCurrentDeviceGroup();
                // Devices and products are never sent from here; only group renames reach the
                // backend.
                DataStore.DeviceGroups.AddUpdate(dg, dg.Name);
            }
        }

        /// <summary>
        /// Returns the device group representation of this ViewModel.
        /// </summary>
        /// <returns>Device group with this ViewModels data.</returns>
        public CognexDeviceGroup GetCurrentDeviceGroup()
        {
            // Builds a new object from the current values rather than returning the stored model.
            return new CognexDeviceGroup() { CognexUID = Id, Name = Name, ParentCognexUID = ParentId };
        }

        /// <summary>
        /// Returns the device representation of this ViewModel.
        /// </summary>
        /// <returns>Device with this ViewModels data.</returns>
        public CognexDevice GetCurrentDevice()
        {
            CognexDevice newNode = new CognexDevice();
            CognexDevice dev = _currentValue as CognexDevice;

            // Returns null for groups and products, so callers must check.
            if (dev == null)
                return null;

            // Copy all values to new node
            newNode.Name = Name;
            newNode.CognexUID = Id;
            newNode.ParentCognexUID = ParentId;
            // Address and product type come from the original model, since the node cannot edit
            // them.
            newNode.PhysicalAddress = dev.PhysicalAddress;
            newNode.ProductType = dev.ProductType;

            return newNode;
        }

        /// <summary>
        /// Checks if a name already is used in the subtree shown by this model.
        /// </summary>
        ///  <returns>True, if the name is already used by another node, false otherwise.</returns>
        public bool DeviceGroupNameAlreadyExists(DirectoryNode dg)
        {
            // Not a device group -> no name collisions possible
            if (IsDeviceGroup == false)
                return false;

            // Check this node, unless it is the edited group itself (the tree may have been
            // rebuilt, so it is matched by Id)
            if (Id != dg.Id && string.Equals(Name.ToUpper(), dg.EditedName.ToUpper()))
                return true;

            // Return true if recursion has found something
            bool nameUsed = false;

            // Run over all children
            foreach (DirectoryNode dn in Devices)
            {
                // Device children are skipped, so groups beneath a device are never checked.
                if (dn.IsDeviceGroup)
                    nameUsed |= dn.DeviceGroupNameAlreadyExists(dg);
            }

            return nameUsed;
        }

        /// <summary>
        /// Gets all ViewModels which are tagged as changed starting at this node.
        /// </summary>
        /// <param name="changeList">List whcih will be filled with dirty nodes.</param>
        internal void GetChangedDevices(List<DirectoryNode> changeList)
        {
            foreach (DirectoryNode cdn in Devices)
            {
                // Reads the field directly; the node itself is never added, only its descendants.
                if (cdn._isDirty)
                    changeList.Add(cdn);

                // Proccess subtree
                cdn.GetChangedDevices(changeList);
            }
        }

        /// <summary>
        /// Checks if the node on this level or in the subtree with this node as root is dirty.
        /// </summary>
        /// <param name="recursive">True to search through the subtree for dirty nodes.</param>
        /// <returns>True, if this nodes is or a node from the subtree.</returns>
        internal bool CheckSiblingsAreDirty(bool recursive)
        {
            foreach (DirectoryNode cdn in Devices)
            {
                // Only children are checked, never this node, despite the method name.
                if (cdn.IsDirty)
                    return true;
                else if (recursive == true && cdn.CheckSiblingsAreDirty(recursive))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Simple search algorithm to find a node in the device subtree.
        /// </summary>
        /// <param name="id">UID of node to search.</param>
        /// <returns>Found node or null, if no node could be found with the given UID.</returns>
        internal DirectoryNode FindById(string id)
        {
            DirectoryNode foundNode = null;

            // Check this node
            if (Id.Equals(id))
                return this;

            // Search other nodes
            foreach (DirectoryNode child in Devices)
            {
                foundNode = child.FindById(id);
                if (foundNode != null)
                    break;
            }

            return foundNode;
        }

        /// <summary>
        /// Marks all device that have changed their parent as dirty.
        /// Must be called to update all necessary nodes!
        /// </summary>
        internal void MarkChangedItems()
        {
            foreach (DirectoryNode cdn in Devices)
            {
                // If stored parent id does not match parent -> some device was moved on the tree
                if (!cdn.ParentId.Equals(Id))
                {
                    cdn.ParentId = Id;
                    cdn.IsDirty = true;
                }

                // Recursion runs after the fix-up, so every level compares against its own
                // corrected parent.
                cdn.MarkChangedItems();
            }
        }

        /// <summary>
        /// Provides a flat list of items in the tree starting from this node.
        /// </summary>
        internal System.Collections.Generic.List<Client.ViewModels.DirectoryNode> GetFlatSubDirectory()
        {
            List<DirectoryNode> resultList = new List<DirectoryNode>();
            ObservableCollection<DirectoryNode> deviceList = new ObservableCollection<DirectoryNode>();
            // Wrapped in a list so the start node is included, in pre-order: the node, then each
            // subtree.
            deviceList.Add(this);
            
            // Fill list
            WalkDeviceDirectory(deviceList, resultList);

            return resultList;
        }

        /// <summary>
        /// Recursive calling method to fill a list from a node.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="resultList"></param>
        private void WalkDeviceDirectory(IEnumerable<DirectoryNode> devices, List<DirectoryNode> resultList)
        {
            foreach (DirectoryNode node in devices)
            {
                if (node != null)
                {
                    resultList.Add(node);
                    if (node.Devices != null)
                        WalkDeviceDirectory(node.Devices, resultList);
                }
            }
        }

        /// <summary>
        /// Creates a BitmapImage from the byte[] stored in the node and returns it.
        /// </summary>
        BitmapImage GetProductImage()
        {
            // Return an empty image if none available
            if (_productImage == null || _productImage.Length == 0)
                return null;

            // ... Copy array elements into a stream.
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(_productImage, 0, _productImage.Length))
            {
                BitmapImage image = new BitmapImage();
                image.SetSource(memoryStream);
                return image;
            }
        }

        /// <summary>
        /// Only the expansion state is saved, for keeping the tree open across reloads.
        /// </summary>
        public DirectoryNodeMemento GetState() => new DirectoryNodeMemento(Expanded);
        public void RestoreState(DirectoryNodeMemento state)
        {
            Expanded = state.Expanded;
        }

        #endregion Methods

        #region Fields

        // The modified name
        string _name;

        // Not yet accepted name modifications
        string _editedName;

        // Entry was changed
        bool _isDirty;

        // Device type
        DeviceType _deviceType;

        // Data contained in the ViewModel
        object _currentValue;

        // Node information
        string _id, _parentId;

        // Physical address of the node
        string _physicalAddress;

        // Image stored for a product
        byte[] _productImage;

        // Icons which should be displayed
        const string _deviceIcon = "/Assets/Resources/Images/generic_cam_32.png";
        const string _deviceGroupIcon = "/Assets/Resources/Images/group_node_32.png";

        // Node is shown on tree and subtree
        bool _expanded;

        // This node and its children are visible
        bool _visible;

        // List of features supported by this device
        List<string> _supportedFeatures;

        // Storing the dialog to be open while editing
        DeviceGroupDialog _deviceGroupDialog;

        // Contents of a device group
        ObservableCollection<DirectoryNode> _devices;

        #endregion Fields
    }
}
