using System.Windows.Controls;
using System.Windows.Navigation;

using Cognex.NetworkServer.Administrator.Client.ViewModels;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    /// <summary>
    /// Main view of the UserLevel Report page.
    /// </summary>
    public partial class UserLevelReportView : Page
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public UserLevelReportView()
        {
            InitializeComponent();

            // The page shares the single report view model instead of creating its own.
            DataContext = UserLevelReportViewModel.Instance;
        }

        #region model events

        /// <summary>
        /// Called when this page is navigated to.
        /// </summary>
        /// <param name="e">Navigation data</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var viewModel = this.DataContext as UserLevelReportViewModel;
            if (viewModel != null)
            {
                // Navigation is forwarded so the view model can refresh the report each time the
                // page is shown.
                viewModel.OnNavigatedTo(e);
            }
        }

        #endregion
    }
}
