/*
 * Code-behind that only builds the checker control's content declared in XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Training
{
    public partial class PretrainingCheckerView : UserControl
    {
        public PretrainingCheckerView()
        {
            InitializeComponent();
        }
    }
}
