/*
 * Shows emergency user management by binding the page to the single view model exposed through
 * EmergencyUserManagementViewModel.Instance; arriving at the page starts no extra work.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.ViewModels.Pages;

namespace Cognex.NetworkServer.Administrator.Client.Views.Pages
{
    public partial class EmergencyUserManagementPage : Page
    {
        public EmergencyUserManagementPage()
        {
            InitializeComponent();

            // Each new page reuses this instance, so the view model's state outlives the page.
            DataContext = EmergencyUserManagementViewModel.Instance;
        }

        #region model events

        /// <summary>
        /// Called when this page is navigated to.
        /// </summary>
        /// <param name="e">Navigation data</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }


        #endregion
    }
}
