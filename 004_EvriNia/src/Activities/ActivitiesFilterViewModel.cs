/*
 * Holds the four filter choices for the activities list and broadcasts them: each property setter
 * stores its value and at once publishes a FilterActivitiesMessage carrying all four current
 * values on the UI thread. The constructor sets date order and "All" for the rest, so four
 * messages go out during construction. The earlier ones carry enum defaults for the fields not yet
 * assigned. Subscribe and Unsubscribe register this instance with the same aggregator.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Training;
using System;
using EvriNia.Routes;
using EvriNia.Settings;

namespace EvriNia.Activities
{
    public class ActivitiesFilterViewModel : ViewAware
    {
        #region Variables

        private SortedBy _sortedBy;
        private Distance _distance;
        private dravivioTrainingType _type;
        private Duration _duration;

        private readonly IEventAggregator messenger;

        #endregion

        #region Properties

        public SortedBy SortedBy
        {
            get
            {
                return _sortedBy;
            }
            set
            {
                _sortedBy = value;
                Filter();
            }
        }

        public Distance Distance
        {
            get
            {
                return _distance;
            }
            set
            {
                _distance = value;
                Filter();
            }
        }

        public dravivioTrainingType ActivityType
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

        public Duration Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                Filter();
            }
        }

        #endregion

        #region Constructor

        public ActivitiesFilterViewModel()
        {
            // The aggregator must be resolved before the setters below run, because each setter
            // calls Filter, which uses messenger.
            messenger = IoC.Get<IEventAggregator>();
            SortedBy = SortedBy.Date;
            Distance = Distance.All;
            ActivityType = dravivioTrainingType.All; 
            Duration = Duration.All;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends a snapshot of all four selections rather than the one that changed, so the
        /// receiver can rebuild the list from scratch each time.
        /// </summary>
        public void Filter()
        {
            messenger.PublishOnUIThread(new FilterActivitiesMessage(SortedBy, Distance, ActivityType, Duration));
        }

        public void Subscribe()
        {
            messenger.Subscribe(this);
        }

        public void Unsubscribe()
        {
            messenger.Unsubscribe(this);
        }

        #endregion
    }
}
