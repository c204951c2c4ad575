/*
 * Hosts the assignment page and hands its work to the shared AssignmentViewModel instance, which
 * it sets as DataContext when it is built. Navigation into and away from the page is passed on to
 * that view model. Each selection in the directory tree becomes the view model's SelectedDevice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.ViewModels;

namespace Cognex.NetworkServer.Administrator.Client.Views
{
    public partial class AssignmentView : Page
    {
        public AssignmentView()
        {
            InitializeComponent();
            DataContext = AssignmentViewModel.Instance;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The as-cast plus null check means a page whose DataContext was replaced by something
            // else ignores the navigation.
            AssignmentViewModel model = DataContext as AssignmentViewModel;
            if (model != null)
            {
                model.OnNavigatedTo(e);
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            AssignmentViewModel model = DataContext as AssignmentViewModel;
            if (model != null)
            {
                model.OnNavigatingAway(e);
            }
        }
        private void DirectoryTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AssignmentViewModel viewModel = (AssignmentViewModel)this.DataContext;
            // A cleared selection passes through as null, but a new value of any other type would
            // throw on this hard cast.
            DirectoryNode dn = (DirectoryNode)e.NewValue;
            viewModel.SelectedDevice = dn;
            }

    }
}
