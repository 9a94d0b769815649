/*
 * Backs the application menu by turning menu clicks into actions. Most actions publish a
 * MainNavigateMessage carrying a new view through the event aggregator, so whoever handles that
 * message shows the content, not the menu. The rest call the backend, users manager, dialog
 * service, updater or process helpers directly. The constructor subscribes to the users manager's
 * LoggedUserChanged event, and every change is mirrored into the bindable IsLogged flag.
 */
using System.Windows;
using Caliburn.Micro;
using EvriNia.Activities;
using EvriNia.Challenges;
using EvriNia.Controls;
using EvriNia.Dashboard;
using EvriNia.Helper;
using EvriNia.OnlineRaces;
using EvriNia.OtherRides;
using EvriNia.Properties;
using EvriNia.Routes;
using EvriNia.Settings;
using EvriNia.User;
using EvriNia.Workouts;
using EvriNia.Updater;
using alroVel;
using alroVel.User;

namespace EvriNia.Main
{
    public class AppMenuViewModel : ViewAware
    {
        private const string HELP_URI = "https://support.example";

        private readonly dravivioApplicationBackend _appBackend;
        private readonly dravivioUsersManager _usersManager;
        private readonly DialogService _dialogService;
        private readonly IEventAggregator _messenger;
        private bool _isLogged;

        public AppMenuViewModel(dravivioApplicationBackend appBackend, dravivioUsersManager usersManager, DialogService dialogService, IEventAggregator messenger)
        {
            this._appBackend = appBackend;
            this._usersManager = usersManager;
            this._dialogService = dialogService;
            this._messenger = messenger;

            // IsLogged starts false and only changes when this event fires, because the
            // constructor does not read the current user.
            usersManager.LoggedUserChanged += this.UsersManager_LoggedUserChanged;
        }

        public bool IsLogged
        {
            get { return _isLogged; }
            set
            {
                _isLogged = value;
                // Notification is raised on every set, even when the value is unchanged, because
                // there is no equality check.
                NotifyOfPropertyChange("IsLogged");
            }
        }

        public void ImportWorkout()
        {
            this.MainNavigate(new WorkoutImportView());
        }

        public void Synchronize()
        {
            this._appBackend.ForceSynchronizeAll();
        }

        public void Logout()
        {
            this._usersManager.Logout();
        }

        public void Exit()
        {
            Application.Current.Shutdown();
        }

        public void Dashboard()
        {
            this.MainNavigate(new DashboardView());
        }

        public void Career()
        {
            this.MainNavigate(new MyCareerView());
        }

        public void AllRoutes()
        {
            this.MainNavigate(new EvriNia.Routes.CategoriesView());
        }

        public void AllWorkouts()
        {
            this.MainNavigate(new EvriNia.Workouts.CategoriesView());
        }

        public void FreeRide()
        {
            this.MainNavigate(new FreeRideView());
        }

        public void FtpTest()
        {
            this.MainNavigate(new FtpTestView());
        }

        public void Challenges()
        {
            this.MainNavigate(new ChallengesView());
        }

        public void OnlineRaces()
        {
            this.MainNavigate(new OnlineRacesView());
        }

        public void Activities()
        {
            this.MainNavigate(new ActivitiesView());
        }

        public void Settings()
        {
            this.MainNavigate(new SettingsView());
        }

        public void Help()
        {
            OpenUriHelper.Open(HELP_URI);
        }

        public void HelpRemote()
        {
            // The path is built with the platform separator and stays relative. StartRelative
            // decides what it is resolved against.
            var relativePath = System.IO.Path.Combine("Support", "QuickSupport", "TeamViewerQS_en.exe");
            // The current notification is hidden before the launch. A VTException from the start
            // is shown as an error notification instead. Other exception types go on to the
            // caller.
            this._messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));
            try
            {
                StartProcessHelper.StartRelative(relativePath);
            }
            catch (VTException vtEx)
            {
                this._messenger.PublishOnUIThread(NotificationMessage.Error(vtEx.Message, this));
            }
        }

        public void Subscription()
        {
            // Passes this tab name to SettingsView, so settings opens on that tab rather than its
            // default.
            this.MainNavigate(new SettingsView("tabSubscription"));
        }

        public void Updates()
        {
            // Every click builds a new updater in ExplicitCheck mode and starts a check.
            EvriNia.Updater.Updater updater = new EvriNia.Updater.Updater(EvriNia.Updater.UpdateMode.ExplicitCheck);
            updater.CheckForUpdate();
        }

        public void SystemInfo()
        {
            var content = new SystemInfoView();
            // System info is shown as the content of the dialog service's OK dialog, titled with
            // the localized text.
            _dialogService.ShowOkDialog(content, EvriNia.Settings.Resources.txtSystemInfo);
        }

        public void About()
        {
            var aboutView = new AboutView();
            // Each call creates and shows a new InfoWindow. The window is not reused between
            // clicks.
            var aboutWindow = new InfoWindow();
            aboutWindow.Title = EvriNia.Settings.Resources.tabAbout;
            aboutWindow.MainContent = aboutView;
            aboutWindow.Show();
        }

        private void UsersManager_LoggedUserChanged(dravivioUser oldValue, dravivioUser newValue)
        {
            // Null means nobody is logged in. Switching directly between two users keeps the flag
            // true.
            this.IsLogged = newValue != null;
        }

        /// <summary>
        /// All menu navigation goes through here. The message is published on the UI thread because
        /// its content is a freshly created element.
        /// </summary>
        private void MainNavigate(FrameworkElement content)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(content));
        }
    }
}
