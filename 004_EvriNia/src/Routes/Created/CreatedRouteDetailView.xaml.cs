/*
 * Shows one created route in a popup under the clicked item: the view's top margin follows the
 * pointer's Y, and the Pointer element is centred on its X.
 */
using alroVel.Route;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Routes.Created
{
    public partial class CreatedRouteDetailView : DetailViewBase
    {
        public dravivioRouteOverview Route => ((CreatedRouteDetailViewModel)DataContext).Route;

        public CreatedRouteDetailView(dravivioRouteOverview route, Point pointerPosition)
            : base()
        {
            InitializeComponent();

            VTBind.BindModel(this, new CreatedRouteDetailViewModel(route));

            // Margin is a struct value, so it is copied, edited and assigned back.
            var m = Margin;
            m.Top = pointerPosition.Y;
            Margin = m;

            m = Pointer.Margin;
            // This centres Pointer on X: for example, X 300 with a Pointer Width of 20 gives a
            // left margin of 290.
            m.Left = pointerPosition.X - (Pointer.Width / 2);
            Pointer.Margin = m;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
