/*
 * Feeds the dashboard screen: a rotating promo carousel, a first row that mixes unread
 * notifications with active challenges, and a second row of unfinished career tasks. The view
 * reports its width through SizeChanged, which turns it into a count of 170-wide slots and
 * rebuilds both rows only when that count changes. DoLoad subscribes to dashboard sync,
 * notification saves and user changes, starts the promo timer and notification refresher, and then
 * requests a sync whose completion reloads everything; DoUnload undoes this. A null user disables
 * the lifecycle and sizing paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using Caliburn.Micro;
using alroVel;
using alroVel.Challenge;
using alroVel.Dashboard;
using alroVel.Notification;
using alroVel.User;
using EvriNia.Main;
using EvriNia.RightBar;
using EvriNia.Routes.PreTraining;
using EvriNia.Settings.Bike;
using EvriNia.User;
using EvriNia.Workouts;

namespace EvriNia.Dashboard
{
    public class DashboardViewModel : SubscribedViewModelBase, IHandle<RefreshTrainerMessage>
    {
        private const int FEATURED_ROUTE_ID = 25416;
        private const int PADDING = 20;
        private const int ITEM_WIDTH = 170;

        /// <summary>
        /// Slot count from the last SizeChanged; because it starts at -1, the first real size
        /// always differs from it and triggers both row loads.
        /// </summary>
        private int _firstRowItems = -1;
        private readonly dravivioDashboard _dashboard;
        private readonly dravivioNotificationList _notificationList;
        private IEnumerable<dravivioChallengeInfo> _challenges;
        private IEnumerable<NotificationViewModel> _notifications;
        private IEnumerable<CareerTaskViewModel> _careerTasks;
        private dravivioUser _user;
        private int _selectedPromosIndex;
        private DispatcherTimer _autoPromoTimer;
        private readonly NotificationViewModelNowRefresher _notificationRefresher;

        private PretrainingRouteStarter _routeStarter;
        private PretrainingWorkoutStarter _workoutStarter;

        public DashboardViewModel(dravivioDashboardManager dashboardManager, dravivioNotificationManager notificationManager, dravivioUsersManager usersManager)
        {
            _dashboard = dashboardManager?.Dashboard;
            _notificationList = notificationManager?.NotificationList;
            _user = usersManager.LoggedUser;
            // If any dependency is missing, the user is cleared, so the _user == null checks in
            // DoLoad, DoUnload and SizeChanged also cover _dashboard and _notificationList.
            if (_user == null || _dashboard == null || _notificationList == null)
            {
                dravivioLogger.GetLogger(this).Error(string.Format("Logger user {0}, dashboard {1} or notification {2} is null.", _user == null, _dashboard == null, _notificationList == null));
                _user = null;
            }

            // The promo carousel timer is created here but only started in DoLoad and stopped in
            // DoUnload; each tick moves to the next promo every 5 seconds.
            _autoPromoTimer = new DispatcherTimer();
            _autoPromoTimer.Interval = TimeSpan.FromSeconds(5.0);
            _autoPromoTimer.Tick += AutoPromoTimer_Tick;

            // The refresher gets a delegate rather than the list, so it reads the current
            // Notifications even after LoadFirstRow replaces that list.
            _notificationRefresher = new NotificationViewModelNowRefresher(() => Notifications);
        }

        #region Properties

        public IEnumerable<dravivioDashboardPromo> Promos
        {
            get { return _dashboard?.Promos; }
        }

        public int SelectedPromosIndex
        {
            get { return _selectedPromosIndex; }
            set
            {
                _selectedPromosIndex = value;
                NotifyOfPropertyChange(nameof(SelectedPromosIndex));
            }
        }

        public IEnumerable<dravivioChallengeInfo> Challenges
        {
            get { return _challenges; }
            set
            {
                _challenges = value;
                NotifyOfPropertyChange(nameof(Challenges));
            }
        }

        public IEnumerable<NotificationViewModel> Notifications
        {
            get { return _notifications; }
            set
            {
                _notifications = value;
                NotifyOfPropertyChange(nameof(Notifications));
            }
        }

        public dravivioUserCareerLevel CareerLevelNext
        {
            get { return _user.CareerLevelNext; }
        }

        public IEnumerable<CareerTaskViewModel> CareerTasks
        {
            get { return _careerTasks; }
            set
            {
                _careerTasks = value;
                NotifyOfPropertyChange(nameof(CareerTasks));
            }
        }

        /// <summary>
        /// True when the logged user's device manager has a trainer; the view re-reads it when a
        /// RefreshTrainerMessage arrives.
        /// </summary>
        public bool TrainerSelected
        {
            get { return _user?.DeviceManager?.Trainer != null; }
        }

        #endregion

        #region Methods

        protected override void DoLoad()
        {
            base.DoLoad();

            if (_user == null)
            {
                return;
            }

            LoadPromos();

            // Handlers are attached before Synchronize is requested at the end, so the completion
            // of that request reaches Dashboard_SynchronizationFinished.
            _dashboard.SynchronizationFinished += Dashboard_SynchronizationFinished;
            _notificationList.onSave += NotificationList_Saved;
            _user.PropertyChanged += User_PropertyChanged;

            AutoPromoStart();
            _notificationRefresher.Start();

            _dashboard.Synchronize();
        }

        protected override void DoUnload()
        {
            base.DoUnload();

            if (_user == null)
            {
                return;
            }

            // Stops the refresher and timer and detaches the same three handlers DoLoad attached,
            // so an unloaded dashboard no longer reloads rows on dashboard or user events.
            _notificationRefresher.Stop();
            AutoPromoStop();

            _user.PropertyChanged -= User_PropertyChanged;
            _notificationList.onSave -= NotificationList_Saved;
            _dashboard.SynchronizationFinished -= Dashboard_SynchronizationFinished;
        }

        public void AutoPromoStart()
        {
            _autoPromoTimer.Start();
        }

        public void AutoPromoStop()
        {
            _autoPromoTimer.Stop();
        }

        public void ConnectAndRide()
        {
            ShowRoutePretraining(FEATURED_ROUTE_ID);
        }

        private void AutoPromoTimer_Tick(object sender, EventArgs e)
        {
            // With zero or one promo there is nothing to rotate; otherwise the index wraps, e.g.
            // with 3 promos, index 2 moves to 0.
            if (_dashboard.Promos.Count() <= 1)
            {
                return;
            }

            SelectedPromosIndex = (SelectedPromosIndex + 1) % _dashboard.Promos.Count();
        }

        public void OpenPromo(dravivioDashboardPromo promo)
        {
            // Route and workout promos open their pre-training screen with ActionValue as the id;
            // every other type opens promo.Link.
            switch (promo.Type)
            {
                case dravivioDashboardPromoType.Route:
                    ShowRoutePretraining(promo.ActionValue);
                    break;

                case dravivioDashboardPromoType.Workout:
                    ShowWorkoutPretraining(promo.ActionValue);
                    break;

                default:
                    Helper.OpenUriHelper.Open(promo.Link);
                    break;
            }
        }

        public void SizeChanged(Size size)
        {
            if (_user == null)
            {
                return;
            }

            //Math.Max(1, ...) kvuli tomu, ze se minimalni velikost okna skoci az po prvne prorendrovani
            //protoze se na zacatku nepocita z realne velikosti ale z tretiny monitoru
            var firstRowItems = (int)Math.Floor((size.Width - PADDING / 2) / (ITEM_WIDTH));
            // PADDING / 2 is integer division (10), so a 1000-wide view gives floor(990 / 170) = 5
            // slots, while a 100-wide first layout gives 0, which is raised here to 1.
            firstRowItems = Math.Max(1, firstRowItems);

            // Rows are rebuilt only when the slot count changes, so resizing within one 170-wide
            // step does no work.
            if (_firstRowItems != firstRowItems)
            {
                _firstRowItems = firstRowItems;

                LoadFirstRow();
                LoadSecondRow();
            }
        }

        private void LoadPromos()
        {
            // Promos is read straight from the dashboard, so refreshing it only means raising its
            // change notification.
            NotifyOfPropertyChange(() => Promos);
        }

        public void ShowMyCareer()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new MyCareerView()));
        }

        private void LoadFirstRow()
        {
            var now = DateTime.Now;

            // A challenge counts as active while its DateTo is not earlier than the single now
            // taken above; the same now is also passed to every notification view model.
            var activeChallenges = _dashboard.ChallengeInfos.Where(c => c.DateTo >= now);
            var activeChallengesCount = activeChallenges.Count();
            var notifications = GetNotifications();
            var notificationsCount = notifications.Count();

            // Each challenge takes two slots and each notification one. Challenges are first
            // capped at a quarter of the slots, notifications fill what remains, and any slots
            // still free go back to challenges. E.g. 5 slots, 3 challenges and no notifications:
            // challenges = min(3, 5/4) = 1, notifications = 0, 5 - 2 = 3 free, so challenges =
            // min(3, 5/2) = 2.
            var maximalChallenges = Math.Min(activeChallengesCount, _firstRowItems / 4);
            var maximalNotifications = Math.Min(notificationsCount, _firstRowItems - 2 * maximalChallenges);
            if (_firstRowItems - (2 * maximalChallenges + maximalNotifications) > 0)
            {
                maximalChallenges = Math.Min(activeChallengesCount, (_firstRowItems - maximalNotifications) / 2);
            }

            Notifications = notifications.Take(maximalNotifications).Select(n => new NotificationViewModel(n, _user, _messenger).WithNow(now)).ToList();

            // The challenges shown are those with the lowest UserTimeSum, with ties broken by
            // earlier DateTo and then by Title.
            Challenges = activeChallenges.ToArray().OrderBy(c => c.UserTimeSum).ThenBy(c => c.DateTo).ThenBy(c => c.Title).Take(maximalChallenges).ToList();
        }

        private void LoadSecondRow()
        {
            var tasks = _dashboard.CareerTasks;
            // With no career tasks, the row is set to null rather than to an empty list.
            if (tasks == null || tasks.Count <= 0)
            {
                CareerTasks = null;
                return;
            }
            var unitSystem = _user.UnitSystem;
            //minimalně je potřeba 1 zobrazený
            var maximalTask = Math.Max(1, _firstRowItems - 1);
            CareerTasks = tasks.Where(t => !t.IsFinished).OrderBy(t => t.Id).Take(maximalTask).Select(t => new CareerTaskViewModel(t, unitSystem, _messenger)).ToList();
        }

        private System.Collections.Generic.IEnumerable<dravivioNotification> GetNotifications()
        {
            // Only unread notifications are considered, and they are copied into a list so that
            // matches can be removed from it below.
            var notifications = _notificationList.ToArray().Where(n => !n.IsReadAny).ToList();

            var ids = _dashboard.NotificationIds;
            var ret = new List<dravivioNotification>(ids.Count);

            // Ids from the dashboard pin their notifications to the front in the dashboard's
            // order. An id with no unread match is skipped, and removing each match keeps a
            // repeated id from adding the same notification twice.
            foreach (var nid in ids)
            {
                var n = notifications.FirstOrDefault(_ => _.UniqueId.Equals(nid));
                if (n != null)
                {
                    ret.Add(n);
                    notifications.Remove(n);
                }
            }

            // The remaining notifications follow, level-up ones first and then newest Created
            // first.
            IEnumerable<dravivioNotification> final = notifications.OrderByDescending(__ => __.Type == dravivioNotificationType.scoreLevelUp).ThenByDescending(_ => _.Created);
            final = ret.Concat(final).ToList();

            return final;
        }

        private void ShowRoutePretraining(string strId)
        {

            // Each request creates a new starter and keeps it in a field, replacing any previous
            // one.
            _routeStarter = new PretrainingRouteStarter();
            _routeStarter.Start(strId);
        }

        private void ShowRoutePretraining(int id)
        {
            _routeStarter = new PretrainingRouteStarter();
            _routeStarter.Start(id);
        }

        private void ShowWorkoutPretraining(string strId)
        {
            _workoutStarter = new PretrainingWorkoutStarter();
            _workoutStarter.Start(strId);
        }


        #endregion

        #region Event handlers

        /// <summary>
        /// A finished sync refreshes the promos and both rows, whatever the success flag says.
        /// </summary>
        private void Dashboard_SynchronizationFinished(alroVel.Synchronization.dravivioISynchronizable syncObject, bool success)
        {
            LoadPromos();
            LoadFirstRow();
            LoadSecondRow();
        }

        /// <summary>
        /// Only the first row holds notifications, so only that row is rebuilt when the list is
        /// saved.
        /// </summary>
        private void NotificationList_Saved(dravivioIStorable storageObject)
        {
            LoadFirstRow();
        }

        private void User_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Forwards only CareerLevelNext changes from the user; this works because this
            // property has the same name as the user's.
            var propCareerLevelNext = nameof(CareerLevelNext);
            if (e.PropertyName == propCareerLevelNext)
            { 
                NotifyOfPropertyChange(propCareerLevelNext);
            }
        }

        /// <summary>
        /// StatusBarViewModel publishes this message after each device reload, so a change in
        /// trainer connection re-evaluates TrainerSelected.
        /// </summary>
        public void Handle(RefreshTrainerMessage message)
        {
            NotifyOfPropertyChange(nameof(TrainerSelected));
        }
        #endregion
    }
}
