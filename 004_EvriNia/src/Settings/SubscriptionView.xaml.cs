/*
 * Code-behind for the subscription view; it forwards a hyperlink's navigation request to the bound
 * view model.
 */
using System.Windows.Controls;
using System.Windows.Navigation;

namespace EvriNia.Settings
{
    /// <summary>
    /// Interaction logic for SubscriptionView.xaml
    /// </summary>
    public partial class SubscriptionView : UserControl
    {
        public SubscriptionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is not a SubscriptionViewModel.
        /// </summary>
        private SubscriptionViewModel ViewModel => DataContext as SubscriptionViewModel;

        private void NavigateOpenSubscription(object sender, RequestNavigateEventArgs e)
        {
            // Calls OpenSubscription on the bound view model instead of navigating directly.
            ViewModel.OpenSubscription();
        }
    }
}
