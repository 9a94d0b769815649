/*
 * Popup detail card for a single route. The card binds a new view model and positions its pointer.
 * It then shows or hides labels to match two flags: one for the route name header and one for the
 * video preview.
 */
using System.Windows;

using alroVel.Route;

using EvriNia.Controls;
using EvriNia.Helper;

namespace EvriNia.Routes
{

    public partial class RouteDetailView : DetailViewBase
    {
		/// <summary>
		/// Casts DataContext, so it works only after the constructor has bound a
		/// RouteDetailViewModel.
		/// </summary>
		public dravivioRouteOverview Route { get { return ((RouteDetailViewModel)DataContext).Route; } }

		public RouteDetailView(dravivioRouteOverview route, Point pointerPosition, bool showVideoPreview, bool showRouteName = false)
        {
            InitializeComponent();
			// With the video preview the card has room for the top 3 records, without it for the
			// top 10.
			var topRecords = showVideoPreview ? 3 : 10;
			VTBind.BindModel(this, new RouteDetailViewModel(route, topRecords));
            SetPointer(this.pointer, pointerPosition);
            spRouteName.Visibility = UIHelper.BoolToVisibility(showRouteName);
            lblRouteInfo.Visibility = UIHelper.BoolToVisibility(!showRouteName);
            // Detail label appears only without the name header and with a preview. For example,
            // showRouteName false and showVideoPreview true shows it.
            lblRouteDetail.Visibility = UIHelper.BoolToVisibility(!showRouteName & showVideoPreview);
            // Shows the top-10 label only in the no-name, no-preview layout, which matches
            // topRecords being 10.
            lblTop10Records.Visibility = UIHelper.BoolToVisibility(!showRouteName && !showVideoPreview);
            lblStartAndMore.Visibility = UIHelper.BoolToVisibility(!showRouteName);
            // Shown whenever there is a preview, regardless of showRouteName, matching topRecords
            // being 3.
            lblTop3Records.Visibility = UIHelper.BoolToVisibility(showVideoPreview);
            imgVideoScreen.Visibility = UIHelper.BoolToVisibility(showVideoPreview);

        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
