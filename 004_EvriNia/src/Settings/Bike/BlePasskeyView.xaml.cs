/*
 * Builds and shows the Bluetooth passkey dialog. CreateDialog wraps a new view in a titled
 * InfoWindow of 400 by 210 and binds it to the given view model, and ShowInDialog opens that
 * window modally. Once the view has loaded, keyboard focus moves to the passkey input.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for BlePasskeyView.xaml
    /// </summary>
    public partial class BlePasskeyView : UserControl
    {
        public BlePasskeyView()
        {
            InitializeComponent();
            this.Loaded += BleBondingView_Loaded;
        }

        public static void ShowInDialog(BlePasskeyViewModel model)
        {
            var window = CreateDialog(model);
            window.ShowDialog();
        }

        public static InfoWindow CreateDialog(BlePasskeyViewModel model)
        {
            var window = new InfoWindow
            {
                Title= Settings.Resources.txtSettings + " " +Bike.Resources.txtBleDialogTitle                
            };
            window.SetIconPath("materialdesign_bluetooth");
            window.SetWindowBackground();
            window.Width = 400;
            window.Height = 210;
            var view = new BlePasskeyView()
            {
                DataContext = model
            };
            // The model is set as DataContext above and is also attached here for Caliburn.Micro
            // action binding, without Caliburn changing the DataContext again.
            Bind.SetModelWithoutContext(view, model);
            window.MainContent = view;
            return window;
        }
        
        private void BleBondingView_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set in Loaded rather than in the constructor, because the control cannot
            // take focus before it is in the visual tree.
            PasskeyGui.Focus();
        }
    }
}
