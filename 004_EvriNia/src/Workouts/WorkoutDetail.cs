/*
 * Shows one workout's details and offers static filtering and sorting over workout arrays. A
 * caller configures the view model first with SetWorkout or SetWod, which return the same instance
 * so the calls can be chained. On load, Init reads that workout and the ride limit the setter
 * chose, so a setter must run before DoLoad. Init publishes the power figures, raises one type
 * flag and, if the limit is above zero, fetches recent rides. Start runs StartAction, which by
 * default publishes a navigation message to the pretraining view.
 */
using Caliburn.Micro;
using log4net;
using System.Linq;
using System.Threading.Tasks;
using EvriNia.Helper;
using EvriNia.Main;
using alroVel;
using alroVel.User;
using alroVel.Workout;
using alroVel.Workout.Passage;
using alroVel.Workout.Tp;

namespace EvriNia.Workouts
{
    public class WorkoutDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// _contentLoaded stays false until Init has finished, including the recent-rides fetch,
        /// and DoLoad checks it to decide whether to run Init.
        /// </summary>
        dravivioWorkout _workout;
        dravivioWorkoutPass[] _passes = new dravivioWorkoutPass[0];
        bool _contentLoaded;

        /// <summary>
        /// These are filled only through out arguments in Init, so the read-only properties below
        /// raise their change notifications by hand.
        /// </summary>
        float _minPower;
        float _avgPower;
        float _maxPower;

        /// <summary>
        /// Init sets at most one of these flags to true, from Workout.Type; a type not in its
        /// switch leaves all four false.
        /// </summary>
        bool _pwr;
        bool _pwrKg;
        bool _ftp;
        bool _slope;

        readonly dravivioWorkoutManager manager;
        readonly dravivioUser loggedUser;
        /// <summary>
        /// The number of recent rides to request: 3 with the detail image, 10 without it, 0 for a
        /// WOD; zero hides LastRides and skips the fetch.
        /// </summary>
        int maxLastRidesCount;

        /// <summary>
        /// These three are plain auto-properties with no change notification, so they must be set
        /// before the view binds; SetWod clears them, and the view reads IsFloating when its
        /// DataContext changes.
        /// </summary>
        public bool IsFloating { get; set; } = true;
        public bool ShowAuthor { get; set; } = true;
        public bool ShowAllButtons { get; set; } = true;

        public WorkoutDetailViewModel()
        {
            manager = IoC.Get<dravivioWorkoutManager>();
            loggedUser = IoC.Get<dravivioUsersManager>().LoggedUser;
            // StartAction defaults to ShowPretraining, and Start invokes it without a null check,
            // so anyone who replaces it must not set it to null.
            StartAction = ShowPretraining;
        }

        public dravivioWorkout Workout
        {
            get { return _workout; }
            private set
            {
                _workout = value;
                NotifyOfPropertyChange(() => Workout);
            }
        }

        public bool ShowDetailImage { get; set; }
        public bool ShowLastRides { get { return maxLastRidesCount > 0; } }
        public bool IsCompleted { get; set; }

        public System.Action StartAction { get; set; }

        public dravivioWorkoutPass[] LastRides
        {
            get { return _passes; }
            private set
            {
                _passes = value;
                NotifyOfPropertyChange(() => LastRides);
            }
        }

        public bool ContentLoaded
        {
            get { return _contentLoaded; }
            private set
            {
                _contentLoaded = value;
                NotifyOfPropertyChange(() => ContentLoaded);
            }
        }

        public float MinPower => _minPower;
        public float AvgPower => _avgPower;
        public float MaxPower => _maxPower;

        public bool Power
        {
            get { return _pwr; }
            private set
            {
                _pwr = value;
                NotifyOfPropertyChange(() => Power);
            }
        }

        public bool PowerKg
        {
            get { return _pwrKg; }
            private set
            {
                _pwrKg = value;
                NotifyOfPropertyChange(() => PowerKg);
            }
        }

        public bool Ftp
        {
            get { return _ftp; }
            private set
            {
                _ftp = value;
                NotifyOfPropertyChange(() => Ftp);
            }
        }

        public bool Slope
        {
            get { return _slope; }
            private set
            {
                _slope = value;
                NotifyOfPropertyChange(() => Slope);
            }
        }

