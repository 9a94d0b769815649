using System;
using System.Reflection;
using Caliburn.Micro;
using alroVel;
using alroVel.Api;
using alroVel.User;
using EvriNia.Controls;

namespace EvriNia.Login
{
    /// <summary>
    /// Sign-in through the server's sign-in page in the browser: the page redirects the browser to the app's
    /// callback address with a code, which the users manager turns into a signed-in user; <see cref="LoginAction"/>
    /// then gets the user (by default the user becomes the logged user).
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private readonly dravivioUsersManager _usersManager;
        private string _signInUrl;

        public LoginViewModel(dravivioUsersManager usersManager)
        {
            _usersManager = usersManager;
            // By default the user handed over here becomes the logged user; callers may replace
            // LoginAction to do something else with the user.
            LoginAction = user => _usersManager.LoggedUser = user;
        }

        public IInfoWindow InfoWindow { private get; set; }

        public Action<dravivioUser> LoginAction { get; set; }

        /// <summary>
        /// The address the sign-in page sends the browser back to, with the code.
        /// </summary>
        public static string RedirectUri
        {
            // The trailing slash is trimmed so that a base address with or without one gives the
            // same callback address; a null MyUrl gives "/oauthrequest/appcallback".
            get { return String.Format("{0}/oauthrequest/appcallback", dravivioApplicationBackendConfig.MyUrl?.ToString().TrimEnd('/')); }
        }

        /// <summary>
        /// The sign-in page; set anew when the page is to be opened again.
        /// </summary>
        public string SignInUrl
        {
            get { return _signInUrl; }
            private set
            {
                _signInUrl = value;
                NotifyOfPropertyChange(nameof(SignInUrl));
            }
        }

        /// <summary>
        /// A user of this computer signs in again: a remembered one at once, any other through the sign-in page.
        /// </summary>
        public void AutoLogin(dravivioUser user)
        {
            if (user.RememberMe)
                LoginAction?.Invoke(user);
            else
                ShowSignInPage();
        }

        public void BrowserAddressChanged(string address)
        {
            // Only the redirect to the callback address is handled, compared without regard to
            // case; every other page the browser shows is ignored.
            if (address == null || !address.StartsWith(RedirectUri, StringComparison.OrdinalIgnoreCase))
                return;
            log.Info("Sign-in page redirected to the app.");
            // The progress stays shown until the users manager reports success or failure.
            SetProgress(true);
            _usersManager.WebBrowserUrlChanged(new Uri(address));
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // Subscribed only while loaded; DoUnload removes the same handlers so an unloaded view
            // model no longer reacts.
            _usersManager.UserAuthenticationSuccess += UsersManager_UserAuthenticationSuccess;
            _usersManager.UserAuthenticationFailed += UsersManager_UserAuthenticationFailed;
            ShowSignInPage();
        }

        protected override void DoUnload()
        {
            _usersManager.UserAuthenticationSuccess -= UsersManager_UserAuthenticationSuccess;
            _usersManager.UserAuthenticationFailed -= UsersManager_UserAuthenticationFailed;
            base.DoUnload();
        }

        private void ShowSignInPage()
        {
            // The callback address is escaped because it is itself a query value of the authorize
            // address.
            SignInUrl = dravivioApplicationBackendConfig.ApiUrl.ToString().TrimEnd('/') + "/oauth/authorize?response_type=code&redirect_uri=" + Uri.EscapeDataString(RedirectUri);
        }

        private void UsersManager_UserAuthenticationSuccess(dravivioUser user)
        {
            // The users manager may raise this off the UI thread, so the progress change and
            // LoginAction run on the UI thread.
            Execute.OnUIThread(() =>
            {
                SetProgress(false);
                LoginAction?.Invoke(user);
            });
        }

        private void UsersManager_UserAuthenticationFailed(object sender, EventArgs e)
        {
            Execute.OnUIThread(() =>
            {
                SetProgress(false);
                // Without a dravivioErrorEventArgs or an error, the ServerCommunicationFailed text
                // is shown; the page is then opened again so the user can retry.
                var error = (e as dravivioErrorEventArgs)?.Error;
                log.Warn("Sign-in failed: " + error);
                NotificationError(Main.BackendErrors.BackendErrors.Translate(error == null ? null : new alroVelException(error), Main.BackendErrors.Resources.ServerCommunicationFailed));
                ShowSignInPage();
            });
        }

        private void SetProgress(bool visible)
        {
            // With an InfoWindow the progress shows there, otherwise in this view model's own
            // indicator.
            if (InfoWindow != null)
                InfoWindow.ProgressVisible = visible;
            else
                ProgressVisible(visible);
        }
    }
}
