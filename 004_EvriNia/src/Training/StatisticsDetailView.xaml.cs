using System.Windows.Controls;

namespace EvriNia.Training
{
    /// <summary>
    /// Interaction logic for StatisticsDetailView.xaml
    /// </summary>
    public partial class StatisticsDetailView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the view has no code-behind logic.
        /// </summary>
        public StatisticsDetailView()
        {
            InitializeComponent();
        }
    }
}
