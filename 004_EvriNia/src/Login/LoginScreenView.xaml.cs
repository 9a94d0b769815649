using System.Windows.Controls;

namespace EvriNia.Login
{
    /// <summary>
    /// The main window's content while nobody is signed in: the users of this computer and the sign-in page.
    /// </summary>
    public partial class LoginScreenView : UserControl
    {
        public LoginScreenView()
        {
            InitializeComponent();

            usersOnMachine.GetBindModel<UsersOnMachineViewModel>().LoginAction = login.GetBindModel<LoginViewModel>().AutoLogin;
        }
    }
}
