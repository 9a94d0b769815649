/*
 * Serves as the base for workout list screens. It keeps the full list in _all, filled by a derived
 * LoadWorkouts, and the filtered and sorted list in Workouts for binding. Handle narrows _all by
 * duration, rating, type and TSS in turn, remembers the message so derived classes can reapply it,
 * then sorts and publishes the result. ViewMode maps a boolean onto the persisted table or
 * graphical view setting. The constructor resolves the workout manager and the logged-in user from
 * IoC.
 */
using System;
using Caliburn.Micro;
using alroVel;
using alroVel.Workout;
using alroVel.User;
using EvriNia.Routes;

namespace EvriNia.Workouts
{
    public abstract class WorkoutsViewModel : 
        SubscribedViewModelBase, 
        IHandle<FilterWorkoutsMessage>
    {        
        #region Variables

        /// <summary>
        /// Unfiltered source for Handle; stays null unless a derived LoadWorkouts fills it.
        /// </summary>
        protected dravivioWorkout[] _all;
        private dravivioWorkout[] _workouts;
        /// <summary>
        /// Last applied filter, null until the first Handle call.
        /// </summary>
        protected FilterWorkoutsMessage lastFilterMessage;

        protected dravivioWorkoutManager _manager;
        
        #endregion

        #region Properties

        public dravivioUser LoggedUser { get; private set; }        
        public dravivioWorkout[] Workouts 
        {
            get { return _workouts; }
            set
            {
                // Notifies on every assignment, even when the same array is set again.
                _workouts = value;
                NotifyOfPropertyChange(() => Workouts);
            }
        }
        /// <summary>
        /// True means table view and false means graphical view.
        /// </summary>
        public bool ViewMode
        {
            get
            {
                return Properties.Settings.Default.DefaultViewMode == DefaultViewMode.Table;
            }
            set
            {                
                Properties.Settings.Default.DefaultViewMode = value ? DefaultViewMode.Table : DefaultViewMode.Graphical;
                // Saved on every change, so the choice persists right away.
                Properties.Settings.Default.SaveQuietly();
                NotifyOfPropertyChange(() => ViewMode);              
            }
        }

        #endregion

        public WorkoutsViewModel()
        {
            // The logged-in user is captured once at construction and not refreshed.
            _manager = IoC.Get<dravivioWorkoutManager>();
            LoggedUser = IoC.Get<dravivioUsersManager>().LoggedUser;
        }
        
        protected override void DoLoad()
        {
            base.DoLoad();

            // Base loading runs first, then the derived list load.
            LoadWorkouts();
        }

        /// <summary>
        /// The default does nothing, so _all stays as it was.
        /// </summary>
        protected virtual void LoadWorkouts()
        {

        }
        
        #region IHandle<FilterWorkoutsMessage> Members

        public virtual void Handle(FilterWorkoutsMessage message)
        {
            // Intermediate results go to the field, so bindings see only the final sorted array
            // through the Workouts setter.
            _workouts = _all;

            _workouts = WorkoutFilter.FilterByDUration(_workouts, message.Duration);
            _workouts = WorkoutFilter.FilterByRating(_workouts, message.Rating);
            _workouts = WorkoutFilter.FilterByType(_workouts, message.WorkoutType);
            _workouts = WorkoutFilter.FilterByTSS(_workouts, message.TSS);            
            
            // Stored before sorting, so derived classes can reapply the same filter after
            // reloading.
            lastFilterMessage = message;

            //Sorting                        
            Workouts = WorkoutFilter.Sort(_workouts, message.SortedBy);
        }
                       
        #endregion
    }
}
