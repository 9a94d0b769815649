/*
 * Code-behind for the sensor detail view. Enter in the crank length box commits the edited value
 * through the view model, and ShowInDialog opens the view modally with a title chosen by whether
 * the model describes a trainer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriNia.Controls;
using EvriNia.Settings.Bike;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for SensorDetailView.xaml
    /// </summary>
    public partial class SensorDetailView : UserControl
    {
        public SensorDetailView()
        {
            InitializeComponent();
        }

        SensorDetailViewModel ViewModel
        {
            get { return (SensorDetailViewModel)DataContext; }
        }

        private void CrankLength_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return commits; the view model ignores the commit when the value has not
            // changed since it was last read or written.
            if (e.Key == Key.Return)
            { ViewModel.SetCrankLengthGui(); }
        }

        public static void ShowInDialog(SensorDetailViewModel model)
        {
            var window = new InfoWindow()
            {
                Title = model.IsTrainer ? EvriNia.Settings.Bike.Resources.txtTrainerDetail : EvriNia.Settings.Bike.Resources.txtSensorDetail,
                MainContent = new SensorDetailView { DataContext = model }
            };
            window.SetIconPath("vt_trainer");
            window.ShowDialog();
        }
    }
}
