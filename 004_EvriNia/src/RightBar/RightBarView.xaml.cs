/*
 * Binds the notifications view model taken from the container and passes each clicked notification
 * to the model's Read.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace EvriNia.RightBar
{
    /// <summary>
    /// The default right bar: the user's notifications.
    /// </summary>
    public partial class RightBarView : UserControl
    {
        private readonly NotificationsViewModel _model;

        public RightBarView()
        {
            InitializeComponent();
            _model = IoC.Get<NotificationsViewModel>();
            this.BindModel(_model);
        }

        private void Notification_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext has to be a NotificationViewModel, otherwise the
            // cast throws.
            _model.Read((NotificationViewModel)((FrameworkElement)sender).DataContext);
        }
    }
}
