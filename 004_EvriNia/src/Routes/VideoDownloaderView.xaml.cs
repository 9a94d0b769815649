namespace EvriNia.Routes
{
    /// <summary>
    /// Interaction logic for VideoDownloaderView.xaml
    /// </summary>
    public partial class VideoDownloaderView
    {
        /// <summary>
        /// Only loads the XAML markup; there is no further logic here.
        /// </summary>
        public VideoDownloaderView()
        {
            InitializeComponent();
        }
    }
}
