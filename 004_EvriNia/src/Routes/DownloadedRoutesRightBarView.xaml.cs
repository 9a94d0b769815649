/*
 * Links the view model bound to this right bar to the RouteFilterViewModel bound to its
 * routeFilter child, which only exists after InitializeComponent.
 */
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Routes
{
    /// <summary>
    /// Interaktionslogik für DownloadedRoutesRightBarView.xaml
    /// </summary>
    public partial class DownloadedRoutesRightBarView : UserControl
    {
        public DownloadedRoutesRightBarView()
        {
            InitializeComponent();
            var downloadedRoutesRightBarViewModel = this.GetBindModel<DownloadedRoutesRightBarViewModel>();
            downloadedRoutesRightBarViewModel.RouteFilter = routeFilter.GetBindModel<RouteFilterViewModel>();
        }
    }
}
