/*
 * Gates registration on the logged-in user, which is read once at construction. No user gives
 * false and a user who is not limited gives true. A limited user is shown an explanatory dialog
 * before false is returned.
 */
using Caliburn.Micro;
using alroVel.User;
using EvriNia.Controls;

namespace EvriNia.User
{
    public class UserExcludedRegistrationChecker
    {

        private readonly DialogService _dialogService;
        private readonly dravivioUser _user;

        public UserExcludedRegistrationChecker()
        {
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
            _dialogService = IoC.Get<DialogService>();
        }

        public bool CheckRegistration()
        {
            if (_user == null)
                return false;

            if (!_user.IsLimited)
                return true;

            _dialogService.ShowOkDialog(Sydenor.Translations.General.userExcludedCannotRegister, Sydenor.Translations.General.userExcludedCannotRegisterTitle);
            return false;
        }

    }
}
