/*
 * Device report page bound to the shared DeviceReportViewModel instance. It passes navigation into
 * the page on to that view model, and each tree selection becomes the view model's SelectedDevice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using Microsoft.Windows;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class DeviceReportView : System.Windows.Controls.Page
    {
        public DeviceReportView()
        {
            InitializeComponent();
            DataContext = DeviceReportViewModel.Instance;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var model = DataContext as DeviceReportViewModel;
            if (model != null)
            {
                model.OnNavigatedTo(e);
            }
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var model = DataContext as DeviceReportViewModel;
            if (model != null)
            {
                // The as-cast sets SelectedDevice to null when the selection is cleared or the
                // item is not a DirectoryNode.
                model.SelectedDevice = e.NewValue as DirectoryNode;
            }
        }
    }
}
