/*
 * Coordinates the partner login dialog. BuildUp connects the machine's user list to the login view
 * model's AutoLogin and routes completed logins to DoLogin. DoLogin synchronizes the user, showing
 * progress only when needed, and then closes the info window with that user as its result.
 */
using System.Threading;
using System.Threading.Tasks;
using alroVel.Synchronization;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Login;

namespace EvriNia.Routes.PreTraining.RealPartners
{
        public class RealPartnersDialogViewModel : ViewModelBase
        {
                LoginViewModel _login;
                IInfoWindow _infoWindow;

                /// <summary>
                /// BuildUp must run before this setter is used, because it forwards the window to
                /// the login view model through _login.
                /// </summary>
                public IInfoWindow InfoWindow
                {
                        get => _infoWindow;

                        set
                        {
                                _infoWindow = value;
                                _login.InfoWindow = value;
                        }
                }

                public void BuildUp(UsersOnMachineViewModel usersOnMachine, LoginViewModel login)
                {
                        usersOnMachine.LoginAction = login.AutoLogin;
                        _login = login;
                        // Passes the current InfoWindow, which may still be null; a later
                        // assignment to InfoWindow forwards the new value.
                        login.InfoWindow = InfoWindow;
                        login.LoginAction = DoLogin;
                }

                async void DoLogin(dravivioUser user)
                {
                        await SynchronizeUser(user);

                        InfoWindow.CloseWithResult(user);
                }

                async Task SynchronizeUser(dravivioUser user)
                {
                        var task = user.SynchronizeAsync2(CancellationToken.None);

                        // A sync that has already completed skips the progress indicator entirely;
                        // otherwise the finally block hides it even when the sync throws.
                        if (task.IsCompleted)
                                return;

                        InfoWindow.ProgressVisible = true;

                        try
                        {
                                await task;
                        }
                        finally
                        {
                                InfoWindow.ProgressVisible = false;
                        }
                }
        }
}
