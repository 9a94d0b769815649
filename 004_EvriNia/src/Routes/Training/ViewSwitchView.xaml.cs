using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for ViewSwitchView.xaml
    /// </summary>
    public partial class ViewSwitchView
    {
        public ViewSwitchView()
        {
            // Builds the child elements from the XAML; named elements are unset until this call
            // runs.
            this.InitializeComponent();
        }
    }
}
