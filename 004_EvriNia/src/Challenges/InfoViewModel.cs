/*
 * Backs the challenge information page. It resolves the full challenge for a
 * dravivioChallengeInfo, synchronizes it, and turns its segments and recommendations into the
 * bound progress and list properties. DoLoad takes the challenge from dravivioChallengeManager, or
 * starts a download while the main progress indicator is shown. Manager_ChallengeDownloadFinished
 * stores the challenge and starts synchronization. Challenge_SynchronizationFinished then counts
 * signed friends, chooses the progress display in LoadSegments, and fills the required routes and
 * the recommended routes and workouts. DoUnload detaches both handlers, and RequiredRoute pairs a
 * route with its completion flag for the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using alroVel;
using alroVel.Challenge;
using alroVel.Route;
using alroVel.User;
using alroVel.Synchronization;
using alroVel.Workout;
using EvriNia.Helper;
using EvriNia.Main;

namespace EvriNia.Challenges
{
    public class InfoViewModel : ViewModelBase
    {
        private dravivioChallengeInfo _challengeInfo;
        private dravivioChallenge _challenge;
        private int _registeredFriends;
        /// <summary>
        /// The four Show flags choose which progress block the view displays. LoadSegments resets
        /// all of them to false and then sets one.
        /// </summary>
        private bool _showDistance;
        private bool _showAttribute;
        private bool _showPercent;
        private float _currentValue;
        private float _targetValue;
        private string _attributeUnit;
        private bool _showTime;
        private TimeSpan _currentTime;
        private TimeSpan _targetTime;

        /// <summary>
        /// Managers and the logged user are taken from the Caliburn.Micro IoC container once, in
        /// the constructor.
        /// </summary>
        private readonly dravivioChallengeManager _manager;
        private readonly dravivioWorkoutManager _workoutManager;
        private readonly dravivioRouteManager _routeManager;
        private readonly dravivioUser user;

        /// <summary>
        /// The arrays start empty, not null, so the Length checks in the Show getters work before
        /// anything has loaded.
        /// </summary>
        private RequiredRoute[] _requiredRoutes = new RequiredRoute[0];
        private dravivioRouteOverview[] _routes = new dravivioRouteOverview[0];
        private dravivioWorkout[] _workouts = new dravivioWorkout[0];
        
        public InfoViewModel(dravivioChallengeInfo challengeInfo)
            :base()
        {
            // DistanceSum, TimeSum and DoLoad all dereference _challengeInfo, so it must be
            // present.
            Preconditions.CheckArgumentNotNull(challengeInfo, "challengeInfo");

            _challengeInfo = challengeInfo;
            user = Caliburn.Micro.IoC.Get<dravivioUsersManager>().LoggedUser;
            _manager = Caliburn.Micro.IoC.Get<dravivioChallengeManager>();
            _workoutManager = Caliburn.Micro.IoC.Get<dravivioWorkoutManager>();
            _routeManager = Caliburn.Micro.IoC.Get<dravivioRouteManager>();
        }

        /// <summary>
        /// The setter also notifies DistanceSum and TimeSum because both are computed from
        /// _challengeInfo.
        /// </summary>
        public dravivioChallengeInfo ChallengeInfo {
            get { return _challengeInfo; }
            set {
                _challengeInfo = value;
                NotifyOfPropertyChange(() => ChallengeInfo);
                NotifyOfPropertyChange(() => DistanceSum);
                NotifyOfPropertyChange(() => TimeSum);
            }
        }

        /// <summary>
        /// The setter reads value.Info to refresh ChallengeInfo, so it needs a non-null challenge.
        /// Assigning the same instance again re-raises every dependent notification.
        /// </summary>
        public dravivioChallenge Challenge {
            get { return _challenge; }
            set {
                _challenge = value;
                ChallengeInfo = _challenge.Info;
                NotifyOfPropertyChange(() => Challenge);
            }
        }

        /// <summary>
        /// Divides the raw sum by 1000; for example, 12500 becomes 12.5.
        /// </summary>
        public float DistanceSum { get { return _challengeInfo.UserDistanceSum/1000f; } }
        public string TimeSum {
            get {
                return UnitHelper.TimeSpanStr(_challengeInfo.UserTimeSum);
            }
        }

        public int RegisteredFriends {
            get { return _registeredFriends; }
            private set {
                _registeredFriends = value;
                NotifyOfPropertyChange(() => RegisteredFriends);
            }
        }

        public bool ShowDistance {
            get { return _showDistance; }
            set {
                _showDistance = value;
                NotifyOfPropertyChange(() => ShowDistance);
            }
        }

        public bool ShowAttribute {
            get { return _showAttribute; }
            set {
                _showAttribute = value;
                NotifyOfPropertyChange(() => ShowAttribute);
            }
        }

        public bool ShowPercent {
            get { return _showPercent; }
            set {
                _showPercent = value;
                NotifyOfPropertyChange(() => ShowPercent);
            }
        }

        public float CurrentValue {
            get { return _currentValue; }
            set {
                _currentValue = value;
                NotifyOfPropertyChange(() => CurrentValue);
            }
        }

        public float TargetValue {
            get { return _targetValue; }
            set {
                _targetValue = value;
                NotifyOfPropertyChange(() => TargetValue);
                NotifyOfPropertyChange(() => ShowTargetValue);
            }
        }

        /// <summary>
        /// NaN marks "no target to show". The CLIMBING case sets it while the segment is not
        /// completed, and the TargetValue setter notifies this property too.
        /// </summary>
        public bool ShowTargetValue
        {
            get { return !float.IsNaN(_targetValue); }
        }

        public bool ShowTime {
            get { return _showTime; }
            set {
                _showTime = value;
                NotifyOfPropertyChange(() => ShowTime);
            }
        }

        public TimeSpan CurrentTime {
            get { return _currentTime; }
            set {
                _currentTime = value;
                NotifyOfPropertyChange(() => CurrentTime);
            }
        }

        public TimeSpan TargetTime {
            get { return _targetTime; }
            set {
                _targetTime = value;
                NotifyOfPropertyChange(() => TargetTime);
            }
        }

        public string AttributeUnit {
            get { return _attributeUnit; }
            set {
                _attributeUnit = value;
                NotifyOfPropertyChange(() => AttributeUnit);
            }
        }

        public dravivioUser LoggedUser {
            get { return user; }
        }

        public RequiredRoute[] RequiredRoutes {
            get { return _requiredRoutes; }
            set {
                _requiredRoutes = value;
                NotifyOfPropertyChange(() => RequiredRoutes);
                NotifyOfPropertyChange(() => ShowRequiredRoutes);
            }
        }

        /// <summary>
        /// Each list has a paired Show property that its setter also notifies.
        /// </summary>
        public bool ShowRequiredRoutes {
            get { return _requiredRoutes.Length > 0; }
        }

        public dravivioRouteOverview[] Routes {
            get { return _routes; }
            private set {
                _routes = value;
                NotifyOfPropertyChange(() => Routes);
                NotifyOfPropertyChange(() => ShowRoutes);
            }
        }
        public bool ShowRoutes {
            get { return _routes.Length > 0; }
        }

        public dravivioWorkout[] Workouts {
            get { return _workouts; }
            private set {
                _workouts = value;
                NotifyOfPropertyChange(() => Workouts);
                NotifyOfPropertyChange(() => ShowWorkouts);
            }
        }

        public bool ShowWorkouts {
            get { return _workouts.Length > 0; }
        }

        /// <summary>
        /// A cached challenge is handled at once. Otherwise the handler is subscribed before the
        /// download starts, so the completion event cannot be missed.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();

            var challenge = _manager.GetChallengeByID(_challengeInfo.ID);
            if (challenge == null)
            {
                _manager.ChallengeDownloadFinished += Manager_ChallengeDownloadFinished;
                _messenger.PublishOnUIThread(MainProgressMessage.Show);
                _manager.BeginDownloadChallengeDetail(_challengeInfo.ID);
            }
            else {
                Manager_ChallengeDownloadFinished(challenge);
            }
        }

        /// <summary>
        /// Detaches both handlers so the managers and the challenge no longer call into this model
        /// after unload.
        /// </summary>
        protected override void DoUnload()
        {
            base.DoUnload();

            _manager.ChallengeDownloadFinished -= Manager_ChallengeDownloadFinished;

            if (_challenge != null)
            {
                _challenge.SynchronizationFinished -= Challenge_SynchronizationFinished;
            }
        }

        public void OpenRoute(dravivioRouteOverview route)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new EvriNia.Routes.PreTraining.PretrainingView(route)));
        }

        public void OpenWorkout(dravivioWorkout workout)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new EvriNia.Workouts.PretrainingView(workout)));
        }

        /// <summary>
        /// Completions for other challenge IDs are ignored, while a null result ends the wait for
        /// this model. On the cached path from DoLoad, the unsubscribe and Hide still run, although
        /// nothing was shown.
        /// </summary>
        private void Manager_ChallengeDownloadFinished(dravivioChallenge value)
        {
            if (value != null && value.Id != _challengeInfo.ID)
                return;

            _manager.ChallengeDownloadFinished -= Manager_ChallengeDownloadFinished;

            _messenger.PublishOnUIThread(MainProgressMessage.Hide);

            if (value == null)
                return;

            // Setting Challenge also replaces ChallengeInfo with the full challenge's Info.
            Challenge = value;

            _challenge.SynchronizationFinished += Challenge_SynchronizationFinished;
            // The handler is attached before Synchronize is called. When Synchronize returns
            // false, the handler runs directly with success true, so the page is filled from the
            // challenge's current data.
            if (!_challenge.Synchronize())
                Challenge_SynchronizationFinished(_challenge, true);
        }

        /// <summary>
        /// The success flag is not checked; the page is rebuilt from _challenge either way.
        /// </summary>
        private void Challenge_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // Self-assignment re-reads _challenge.Info and raises the Challenge, ChallengeInfo,
            // DistanceSum and TimeSum notifications.
            Challenge = _challenge;
            RegisteredFriends = _challenge.Friends.Where(f => f.IsSigned).Count();

            LoadSegments();
            LoadRecommendations();
        }

        /// <summary>
        /// With several distinct segment types only ShowPercent is set. With one type, most cases
        /// read only Segments[0], while ONEROUTE sums all segments, which are then all of that
        /// type.
        /// </summary>
        private void LoadSegments()
        {
            var segmentTypes = _challenge.Segments.Select(s => s.Info.Type).Distinct().ToArray();
            // An empty segment list is logged and leaves the Show flags as they were.
            if (_challenge.Segments.Length == 0)
            {
                dravivioLogger.GetLogger(this).Error("Challenge has no segment, id:" + _challengeInfo.ID);
                return;
            }

            ShowDistance = false;
            ShowTime = false;
            ShowAttribute = false;
            ShowPercent = false;

            if (segmentTypes.Length > 1)
            {
                ShowPercent = true;
                return;
            }

            dravivioChallengeSegmentType type = segmentTypes[0];
            dravivioChallengeSegmentInfo segment = _challenge.Segments[0].Info;

            switch (type)
            {
                case dravivioChallengeSegmentType.ACTIVETIME:
                    ShowTime = true;
                    // Target and user values are seconds; for example, 5400 becomes 1:30:00.
                    TargetTime = TimeSpan.FromSeconds(segment.TargetValue);
                    CurrentTime = TimeSpan.FromSeconds(segment.UserValue);
                    break;
                case dravivioChallengeSegmentType.ATTRIBUTE:
                    ShowAttribute = true;
                    // Attribute values are shown unscaled, together with the segment's own unit.
                    TargetValue = segment.TargetValue;
                    CurrentValue = segment.UserValue;
                    AttributeUnit = segment.TargetValueUnit;
                    break;
                case dravivioChallengeSegmentType.DISTANCE:
                    ShowDistance = true;
                    // Divided by 1000 like DistanceSum, so a 42195 target shows as 42.195.
                    TargetValue = segment.TargetValue / 1000f;
                    CurrentValue = segment.UserDistance / 1000f;
                    break;
                case dravivioChallengeSegmentType.ONEROUTE:
                    ShowDistance = true;
                    int targetDistance = 0;
                    int currentDistance = 0;
                    // Each route counts in full once its progress is above zero. For segments of
                    // 3000 and 5000 where only the first has progress, TargetValue is 8 and
                    // CurrentValue is 3.
                    foreach (var segmentX in _challenge.Segments)
                    {
                        var sv = segmentX.Info.TargetValue;
                        targetDistance += sv;
                        currentDistance += segmentX.Info.UserProgress <= 0 ? 0 : sv;
                    }
                    TargetValue = targetDistance / 1000f;
                    CurrentValue = currentDistance / 1000f;
                    break;
                case dravivioChallengeSegmentType.CLIMBING:
                    ShowDistance = true;
                    // The target stays hidden, as NaN, until the user completes the segment, while
                    // current progress is always shown.
                    if (!segment.IsCompletedForUser)
                    {
                        TargetValue = float.NaN;
                    } else {
                        TargetValue = segment.TargetValue / 1000f;
                    }
                    CurrentValue = segment.UserDistance / 1000f;
                    break;
                default:
                    // Unknown types fall back to the percent display and are logged.
                    ShowPercent = true;
                    dravivioLogger.GetLogger(this).Error(string.Format("LoadSegments unknown type, id: " + _challengeInfo.ID));
                    break;
            }
        }

        /// <summary>
        /// Required routes are set synchronously. Recommended workouts start loading only after the
        /// recommended routes have arrived.
        /// </summary>
        private async void LoadRecommendations()
        {
            LoadRequiredRoutes();
            Routes = await LoadRouteRecommendations();
            Workouts = await LoadWorkoutRecommendations();
        }

        private void LoadRequiredRoutes()
        {
            // One RequiredRoute per ONEROUTE segment, in segment order, flagged by the segment's
            // completion for the user.
            var segments = _challenge.Segments.Where(s => s.Info.Type == dravivioChallengeSegmentType.ONEROUTE);
            RequiredRoutes = segments.Select(s => new RequiredRoute(s.Route, s.Info.IsCompletedForUser)).ToArray();
        }

        /// <summary>
        /// Keeps the order of the route recommendations. Cached overviews are used directly, and
        /// all missing IDs are downloaded in one batch and matched back by ID. For IDs [4, 7, 9]
        /// with 7 missing, only [7] is requested and slot 1 is filled from the result. Slots with
        /// no match, or a null download result, stay null. The local array shadows the _routes
        /// field.
        /// </summary>
        private async Task<dravivioRouteOverview[]> LoadRouteRecommendations()
        {
            var recommendations = Challenge.Recommendations.Where(r => r.Type == dravivioChallengeRecommendationType.Route).ToArray();
            dravivioRouteOverview[] _routes = new dravivioRouteOverview[recommendations.Length];

            List<int> idsToDownload = new List<int>();
            for (int i = 0; i < _routes.Length; i++)
            {
                int id = recommendations[i].ObjectID;
                var route = _routeManager.GetRouteOverviewById(id);
                if (route == null)
                {
                    idsToDownload.Add(id);
                }
                else {
                    _routes[i] = route;
                }
            }

            if (idsToDownload.Count > 0)
            {
                var downloadedRoutes = await _routeManager.DownloadRouteOverviews(idsToDownload.ToArray());

                if (downloadedRoutes != null)
                {
                    for (int i = 0; i < _routes.Length; i++)
                    {
                        if (_routes[i] == null)
                        {
                            _routes[i] = downloadedRoutes.FirstOrDefault((r) => r.ID == recommendations[i].ObjectID);
                        }
                    }
                }
            }
            return _routes;
        }

        /// <summary>
        /// Each missing workout is downloaded on its own, one at a time in recommendation order.
        /// Whatever the download returns, including null, is stored in its slot.
        /// </summary>
        private async Task<dravivioWorkout[]> LoadWorkoutRecommendations()
        {
            var recommendations = Challenge.Recommendations.Where(r => r.Type == dravivioChallengeRecommendationType.Workout).ToArray();

            dravivioWorkout[] workouts = new dravivioWorkout[recommendations.Length];
            for (int i = 0; i < workouts.Length; i++)
            {
                var workout = _workoutManager.GetWorkoutById(recommendations[i].ObjectID);
                if (workout == null)
                {
                    workout = await _workoutManager.DownloadWorkoutById(recommendations[i].ObjectID);
                }
                workouts[i] = workout;
            }
            return workouts;
        }
    }

    /// <summary>
    /// Item type for the required-routes list; InfoView unwraps it to its Route when the item is
    /// clicked.
    /// </summary>
    public class RequiredRoute
    {
        public alroVel.Route.dravivioRouteOverview Route { get; set; }
        public bool Completed { get; set; }

        public RequiredRoute(alroVel.Route.dravivioRouteOverview route, bool completed)
        {
            Route = route;
            Completed = completed;
        }
    }
}
