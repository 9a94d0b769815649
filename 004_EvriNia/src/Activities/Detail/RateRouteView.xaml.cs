/*
 * Code-behind of a WPF user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace EvriNia.Activities.Detail
{
    public partial class RateRouteView : UserControl
    {
        public RateRouteView()
        {
            InitializeComponent();
        }
    }
}
