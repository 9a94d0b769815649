using System.Windows.Controls;

namespace EvriNia.Settings.Download
{
    /// <summary>
    /// Interaction logic for DownloadView.xaml
    /// </summary>
    public partial class DownloadView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and holds no logic of its own.
        /// </summary>
        public DownloadView()
        {
            InitializeComponent();
        }
    }
}
