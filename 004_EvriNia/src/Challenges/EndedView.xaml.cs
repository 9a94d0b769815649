using System.Windows.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for EndedView.xaml
    /// </summary>
    public partial class EndedView : UserControl
    {
        /// <summary>
        /// Content view for the ENDED tab; its layout is in XAML.
        /// </summary>
        public EndedView()
        {
            InitializeComponent();
        }
    }
}
