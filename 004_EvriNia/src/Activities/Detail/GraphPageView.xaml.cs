using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Activities.Detail
{
    /// <summary>
    /// Interaction logic for GraphPageView.xaml
    /// </summary>
    public partial class GraphPageView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no behaviour.
        /// </summary>
        public GraphPageView()
        {
            InitializeComponent();
        }
    }
}
