namespace EvriNia.OtherRides.Training
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()

        {
            // InitializeComponent must run first so the XAML-defined elements exist.
            InitializeComponent();
        }
    }
}
