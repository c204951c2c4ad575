/*
 * Device management page bound to the shared DeviceManagementViewModel instance. It shows the
 * group editing buttons only when the LDAP server configuration enables device groups. Devices are
 * moved between groups by drag and drop in DeviceDirectoryTree. The dragged node is always read
 * from the tree's SelectedItem, so the selection handler must keep the view model in step with it.
 * A drop rewrites the node's ParentId, marks it dirty and tells the view model through
 * DirtyChanged.
 */
using System.Windows;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using Microsoft.Windows;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class DeviceManagementView : System.Windows.Controls.Page
    {
        public DeviceManagementView()
        {
            InitializeComponent();
            DataContext = DeviceManagementViewModel.Instance;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            // The flag is read on each navigation, so a changed LDAP setting takes effect the next
            // time the page is shown.
            var visibility = DataStore.LDAPServerConfig.Value.EnableDeviceGroups ? Visibility.Visible : Visibility.Collapsed;
            
            Add.Visibility = visibility;
            Edit.Visibility = visibility;
            Remove.Visibility = visibility;
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            var model = DataContext as DeviceManagementViewModel;
            if (model != null)
            {
                model.OnNavigatingAway(e);
            }
        }

        private void FixedTreeViewDragDropTarget_DragOver(object sender, Microsoft.Windows.DragEventArgs e)
        {
            var draggingNode = DeviceDirectoryTree.SelectedItem as DirectoryNode;
            // The drop target is found from the data context of the element under the pointer, so
            // empty tree space gives null.
            var draggingToNode = ((FrameworkElement)e.OriginalSource).DataContext as DirectoryNode;

            // The drag is refused when nothing is selected, the pointer is not over a node, a node
            // is dragged onto itself, or the target is not a device group. Marking it handled
            // keeps DragDropEffects.None from being overridden.
            if (draggingNode == null || draggingToNode == null || draggingNode.Id == draggingToNode.Id || !draggingToNode.IsDeviceGroup)
            {
                e.Effects = Microsoft.Windows.DragDropEffects.None;
                e.Handled = true;
            }
        }

        private void DragDropTarget_OnDrop(object sender, Microsoft.Windows.DragEventArgs e)
        {
            var source = DeviceDirectoryTree.SelectedItem as DirectoryNode;
            var uiElement = e.OriginalSource as FrameworkElement;

            if (uiElement != null)
            {
                var node = uiElement.DataContext as DirectoryNode;

                // The group check is repeated here because the drop handler does not rely on
                // DragOver having refused the drag.
                if (node != null && source != null && node.IsDeviceGroup)
                {
                    // Re-parenting only changes the local node. IsDirty and DirtyChanged let the
                    // view model know there is an unsaved change to store later.
                    source.ParentId = node.Id;
                    source.IsDirty = true;

                    var model = DataContext as DeviceManagementViewModel;
                    if (model != null)
                    {
                        model.DirtyChanged();
                    }
                }
            }
        }

        private void DeviceDirectoryTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var model = DataContext as DeviceManagementViewModel;
            if (model != null)
            {
                // The as-cast turns a cleared selection, or any item that is not a node, into null
                // for the view model.
                var selectedDevice = e.NewValue as DirectoryNode;
                model.SelectedDevice = selectedDevice;
            }
        }
    }
}
