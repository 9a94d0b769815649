/*
 * Code-behind for the compact graph control. The constructor removes the plot controller's key
 * bindings for plus, minus, left and right, so those keys no longer zoom or pan this small plot,
 * and double-clicking resets all axes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriNia.Routes.Training
{
    public partial class GraphMiniView : UserControl
    {
        public GraphMiniView()
        {
            InitializeComponent();

            // This must run after InitializeComponent, because Graph only exists once the XAML is
            // loaded.
            Graph.ActualController.Unbind(new OxyPlot.OxyKeyGesture(OxyPlot.OxyKey.Add));
            Graph.ActualController.Unbind(new OxyPlot.OxyKeyGesture(OxyPlot.OxyKey.Subtract));
            Graph.ActualController.Unbind(new OxyPlot.OxyKeyGesture(OxyPlot.OxyKey.Left));
            Graph.ActualController.Unbind(new OxyPlot.OxyKeyGesture(OxyPlot.OxyKey.Right));
        }

        private void Graph_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Graph.ResetAllAxes();
        }
    }
}
