/*
 * Code-behind that only builds the calibration control's content declared in XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Training
{
    public partial class HotCalibrationView : UserControl
    {
        public HotCalibrationView()
        {
            InitializeComponent();
        }
    }
}
