using System.Windows.Controls;

namespace EvriNia.Settings
{
    /// <summary>
    /// Interaction logic for GeneralView.xaml
    /// </summary>
    public partial class GeneralView : UserControl
    {
        /// <summary>
        /// The tab content for "tabGeneral"; all of the layout is in XAML.
        /// </summary>
        public GeneralView()
        {
            InitializeComponent();
        }
    }
}
