using System.Windows.Controls;

namespace EvriNia.RightBar
{
    /// <summary>
    /// A notification's text (its <see cref="NotificationViewModel"/> is bound by whoever shows it).
    /// </summary>
    public partial class NotificationDetailView : UserControl
    {
        public NotificationDetailView()
        {
            InitializeComponent();
        }
    }
}
