/*
 * Code-behind for the bike settings view. Its buttons open modal dialogs for choosing a trainer or
 * sensors, and each first publishes a message that hides the current notification. When the view
 * is shown through ShowInDialog, the Loaded handler opens trainer selection at once if the view
 * model's device manager has no trainer yet.
 */
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Settings.Bike;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for BikeEditView.xaml
    /// </summary>
    public partial class BikeEditView : UserControl
    {
        private readonly IEventAggregator _messenger;

        public BikeEditView()
        {
            InitializeComponent();
            _messenger = Caliburn.Micro.IoC.Get<IEventAggregator>();

            Loaded += UserControl_Loaded;
        }

        /// <summary>
        /// Set only by ShowInDialog, so the automatic trainer prompt in UserControl_Loaded runs for
        /// the dialog form and not when the view is embedded elsewhere.
        /// </summary>
        bool isDialog = false;

        public void ShowInDialog()
        {
            // Must be set before ShowDialog, because Loaded is raised while the modal window is
            // being shown.
            isDialog = true;
            InfoWindow wnd = new InfoWindow() { Title = EvriNia.Settings.Resources.txtSettings + ": " + EvriNia.Settings.Resources.tabSensors };
            wnd.SetIconPath("materialdesign_bike");
            wnd.MainContent = this;
            wnd.ShowDialog();
        }

        private BikeEditViewModel ViewModel
        {
            get { return (BikeEditViewModel)DataContext; }
        }

        private void btnSelectTrainer_Click(object sender, RoutedEventArgs e)
        {
            NotificationHide();
            BikeSettingsUtil.SelectTrainer(ViewModel.User);
        }

        private void btnSelectSensors_Click(object sender, RoutedEventArgs e)
        {
            NotificationHide();

            // The new view's bound model receives the device manager before its window opens, so
            // the content is ready when it is shown.
            SelectSensorsView content = new SelectSensorsView();
            (VTBind.GetBindModel(content) as SelectSensorsViewModel).SetData(ViewModel.DeviceManager, null);

            InfoWindow window = new InfoWindow()
            {
                Title = EvriNia.Settings.Bike.Resources.btnSelectSensors,
                MainContent = content
            };
            window.ShowDialog();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isDialog && (ViewModel.DeviceManager.Trainer == null))
            { btnSelectTrainer_Click(null, null); }
        }

        private void NotificationHide()
        { _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true)); }
    }
}
