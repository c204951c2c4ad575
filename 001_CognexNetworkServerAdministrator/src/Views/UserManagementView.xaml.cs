using System.Windows.Controls;
using System.Windows.Navigation;

using Cognex.NetworkServer.Administrator.Client.ViewModels;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    /// <summary>
    /// Main view of the User manager page.
    /// </summary>
    public partial class UserManagementView : Page
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public UserManagementView()
        {
            InitializeComponent();

            // All instances of this page share one view model, so state persists across visits.
            DataContext = UserManagementViewModel.Instance;
        }

        #region model events

        /// <summary>
        /// Called when this page is navigated to.
        /// </summary>
        /// <param name="e">Navigation data</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Called before this page is navigated away from
        /// (because the user clicked on a link)
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // UserList is disposed whenever the page is left. A new page instance is therefore
            // needed for each visit, or the disposed control would be reused.
            UserList.Dispose();
        }

        /// <summary>
        /// Hands the list's selection to the view model, whose edit and remove commands work on it.
        /// </summary>
        private void UserList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = UserManagementViewModel.Instance.ListOfSelectedUsers;
            foreach (User user in e.RemovedItems)
            {
                selected.Remove(user);
            }
            foreach (User user in e.AddedItems)
            {
                selected.Add(user);
            }
        }

        #endregion

    }
}
