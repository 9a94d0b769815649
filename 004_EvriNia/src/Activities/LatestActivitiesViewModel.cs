/*
 * Lists recent activities and lets one be ridden again. DoLoad subscribes to the manager's add and
 * remove events and loads the list. DoUnload unsubscribes, so load and unload must be paired.
 * Start loads the full activity and then starts a pretraining or free ride according to its
 * training type.
 */
using alroVel.Activity;
using alroVel.Training;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using EvriNia.OtherRides;
using EvriNia.Routes.PreTraining;
using EvriNia.Workouts;
using Caliburn.Micro;
using EvriNia.Main;
using EvriNia.Properties;

namespace EvriNia.Activities
{
    public class LatestActivitiesViewModel : ViewModelBase
    {
        private readonly dravivioActivityManager _activityManager;
        /// <summary>
        /// This starts as an empty array, so bindings see no activities rather than null before
        /// DoLoad runs.
        /// </summary>
        private dravivioActivityInfo[] _activities = new dravivioActivityInfo[0];
        private PretrainingRouteStarter _routeStarter;
        private PretrainingWorkoutStarter _workoutStarter;
        /// <summary>
        /// This flag is 0 when idle and 1 while Start is loading an activity.
        /// </summary>
        private int _starting;

        public LatestActivitiesViewModel()
        {
            _activityManager = IoC.Get<dravivioActivityManager>();
        }

        public dravivioActivityInfo[] Activities
        {
            get { return _activities; }
            private set
            {
                _activities = value;
                NotifyOfPropertyChange("Activities");
            }
        }

        protected override void DoLoad()
        {
            _activityManager.ActivityAdded += activityManager_ActivityAddedOrRemoved;
            _activityManager.ActivityRemoved += activityManager_ActivityAddedOrRemoved;
            LoadActivities();
        }

        protected override void DoUnload()
        {
            _activityManager.ActivityAdded -= activityManager_ActivityAddedOrRemoved;
            _activityManager.ActivityRemoved -= activityManager_ActivityAddedOrRemoved;
        }

        private void LoadActivities()
        {
            // The list is sorted newest first and cut to at most 20 entries. It is rebuilt in full
            // on every add or remove.
            Activities = _activityManager.ActivityInfos
                    .OrderByDescending(a => a.StartTime)
                    .Take(20)
                    .ToArray();
        }

        private void activityManager_ActivityAddedOrRemoved(object sender, EventArgs rec)
        {
            LoadActivities();
        }

        public async void Start(dravivioActivityInfo info)
        {
            // The atomic 0-to-1 swap makes a second Start during an ongoing load return at once,
            // for example on a double click.
            if (Interlocked.CompareExchange(ref _starting, 1, 0) != 0)
            {
                return;
            }

            dravivioActivity activity;
            try
            {
                activity = await _activityManager.GetOrLoadActivity(info);
            }
            finally
            {
                // The flag is reset in finally, so a load that throws still allows later starts.
                // The exception itself still leaves this async void method.
                Interlocked.Exchange(ref _starting, 0);
            }

            if (activity == null)
            {
                // A null result is reported with the activity name as the format argument, and
                // nothing is started.
                NotificationError(string.Format(Resources.errActivityDownload + " " + Properties.Resources.errInternetTryAgain, info.ActivityName));
                return;
            }

            switch (activity.TrainingType)
            {
                case dravivioTrainingType.FreeRide:
                case dravivioTrainingType.VirtualRoute:
                    // A free ride or route activity with a VirtualRouteId of 0 or less starts
                    // nothing.
                    if (activity.VirtualRouteId > 0)
                        StartRoutePretraining(activity.VirtualRouteId);
                    break;
                case dravivioTrainingType.OtherRide:
                   StartFreeRide();
                    break;
                case dravivioTrainingType.Workout:
                    StartWorkoutPretraining(activity.IntervalId);
                    break;
            }
        }

        private void StartRoutePretraining(int id)
        {
            _routeStarter = new PretrainingRouteStarter();
            _routeStarter.Start(id);
        }

        private void StartFreeRide()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new FreeRideView()));
        }

        private void StartWorkoutPretraining(int id)
        {
            _workoutStarter = new PretrainingWorkoutStarter();
            _workoutStarter.Start(id);
        }
    }
}
