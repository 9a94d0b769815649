/*
 * Backs the side bar for one activity: delete, upload, favouriting the linked route or workout,
 * opening the web training diary and riding the training again. The constructor resolves services,
 * enables delete only while ApiProcessId is null, and picks by training type whether to look up a
 * linked route or workout locally. Setting Route or Workout also toggles ShowRoute or ShowWorkout.
 * The activity's PropertyChanged keeps the status flags and delete availability current. RideAgain
 * downloads a missing route or workout before navigating to its pretraining view.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Api;
using alroVel.Route;
using alroVel.Training;
using alroVel.User;
using alroVel.Workout;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.OtherRides;
using EvriNia.Routes;
using EvriNia.Workouts;

namespace EvriNia.Activities
{
    public class ActivityRightBarViewModel : ViewModelBase
    {
        #region Variables
        private readonly dravivioActivity _activity;
        private readonly dravivioRouteManager _routeManager;
        private readonly dravivioWorkoutManager _workoutManager;
        private readonly dravivioActivityManager _activityManager;
        private readonly DialogService _dialogService;
        private readonly dravivioUser _user;
        private readonly RouteService routeService;
        private readonly WorkoutService workoutService;

        /// <summary>
        /// Starts true; the constructor clears it for manual activities, unknown types, and route
        /// or workout activities without a linked id.
        /// </summary>
        private bool _canRideAgain = true;
        private dravivioRouteOverview _route;
        private dravivioWorkout _workout;
        private bool _showRoute;
        private bool _showWorkout;
        private bool _enableDelete = true;
        /// <summary>
        /// Becomes true only when the constructor's local lookup found the linked route or workout.
        /// </summary>
        private bool _enableFavouriteButton;
        #endregion

        #region Constructor

        public ActivityRightBarViewModel(dravivioActivity activity)
        {
            // Checks the argument before the activity is stored or its events are used.
            Preconditions.CheckArgumentNotNull(activity, "activity");

            _activity = activity;

            _routeManager = IoC.Get<dravivioRouteManager>();
            _workoutManager = IoC.Get<dravivioWorkoutManager>();
            _activityManager = IoC.Get<dravivioActivityManager>();
            _dialogService = IoC.Get<DialogService>();
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
            routeService = IoC.Get<RouteService>();
            workoutService = IoC.Get<WorkoutService>();

            // Delete stays disabled while the activity has an ApiProcessId; this is re-evaluated
            // whenever State changes.
            EnableDelete = _activity.ApiProcessId == null;
            // Keeps StatusFinished, StatusImporting and EnableDelete in step with the activity
            // after construction.
            _activity.PropertyChanged += Activity_PropertyChanged;

            switch (_activity.TrainingType)
            {
                case dravivioTrainingType.Route:
                case dravivioTrainingType.Race:
                    {
                        // An id above zero marks a linked route. If the local lookup returns null,
                        // Route stays null and the favourite button stays disabled. An id of zero
                        // or below clears the field directly, without a change notification.
                        if (_activity.VirtualRouteId > 0)
                        {
                            SetRoute(_activity.VirtualRouteId);
                            EnableFavouriteButton = Route != null;
                        }
                        else
                        {
                            _canRideAgain = false;
                        }
                        break;
                    }

                case dravivioTrainingType.Workout:
                    {
                        if (_activity.IntervalId > 0)
                        {
                            SetWorkout(_activity.IntervalId);
                            EnableFavouriteButton = Workout != null;
                        }
                        else {
                            _canRideAgain = false;
                        }
                        break;
                    }
                case dravivioTrainingType.Manual:
                    {
                        // Manual activities have nothing to replay.
                        CanRideAgain = false;
                        break;
                    }
                // Free rides and FTP tests need no lookup, because RideAgain navigates to fixed
                // views for them.
                case dravivioTrainingType.FreeRide:
                case dravivioTrainingType.FTP:
                    {
                        break;
                    }
                // Unknown types are logged and cannot be ridden again.
                default:
                    {
                        dravivioLogger.GetLogger(this).Error("Unknown activity type=" + _activity.TrainingType);
                        CanRideAgain = false;
                        break;
                    }
            }
        }

        #endregion

        #region Properties

        public dravivioActivity Activity
        {
            get
            {
                return _activity;
            }
        }

        public bool CanRideAgain
        {
            get
            {
                return _canRideAgain;
            }
            set
            {
                _canRideAgain = value;
                NotifyOfPropertyChange(() => CanRideAgain);
            }
        }

        public dravivioRouteOverview Route
        {
            get
            {
                return _route;
            }
            // Assigning null, for example after a failed lookup, also hides the route panel
            // through ShowRoute.
            set
            {
                _route = value;
                ShowRoute = _route != null;
                NotifyOfPropertyChange(() => Route);
            }
        }

        public dravivioWorkout Workout
        {
            get
            {
                return _workout;
            }
            // Like Route, this drives its Show flag, so a null workout hides the workout panel.
            set
            {
                _workout = value;
                ShowWorkout = _workout != null;
                NotifyOfPropertyChange(() => Workout);
            }
        }

        public bool ShowRoute
        {
            get
            {
                return _showRoute;
            }
            set
            {
                _showRoute = value;
                NotifyOfPropertyChange(() => ShowRoute);
            }
        }

        public bool ShowWorkout
        {
            get
            {
                return _showWorkout;
            }
            set
            {
                _showWorkout = value;
                NotifyOfPropertyChange(() => ShowWorkout);
            }
        }

        public bool EnableDelete
        {
            get
            {
                return _enableDelete;
            }
            set
            {
                _enableDelete = value;
                NotifyOfPropertyChange(() => EnableDelete);
            }
        }

        public bool EnableFavouriteButton
        {
            get
            {
                return _enableFavouriteButton;
            }
            set
            {
                _enableFavouriteButton = value;
                NotifyOfPropertyChange(() => EnableFavouriteButton);
            }
        }

        /// <summary>
        /// Route takes precedence over Workout, and the result is false when neither is set. Only
        /// the two favourite commands raise a change notification for this property.
        /// </summary>
        public bool IsFavourite
        {
            get
            {
                if (Route != null)
                {
                    return Route.IsFavourite;
                }
                else if (Workout != null)
                {
                    return Workout.IsFavourite;
                }
                else {
                    return false;
                }
            }
        }

        public bool StatusFinished
        {
            get
            {
                return _activity.State == dravivioActivityState.Finished;
            }
        }

        public bool StatusImporting
        {
            get
            {
                // Both Importing and Imported count as importing, so the flag stays on after the
                // import step reports Imported.
                return _activity.State == dravivioActivityState.Importing || _activity.State == dravivioActivityState.Imported;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts deletion without waiting and navigates back to the activities list at once.
        /// Failures are handled later in AfterDelete on the continuation.
        /// </summary>
        public void Delete()
        {
            // YES/NO dialog
            if (!_dialogService.ShowYesNoDialog(Resources.txtRemoveActivityConfirmation, Resources.txtRemoveActivity))
            {
                return;
            }

            _activityManager.DeleteActivity(_activity).ContinueWith(AfterDelete);
            _messenger.PublishOnUIThread(new MainNavigateMessage(new ActivitiesView()));
        }
        /// <summary>
        /// Success and a not-found API error are both ignored; in the second case the activity is
        /// already gone on the server. Other API errors become an error notification, and any other
        /// exception is rethrown.
        /// </summary>
        private void AfterDelete(Task task)
        {
            if (task.Exception == null)
            {
                return;
            }

            // Unwraps the task's AggregateException to the innermost exception so the type checks
            // below can match it.
            Exception exception = task.Exception.GetBaseException();

            if (exception is dravivioApiNotFoundException)
            {
                return;
            }
            if (exception is dravivioApiException)
            {
                // The notification goes through PublishOnUIThread, since this continuation is not
                // guaranteed to run on the UI thread.
                _messenger.PublishOnUIThread(NotificationMessage.Error(
                                                Resources.errActivityDelete + " " + Properties.Resources.errInternetTryAgain));

                return;
            }

            throw exception;
        }

        /// <summary>
        /// The call's return value is unused. Any State change it causes reaches the bar through
        /// Activity_PropertyChanged.
        /// </summary>
        public void Upload()
        {
            _activityManager.ImportActivity(_activity);
        }

        /// <summary>
        /// Acts on Route when set, otherwise on Workout; the favourite button is only enabled when
        /// one of them was found. IsFavourite is re-read only when the manager reports success.
        /// </summary>
        public async void AddToFavourites()
        {
            bool success;
            if (Route != null)
            {
                success = await _routeManager.FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add, Route);
            }
            else {
                 success = await _workoutManager.FavouriteOperation(dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Favourite, Workout);
            }

            if (success)
            {
                NotifyOfPropertyChange(() => IsFavourite);
            }
        }

        /// <summary>
        /// Mirrors AddToFavourites with the remove and not-favourite operations, with the same
        /// choice between Route and Workout.
        /// </summary>
        public async void RemoveFromFavourites()
        {
            bool success;
            if (Route != null)
            {
                success = await _routeManager.FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Remove, Route);
            }
            else {
                success = await _workoutManager.FavouriteOperation(dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.NotFavourite, Workout);
            }
            if (success)
            {
                NotifyOfPropertyChange(() => IsFavourite);
            }
        }

        public void TrainingDiary()
        {
            // Locally created activities are skipped. Otherwise the page is built from the
            // logged-in user's name and the activity id.
            if (_activity.CreatedLocaly)
            {
                return;
            }
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForActivityDetail(_user.UserName, _activity.Id));
        }

        /// <summary>
        /// Publishes the progress message first, then branches on training type. Route and Race,
        /// and Workout, load the linked item on demand; on a null result the method returns without
        /// navigating. Manual does nothing, and an unknown type throws NotImplementedException with
        /// the type name.
        /// </summary>
        public async void RideAgain()
        {
            _messenger.PublishOnUIThread(Main.MainProgressMessage.Show);
            switch (_activity.TrainingType)
            {
                case dravivioTrainingType.Route:
                case dravivioTrainingType.Race:
                    {
                        if (Route == null)
                        {
                            // Covers the case where the constructor's local lookup found nothing;
                            // the service returns null if the route cannot be read or downloaded.
                            var route = await routeService.GetOrDownloadRoute(_activity.VirtualRouteId);
                            if (route != null)
                            {
                                Route = route.OverView;
                            }
                            else {
                                return;
                            }
                        }
                        _messenger.PublishOnUIThread(new MainNavigateMessage(new Routes.PreTraining.PretrainingView(Route)));
                        break;
                    }

                case dravivioTrainingType.FreeRide:
                    {
                        _messenger.PublishOnUIThread(new MainNavigateMessage(new FreeRideView()));
                        break;
                    }

                case dravivioTrainingType.Workout:
                    {
                        if (Workout == null)
                        {
                            // Assigns through the property, so ShowWorkout follows the download
                            // result even when it is null.
                            Workout = await workoutService.GetOrDownloadWorkout(_activity.IntervalId);
                            if (Workout == null)
                            {
                                return;
                            }
                        }
                        _messenger.PublishOnUIThread(new MainNavigateMessage(new Workouts.PretrainingView(Workout)));
                        break;
                    }

                case dravivioTrainingType.FTP:
                    {
                        _messenger.PublishOnUIThread(new MainNavigateMessage(new FtpTestView()));
                        break;
                    }

                case dravivioTrainingType.Manual:
                    {
                        break;
                    }

                default:
                    {
                        throw new NotImplementedException(_activity.TrainingType.ToString());
                    }
            }

        }
        
        /// <summary>
        /// Only State changes are handled. ApiProcessId is read from the sender, which is the bound
        /// activity.
        /// </summary>
        private void Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "State":
                    {
                        NotifyOfPropertyChange(() => StatusFinished);
                        NotifyOfPropertyChange(() => StatusImporting);
                        EnableDelete = (sender as dravivioActivity).ApiProcessId == null;
                        break;
                    }
            }
        }

        /// <summary>
        /// Local lookup only; a null result leaves the route hidden and the favourite button
        /// disabled.
        /// </summary>
        private void SetRoute(int id)
        {
            Route = _routeManager.GetRouteOverviewById(id);
        }

        /// <summary>
        /// Local lookup only; a null result leaves the workout hidden and the favourite button
        /// disabled.
        /// </summary>
        private void SetWorkout(int id)
        {
            Workout = _workoutManager.GetWorkoutById(id);
        }
        #endregion
    }
}
