using System.Windows.Controls;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Interaction logic for ScheduledView
    /// </summary>
    public partial class ScheduledView : UserControl
    {
        /// <summary>
        /// Content for the scheduled tab, created by OnlineRacesViewModel.GetTabContent.
        /// </summary>
        public ScheduledView()
        {
            InitializeComponent();
        }
    }
}
