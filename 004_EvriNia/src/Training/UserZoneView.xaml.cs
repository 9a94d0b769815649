using System.Windows.Controls;

namespace EvriNia.Training
{
    /// <summary>
    /// Interaction logic for UserZoneView.xaml
    /// </summary>
    public partial class UserZoneView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the view has no code-behind logic.
        /// </summary>
        public UserZoneView()
        {
            InitializeComponent();
        }
    }
}
