/*
 * Opens the calibration dialog for a given trainer: the dialog's bound view model receives the
 * trainer through WithTrainer, and the dialog is then shown modally.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Device;

namespace EvriNia.Settings.Bike
{
	public partial class CalibrationButtonView : UserControl
	{
		public CalibrationButtonView()
		{
			InitializeComponent();
		}

		public void OpenCalibrationDialog(dravivioDeviceTrainer trainer)
		{
			var calibrationDialog = new CalibrationDialogView(null);
			((CalibrationDialogViewModel)calibrationDialog.GetBindModel()).WithTrainer(trainer);

			calibrationDialog.ShowDialog();
		}

	}
}
