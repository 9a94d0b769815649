/*
 * Hosts the pre-training route view; only the route constructor binds a PretrainingViewModel,
 * built from that route, to the control through VTBind.BindModel.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Route;
using EvriNia.Controls;

namespace EvriNia.Routes.PreTraining
{
    /// <summary>
    /// Interaction logic for PretrainingRouteView.xaml
    /// </summary>
    public partial class PretrainingRouteView : UserControl
    {
        public PretrainingRouteView()
        {
            this.InitializeComponent();
        }

        public PretrainingRouteView(dravivioRouteOverview route) : this()
        {
            VTBind.BindModel(this, new PretrainingViewModel(route));
        }
    }
}
