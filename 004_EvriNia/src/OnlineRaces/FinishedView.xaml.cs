using System.Windows.Controls;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Interaction logic for FinishedView
    /// </summary>
    public partial class FinishedView : UserControl
    {
        /// <summary>
        /// Content for the finished tab, created by OnlineRacesViewModel.GetTabContent.
        /// </summary>
        public FinishedView()
        {
            InitializeComponent();
        }
    }
}
