/*
 * Holds the workout filter selections and publishes a FilterWorkoutsMessage with all current
 * values whenever any one of them is set. It receives SetDefaultSortMessage only between Loaded
 * and Unloaded, while it is subscribed to the event aggregator. Handling that message goes through
 * the SortedBy setter, so a new filter message follows.
 */
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Controls;

namespace EvriNia.Workouts
{
    public class WorkoutFilterViewModel : ViewAware, IHandle<SetDefaultSortMessage>
    {

        private SortedBy _sortedBy;

        private Duration _duration;

        private TSS _TSS;

        private dravivioWorkoutType _type;

        private int _rating;

        private readonly IEventAggregator messanger;

        public SortedBy SortedBy
        {
            get
            {
                return _sortedBy;
            }
            set
            {
                _sortedBy = value;
                // Only SortedBy raises a property change; the other setters just republish the
                // filter.
                NotifyOfPropertyChange("SortedBy");
                Filter();
            }
        }

        public Duration Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                // Every set publishes, even when the value is unchanged.
                Filter();
            }
        }

        public TSS TSS
        {
            get
            {
                return _TSS;
            }
            set
            {
                _TSS = value;
                Filter();
            }
        }

        public dravivioWorkoutType WorkoutType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                Filter();
            }
        }

        public int Rating
        {
            get { return _rating; }
            set
            {
                _rating = value;
                Filter();
            }
        }

        public WorkoutFilterViewModel()
        {
            messanger = IoC.Get<IEventAggregator>();
            // The type starts at Any; the other fields keep their default values until set.
            _type = dravivioWorkoutType.Any;
        }

        public void Loaded()
        {
            messanger.Subscribe(this);
        }

        public void Unloaded()
        {
            messanger.Unsubscribe(this);
        }

        private void Filter()
        {
            // Publishes on the UI thread, with the values read through the properties.
            messanger.PublishOnUIThread(new FilterWorkoutsMessage(SortedBy, Duration, TSS, WorkoutType, Rating));
        }

        public void Handle(SetDefaultSortMessage message)
        {
            SortedBy = message.SortedBy;
        }
    }
}
