namespace EvriNia.OtherRides
{
    /// <summary>
    /// Interaction logic for FreeRideRightBarView.xaml
    /// </summary>
    public partial class FreeRideRightBarView
    {
        /// <summary>
        /// InitializeComponent must run first so the XAML-defined elements exist.
        /// </summary>
        public FreeRideRightBarView()
        {
            InitializeComponent();
        }
    }
}
