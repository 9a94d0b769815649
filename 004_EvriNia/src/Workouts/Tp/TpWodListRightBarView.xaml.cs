using System.Windows.Controls;

namespace EvriNia.Workouts.Tp
{
    /// <summary>
    /// Interaction logic for TpWodListRightBarView.xaml
    /// </summary>
    public partial class TpWodListRightBarView : UserControl
    {
        /// <summary>
        /// Code-behind only; TpWodListView creates one of these per instance as its right bar.
        /// </summary>
        public TpWodListRightBarView()
        {
            InitializeComponent();
        }
    }
}
