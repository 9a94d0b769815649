using System.Windows.Controls;

namespace EvriNia.Dashboard
{
    /// <summary>
    /// Interaction logic for StatusBarView.xaml
    /// </summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            // Only loads the XAML; this view holds no logic.
            InitializeComponent();
        }
    }
}
