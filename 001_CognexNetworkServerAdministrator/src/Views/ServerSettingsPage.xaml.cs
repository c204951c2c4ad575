using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.Controls;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    /// <summary>
    /// Settings page, for adjusting global settings
    /// </summary>
    public partial class ServerSettingsView : Page
    {
        public ServerSettingsView()
        {
            InitializeComponent();
            // The singleton view model is shared by every instance of this page.
            DataContext = ServerSettingsViewModel.Instance;
        }
        #region Overrides of Page

        /// <summary>
        /// Invoked when the page is navigated to.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Each visit is forwarded to the shared model so it can react to the page being shown
            // again.
            var model = DataContext as ServerSettingsViewModel;
            if (model != null)
            {
                model.OnNavigatedTo(e);
            }
        }
        #endregion

        /// <summary>
        /// Invoked as we are navigating away from a page
        /// </summary>
        /// <param name="e">The arguments.</param>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // The base handler runs first. The model then receives the cancellable arguments and
            // may set Cancel to keep the user on this page.
            base.OnNavigatingFrom(e);

            var model = DataContext as ServerSettingsViewModel;
            if (model != null)
            {
                model.OnNavigatingAway(e);
            }
        }
    }
}
