/*
 * Edits user levels and their privileges on a page bound to the shared
 * UserLevelManagementViewModel. Ticking a privilege checkbox marks the selected user level dirty
 * and tells the view model, then finds the tree node holding the checkbox and spreads the change
 * through the privilege hierarchy. Leaving the page hands the cancellable navigation arguments to
 * the view model.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using System.Windows;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    /// <summary>
    /// Main view of the UserLevel manager page.
    /// </summary>
    public partial class UserLevelManagementView : Page
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public UserLevelManagementView()
        {
            InitializeComponent();

            DataContext = UserLevelManagementViewModel.Instance;
        }

        /// <summary>
        /// Called before this page is navigated away from
        /// (because the user clicked on a link)
        /// </summary>
        /// <remarks>
        /// Allow the user to prevent leaving if the data hasn't
        /// been saved
        /// </remarks>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            var viewModel = this.DataContext as UserLevelManagementViewModel;
            if (viewModel != null)
            {
                viewModel.OnNavigatingAway(e);
            }

        }

        private void PrivilegeCheckbox_Click(object sender, RoutedEventArgs e)
        {
            UserLevel item = UserLevelList.SelectedItem as UserLevel;

            if (item != null)
            {
                // The flag is set before DirtyChanged, so the view model sees it when it reacts.
                item.IsDirty = true;

                var viewModel = this.DataContext as UserLevelManagementViewModel;
                if (viewModel != null)
                {
                    viewModel.DirtyChanged();
                }
            }

            // The tree walk runs even when no user level is selected; only the propagation depends
            // on finding a node.
            TreeViewItem myTVI = GetParentTreeViewItem((DependencyObject)sender);

            if (myTVI != null)
            {
                PrivilegeHierarchyItem hierarchyItem = myTVI.DataContext as PrivilegeHierarchyItem;

                if (hierarchyItem != null)
                {
                    // Propagated is reset before the change is pushed to descendants and then to
                    // ancestors.
                    hierarchyItem.Propagated = false;
                    hierarchyItem.PropagateDown();
                    hierarchyItem.PropagateUp();
                }
            }
        }

        private TreeViewItem GetParentTreeViewItem(DependencyObject item)
        {
            if (item == null)
            {
                return null;
            }
            else
            {
                DependencyObject parentObject = VisualTreeHelper.GetParent(item);

                // Climbs one visual parent per call and returns the nearest TreeViewItem ancestor;
                // past the root GetParent yields null, which ends the recursion with null.
                return parentObject as TreeViewItem ?? GetParentTreeViewItem(parentObject);
            }

        }

    }
}
