// Stands in for MahApps.Metro's controls the app's views use, as the plain WPF controls they extend:
// MetroAnimatedTabControl (a TabControl) and MetroProgressBar (a ProgressBar), under MahApps' XAML namespace.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroAnimatedTabControl : TabControl
    {
    }

    public class MetroProgressBar : ProgressBar
    {
    }
}
