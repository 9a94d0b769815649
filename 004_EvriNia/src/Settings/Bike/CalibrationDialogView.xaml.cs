/*
 * Code-behind for the calibration dialog window. It passes an optional owner window to the
 * VTDialog base, and the close button simply closes the window.
 */
using EvriNia.Controls;

using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for CalibrationDialogView.xaml
    /// </summary>
    public partial class CalibrationDialogView : VTDialog
    {
        public CalibrationDialogView(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
