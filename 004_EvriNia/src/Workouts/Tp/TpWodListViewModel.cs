/*
 * Lists the TP workouts offered to the logged-in user and lets one be imported and ridden. Loading
 * triggers RefreshWods, which fetches the list through the workout manager, turns entries that
 * carry a workout into detail view models and flags the rest as unsupported. Each detail's start
 * action imports the workout by id, may first offer to adopt the FTP value sent with it, and then
 * navigates to pretraining. A progress indicator is shown around every remote call, and errors
 * appear as notifications or as the not-connected state.
 */
using Caliburn.Micro;
using alroVel.Api;
using alroVel.Workout;
using alroVel.Workout.Tp;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Settings;

namespace EvriNia.Workouts.Tp
{
    public class TpWodListViewModel : SubscribedViewModelBase
    {

        private readonly dravivioWorkoutManager workoutManager;
        private readonly alroVel.User.dravivioUser loggedUser;
        private readonly DialogService dialogService;

        private bool _tpNotConnected = false;
        private List<WorkoutDetailViewModel> _wods;
        private bool _showWods = false;
        private bool _hasUnsupportedWods = false;

        public TpWodListViewModel()
        {
            workoutManager = IoC.Get<dravivioWorkoutManager>();
            dialogService = IoC.Get<DialogService>();
            loggedUser = IoC.Get<alroVel.User.dravivioUsersManager>().LoggedUser;
        }

        public bool TpNotConnected
        {
            get { return _tpNotConnected; }
            set
            {
                _tpNotConnected = value;
                NotifyOfPropertyChange(nameof(TpNotConnected));
            }
        }

        public List<WorkoutDetailViewModel> Wods
        {
            get { return _wods; }
            set
            {
                _wods = value;
                NotifyOfPropertyChange(nameof(Wods));
            }
        }

        public bool ShowWods
        {
            get { return _showWods; }
            set
            {
                _showWods = value;
                NotifyOfPropertyChange(nameof(ShowWods));
            }
        }

        public bool HasUnsupportedWods
        {
            get { return _hasUnsupportedWods; }
            set
            {
                _hasUnsupportedWods = value;
                NotifyOfPropertyChange(nameof(HasUnsupportedWods));
            }
        }

        public async void RefreshWods()
        {
            // All visible state is reset first, so a failed refresh leaves no stale list or flags
            // behind.
            NotificationHide();
            TpNotConnected = false;
            ShowWods = false;
            Wods = null;
            HasUnsupportedWods = false;

            _messenger.PublishOnUIThread(MainProgressMessage.Show);

            try
            {
                var wods = await workoutManager.GetTpWodList();
                Wods = wods.Where(w => w.Workout != null).Select(ToWorkoutDetail).ToList();
                HasUnsupportedWods = wods.Any(w => w.Workout == null);
                // The list is shown when something is rideable or nothing was rejected: an empty
                // reply shows an empty list, while a reply of two unsupported entries and no
                // supported ones hides it.
                ShowWods = Wods.Count > 0 || !HasUnsupportedWods;
            }
            catch (dravivioApiNotAuthorizedForRemoteApiException)
            {
                // A missing connection shows the not-connected state instead of the download error
                // handled by the next catch.
                TpNotConnected = true;
            }
            catch (dravivioApiException)
            {
                NotificationError(Resources.errWorkoutDownloadFailed);
            }
            finally
            {
                // This runs on success and on either caught error, so the progress indicator is
                // always hidden.
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }
        }

        public void ShowCloudSettings()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new SettingsView("tabCloud")));
        }

        public void ViewMore()
        {
            OpenUriHelper.Open("https://bit.do/tp-wod");
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            RefreshWods();
        }

        private WorkoutDetailViewModel ToWorkoutDetail(dravivioTpWodWorkout wod)
        {
            var vm = new WorkoutDetailViewModel().SetWod(wod);
            // The closure captures this entry, so each detail imports its own workout.
            vm.StartAction = () => ImportAndRide(wod);
            return vm;
        }

        private async void ImportAndRide(dravivioTpWodWorkout wod)
        {
            NotificationHide();
            // The FTP question comes before the download, so the user answers it before the
            // progress indicator appears.
            SyncUserFtp(wod.FTP);

            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            dravivioWorkout workout = null;
            try
            {
                workout = await workoutManager.ImportTpWod(wod.Id);
            }
            catch (dravivioApiException)
            {
                NotificationError(Resources.errWorkoutDownloadFailed);
                // Returning here still runs the finally block, and pretraining is opened only
                // after a successful import.
                return;
            }
            finally
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }

            ShowPretraining(workout);
        }

        private void SyncUserFtp(int tpFtp)
        {
            // A zero or negative value, or one equal to the user's current FTP, needs no prompt.
            if (tpFtp <= 0 || loggedUser.FTP == tpFtp)
                return;

            // Values outside 50 to 500 are logged and ignored rather than offered to the user.
            if (tpFtp < 50 || tpFtp > 500)
            {
                alroVel.dravivioLogger.GetLogger(this).Error($"Wrong TP FTP: {tpFtp}");
                return;
            }

            if (!dialogService.ShowYesNoDialog(string.Format(Sydenor.Translations.Workouts.tpFtpDialog, tpFtp), "TrainingPeaks FTP"))
                return;

            // The new value is saved only after the user agrees in the yes/no dialog.
            loggedUser.FTP = tpFtp;
            loggedUser.Save();
        }

        private void ShowPretraining(dravivioWorkout workout)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(workout)));
        }

    }
}
