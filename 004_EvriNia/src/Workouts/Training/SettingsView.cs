using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Workouts.Training
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            // Loads the XAML-defined content. Named elements are null until this runs.
            this.InitializeComponent();
        }
    }
}
