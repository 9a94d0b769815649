using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Login
{
    /// <summary>
    /// The users who have signed in on this computer.
    /// </summary>
    public partial class UsersOnMachineView : UserControl
    {
        public UsersOnMachineView()
        {
            InitializeComponent();
        }

        private void User_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be a UsersOnMachineItem; the bound view model
            // signs in as that user.
            this.GetBindModel<UsersOnMachineViewModel>().Login((UsersOnMachineItem)((FrameworkElement)sender).DataContext);
        }
    }
}
