/*
 * Backs the dashboard top bar. The view model mirrors the logged user, their year stats, the API
 * connection flag and whether an upgrade offer shows, raising a property-change notification for
 * each so bindings refresh. The constructor hooks the users manager and API operation events, then
 * calls each handler once with the current state so the bar is correct before any event fires. On
 * every user change the handler moves its PropertyChanged hook from the old subscription to the
 * new one and recomputes ShowUpgrade; later changes to that subscription recompute it again. Two
 * actions publish a navigation to the career view and open a licence purchase page for the user
 * name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using alroVel;
using alroVel.Api;
using alroVel.User;
using alroVel.User.Subscription;
using Caliburn.Micro;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.User;

namespace EvriNia.Dashboard
{
    /// <summary>
    /// Interaction logic for TopBarView.xaml
    /// </summary>
    public partial class TopBarView : UserControl
    {
        public TopBarView()
        {
            InitializeComponent();
        }
    }

    public class TopBarViewModel : SubscribedViewModelBase
    {
        /// <summary>
        /// Starts true, so the upgrade offer shows until a subscription is known, matching the
        /// no-subscription branch of RefreshShowUpgrade.
        /// </summary>
        private bool _showUpgrade = true;

        public TopBarViewModel(dravivioUsersManager usersManager)
        {
            _usersManager = usersManager;

            _usersManager.LoggedUserChanged += UsersManager_LoggedUserChanged;
            // Passes null as the old user; the handler ignores that argument and uses only the new
            // user.
            UsersManager_LoggedUserChanged(null, _usersManager.LoggedUser);

            dravivioApiOperation.ApiConnectedChanged += ApiOperation_ApiConnectedChanged;
            ApiOperation_ApiConnectedChanged(dravivioApiOperation.ApiConnected);
        }

        public dravivioUserYearStats YearStats
        {
            get { return _yearStats; }
            private set
            {
                _yearStats = value;
                NotifyOfPropertyChange(nameof(YearStats));
            }
        }

        public bool IsApiConnected
        {
            get { return _isApiConnected; }
            set
            {
                _isApiConnected = value;
                NotifyOfPropertyChange(nameof(IsApiConnected));
            }
        }

        public dravivioUser LoggedUser
        {
            get { return _loggedUser; }
            private set
            {
                _loggedUser = value;
                NotifyOfPropertyChange(nameof(LoggedUser));
                // UserName has no setter of its own, so its change is announced here whenever the
                // logged user changes.
                NotifyOfPropertyChange(() => UserName);
            }
        }

        public string UserName
        {
            get { return _loggedUser == null ? "(no logged user)" : _loggedUser.UserName; }
        }

        public bool ShowUpgrade
        {
            get { return _showUpgrade; }
            set
            {
                _showUpgrade = value;
                NotifyOfPropertyChange(nameof(ShowUpgrade));
            }
        }

        public void ProfileClick()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new MyCareerView()));
        }

        public void Upgrade()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForBuyOrExtendLicence(LoggedUser.UserName));
        }

        private void ApiOperation_ApiConnectedChanged(bool value)
        {
            IsApiConnected = value;
        }

        private void UsersManager_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
        {
            LoggedUser = newUser;
            YearStats = LoggedUser?.YearStats;

            // Unhooks the previous subscription first, so a replaced user's subscription no longer
            // triggers refreshes of this bar.
            if (_subscription != null)
            {
                _subscription.PropertyChanged -= Subscription_PropertyChanged;
            }

            _subscription = newUser?.Subscription;

            if (_subscription != null)
            {
                _subscription.PropertyChanged += Subscription_PropertyChanged;
            }

            RefreshShowUpgrade();
        }

        private void RefreshShowUpgrade()
        {
            if (_subscription == null)
            {
                ShowUpgrade = true;
                return;
            }

            if (_subscription.Trial.IsRunningBusiness)
            {
                ShowUpgrade = false;
                return;
            }

            // Example: a Basic subscription that is valid or only expired shows the offer. A type
            // ordered above Basic hides it, and so does a Basic one that is neither valid nor
            // expired-only.
            ShowUpgrade = _subscription.Type <= dravivioUserSubscriptionType.Basic
                          && (_subscription.IsValid || _subscription.IsExpiredOnly);
        }

        private void Subscription_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshShowUpgrade();
        }

        private dravivioUser _loggedUser;
        private dravivioUserYearStats _yearStats;
        private dravivioUserSubscription _subscription;
        private bool _isApiConnected;
        private readonly dravivioUsersManager _usersManager;
    }
}
