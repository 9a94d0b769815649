using System.Windows.Controls;

namespace EvriNia.Main
{
    /// <summary>
    /// Interaction logic for AppMenuView.xaml
    /// </summary>
    public partial class AppMenuView : UserControl
    {
        /// <summary>
        /// Code-behind holds no logic; InitializeComponent loads the XAML-defined menu.
        /// </summary>
        public AppMenuView()
        {
            InitializeComponent();
        }
    }
}
