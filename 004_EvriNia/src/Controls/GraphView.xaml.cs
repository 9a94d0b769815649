using System.Windows.Controls;

namespace EvriNia.Controls
{
    /// <summary>
    /// The graph of a ride (<see cref="GraphViewModel"/>).
    /// </summary>
    public partial class GraphView : UserControl
    {
        /// <summary>
        /// Builds the layout declared in the XAML.
        /// </summary>
        public GraphView()
        {
            InitializeComponent();
        }
    }
}
