using System.Windows.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Interaction logic for LatestActivitiesView.xaml
    /// </summary>
    public partial class LatestActivitiesView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no behaviour.
        /// </summary>
        public LatestActivitiesView()
        {
            InitializeComponent();
        }
    }
}