        /// <summary>
        /// Configures the view model for a normal workout. For example, showDetailImage true gives
        /// a limit of 3 recent rides, and false gives 10.
        /// </summary>
        public WorkoutDetailViewModel SetWorkout(dravivioWorkout workout, bool showDetailImage)
        {
            Preconditions.CheckArgumentNotNull(nameof(workout));
            Workout = workout;
            ShowDetailImage = showDetailImage;
            maxLastRidesCount = showDetailImage ? 3 : 10;

            return this;
        }

        /// <summary>
        /// Configures the view model for a workout of the day. It hides the author and the extra
        /// buttons, turns off floating, copies the completion state and sets the ride limit to 0,
        /// so no recent rides are fetched.
        /// </summary>
        public WorkoutDetailViewModel SetWod(dravivioTpWodWorkout wod)
        {
            Preconditions.CheckArgumentNotNull(nameof(wod));

            Workout = wod.Workout;
            ShowDetailImage = true;
            ShowAuthor = false;
            IsFloating = false;
            ShowAllButtons = false;
            IsCompleted = wod.IsCompleted;
            maxLastRidesCount = 0;
            
            return this;
        }

        public void Start()
        {
            StartAction.Invoke();
        }

        public void ViewMore()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForWorkoutDetail(loggedUser.UserName, Workout.Id));
        }

        public async void AddToFavourites()
        {
            await FavouriteOperation(dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Add);
        }

        public async void RemoveFromFavourites()
        {
            await FavouriteOperation(dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Delete);
        }

        /// <summary>
        /// Init is only started while ContentLoaded is false. Because Init sets ContentLoaded only
        /// after its await, a second load that happens during the fetch starts Init again.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();

            if (!ContentLoaded)
                Init();
        }

        async void Init()
        {
            // The out arguments arrive in the order max, min, avg, which differs from the order of
            // the fields' declarations.
            Workout.GetResistanceValues(out _maxPower, out _minPower, out _avgPower);

            NotifyOfPropertyChange(() => MaxPower);
            NotifyOfPropertyChange(() => MinPower);
            NotifyOfPropertyChange(() => AvgPower);

            switch (Workout.Type)
            {
                case dravivioWorkoutType.Power:
                    Power = true;
                    break;
                case dravivioWorkoutType.PowerKg:
                    PowerKg = true;
                    break;
                case dravivioWorkoutType.FTP_in_Watts:
                    Ftp = true;
                    break;
                case dravivioWorkoutType.Slope:
                    Slope = true;
                    break;
            }

            // The manager is asked for at most maxLastRidesCount passes of this workout, and the
            // result replaces the initial empty array.
            if (maxLastRidesCount> 0)
                LastRides = await manager.GetWorkoutPassageList(Workout.Id, maxLastRidesCount);

            ContentLoaded = true;
        }

        /// <summary>
        /// Workout change notification is raised only when the manager reports success, so bindings
        /// that depend on the workout re-read it after a favourite is added or removed.
        /// </summary>
        async Task FavouriteOperation(dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType type)
        {
            if (await manager.FavouriteOperation(type, Workout))
                NotifyOfPropertyChange(() => Workout);
        }

        /// <summary>
        /// Asks the main view to navigate to a pretraining view for the current workout, by
        /// publishing the message on the UI thread.
        /// </summary>
        void ShowPretraining()
        {
            _messenger.PublishOnUIThread(
                new MainNavigateMessage(
                    new PretrainingView(Workout)));
        }
    }
    /// <summary>
    /// Each filter returns a new array of matches, except that the "all" value and unknown values
    /// return the input array itself.
    /// </summary>
    public static class WorkoutFilter
    {
        /// <summary>
        /// The buckets are half-open in minutes. For example, 29.9 falls in Half, 30 in One, 60 in
        /// Two and 120 in Three.
        /// </summary>
        public static dravivioWorkout[] FilterByDUration(dravivioWorkout[] workouts, Duration duration)
        {
            switch (duration)
            {
                case Duration.All:
                    return workouts;
                case Duration.Half:
                    return workouts.Where(w => w.DurationTimeSpan.TotalMinutes < 30).ToArray();
                case Duration.One:
                    return workouts.Where(w => w.DurationTimeSpan.TotalMinutes >= 30 && w.DurationTimeSpan.TotalMinutes < 60).ToArray();
                case Duration.Two:
                    return workouts.Where(w => w.DurationTimeSpan.TotalMinutes >= 60 && w.DurationTimeSpan.TotalMinutes < 120).ToArray();
                case Duration.Three:
                    return workouts.Where(w => w.DurationTimeSpan.TotalMinutes >= 120).ToArray();
                default:
                    return workouts;
            }
        }

        /// <summary>
        /// Rating n keeps workouts rated n or higher, except that 5 keeps only exact 5s. For
        /// example, 4 keeps ratings 4 and 5, and 0 or an out-of-range value returns the input
        /// unchanged.
        /// </summary>
        public static dravivioWorkout[] FilterByRating(dravivioWorkout[] workouts, int rating)
        {
            switch (rating)
            {
                case 0:
                    return workouts;
                case 1:
                    return workouts.Where(w => w.Rating >= 1).ToArray();
                case 2:
                    return workouts.Where(w => w.Rating >= 2).ToArray();
                case 3:
                    return workouts.Where(w => w.Rating >= 3).ToArray();
                case 4:
                    return workouts.Where(w => w.Rating >= 4).ToArray();
                case 5:
                    return workouts.Where(w => w.Rating == 5).ToArray();
                default:
                    return workouts;
            }
        }

        /// <summary>
        /// The type is compared as an int so that -1 can mean no filter. Any other value outside
        /// the four listed types also returns the input.
        /// </summary>
        public static dravivioWorkout[] FilterByType(dravivioWorkout[] workouts, dravivioWorkoutType type)
        {
            switch ((int)type)
            {
                case -1:
                    return workouts;
                case (int)dravivioWorkoutType.Power:
                    return workouts.Where(w => w.Type == dravivioWorkoutType.Power).ToArray();
                case (int)dravivioWorkoutType.PowerKg:
                    return workouts.Where(w => w.Type == dravivioWorkoutType.PowerKg).ToArray();
                case (int)dravivioWorkoutType.FTP_in_Watts:
                    return workouts.Where(w => w.Type == dravivioWorkoutType.FTP_in_Watts).ToArray();
                case (int)dravivioWorkoutType.Slope:
                    return workouts.Where(w => w.Type == dravivioWorkoutType.Slope).ToArray();
                default:
                    return workouts;
            }
        }

        /// <summary>
        /// The TSS buckets are half-open. For example, TSS 25 falls in Fifty, 99.9 in Hundred and
        /// 200 in TwoHundredPlus.
        /// </summary>
        public static dravivioWorkout[] FilterByTSS(dravivioWorkout[] workouts, TSS tss)
        {
            switch (tss)
            {
                case TSS.All:
                    return workouts;
                case TSS.TwentyFive:
                    return workouts.Where(w => w.TSS < 25).ToArray();
                case TSS.Fifty:
                    return workouts.Where(w => w.TSS >= 25 && w.TSS < 50).ToArray();
                case TSS.SeventyFive:
                    return workouts.Where(w => w.TSS >= 50 && w.TSS < 75).ToArray();
                case TSS.Hundred:
                    return workouts.Where(w => w.TSS >= 75 && w.TSS < 100).ToArray();
                case TSS.TwoHundred:
                    return workouts.Where(w => w.TSS >= 100 && w.TSS < 200).ToArray();
                case TSS.TwoHundredPlus:
                    return workouts.Where(w => w.TSS >= 200).ToArray();
                default:
                    return workouts;
            }
        }

        /// <summary>
        /// Every option sorts ascending except Rating, which puts the highest rating first.
        /// Duration sorts on the Duration member, not on DurationTimeSpan, and an unknown option
        /// returns the input array unsorted.
        /// </summary>
        public static dravivioWorkout[] Sort(dravivioWorkout[] workouts, SortedBy sort)
        {
            switch (sort)
            {
                case SortedBy.Name:
                    return workouts.OrderBy(w => w.Name).ToArray();
                case SortedBy.Duration:
                    return workouts.OrderBy(w => w.Duration).ToArray();
                case SortedBy.TSS:
                    return workouts.OrderBy(w => w.TSS).ToArray();
                case SortedBy.Rating:
                    return workouts.OrderByDescending(w => w.Rating).ToArray();
                default:
                    return workouts;
            }
        }
    }
}
