using System.Windows.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for CurrentView.xaml
    /// </summary>
    public partial class CurrentView : UserControl
    {
        /// <summary>
        /// Content view for the CURRENT tab; its layout is in XAML.
        /// </summary>
        public CurrentView()
        {
            InitializeComponent();
        }
    }
}
