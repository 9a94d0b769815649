/*
 * Code-behind for the detailed graph control; double-clicking the plot calls ResetAllAxes, which
 * undoes any pan or zoom on its axes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriNia.Routes.Training
{
    public partial class GraphDetailView : UserControl
    {
        public GraphDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the preview double-click, so the reset runs before the plot handles the click
        /// itself.
        /// </summary>
        private void Graph_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Graph.ResetAllAxes();
        }
    }
}
