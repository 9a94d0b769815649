using System.Windows.Controls;
namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for UpcomingView.xaml
    /// </summary>
    public partial class UpcomingView : UserControl
    {
        /// <summary>
        /// Content view for the UPCOMING tab; its layout is in XAML.
        /// </summary>
        public UpcomingView()
        {
            InitializeComponent();
        }
    }
}
