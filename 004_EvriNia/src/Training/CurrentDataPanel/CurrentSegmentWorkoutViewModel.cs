using System;
using Caliburn.Micro;

namespace EvriNia.Training.CurrentDataPanel
{
    /// <summary>
    /// The time left of the workout's segment being ridden and of the whole workout.
    /// </summary>
    public class CurrentSegmentWorkoutViewModel : PropertyChangedBase
    {
        private TimeSpan _segment;
        private TimeSpan _workout;

        /// <summary>
        /// Both values are only stored and announced. The caller must set them again as time runs;
        /// nothing here counts down.
        /// </summary>
        public TimeSpan Segment
        {
            get { return _segment; }
            set
            {
                _segment = value;
                NotifyOfPropertyChange();
            }
        }

        public TimeSpan Workout
        {
            get { return _workout; }
            set
            {
                _workout = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
