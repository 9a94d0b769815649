/*
 * Code-behind for the static graph control: a double-click preview on the graph resets every axis,
 * which undoes any zoom or pan.
 */
using OxyPlot.Axes;
using System.Windows.Controls;
using System.Windows.Input;
using EvriNia.Controls;

namespace EvriNia.Activities.Detail
{
    public partial class StaticGraphView : UserControl
    {
        public StaticGraphView()
        {
            InitializeComponent();
        }

        private void Graph_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Graph.ResetAllAxes();
        }
    }
}
