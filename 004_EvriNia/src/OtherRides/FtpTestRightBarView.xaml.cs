namespace EvriNia.OtherRides
{
    /// <summary>
    /// Interaction logic for FtpTestRightBarView.xaml
    /// </summary>
    public partial class FtpTestRightBarView
    {
        /// <summary>
        /// InitializeComponent must run first so the XAML-defined elements exist.
        /// </summary>
        public FtpTestRightBarView()
        {
            InitializeComponent();
        }
    }
}
