namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for SplitPointView.xaml
    /// </summary>
    public partial class SplitPointView
    {
        public SplitPointView()
        {
            // Builds the child elements from the XAML; named elements are unset until this call
            // runs.
            this.InitializeComponent();
        }
    }
}
