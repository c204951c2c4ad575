using System.Windows.Controls;
using System.Windows.Navigation;

using Cognex.NetworkServer.Administrator.Client.ViewModels;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    /// <summary>
    /// Main view of the User Report page.
    /// </summary>
    public partial class UserReportView : Page
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public UserReportView()
        {
            InitializeComponent();

            // The page binds to the shared report view model singleton.
            DataContext = UserReportViewModel.Instance;
        }

        #region model events

        /// <summary>
        /// Called when this page is navigated to.
        /// </summary>
        /// <param name="e">Navigation data</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var viewModel = this.DataContext as UserReportViewModel;
            if (viewModel != null)
            {
                // Navigation is forwarded so that report data is reloaded on every visit.
                viewModel.OnNavigatedTo(e);
            }
        }

        #endregion

    }
}
