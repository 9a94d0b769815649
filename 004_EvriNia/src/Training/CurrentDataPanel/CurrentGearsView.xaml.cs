/*
 * Code-behind that only builds this control's content declared in XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Training.CurrentDataPanel
{
    public partial class CurrentGearsView : UserControl
    {
        public CurrentGearsView()
        {
            InitializeComponent();
        }
    }
}
