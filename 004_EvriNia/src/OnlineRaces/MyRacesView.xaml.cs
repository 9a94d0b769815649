using System.Windows.Controls;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Interaction logic for MyRacesView
    /// </summary>
    public partial class MyRacesView : UserControl
    {
        /// <summary>
        /// Content for the my-races tab, created by OnlineRacesViewModel.GetTabContent.
        /// </summary>
        public MyRacesView()
        {
            InitializeComponent();
        }
    }
}
