using System;
using Caliburn.Micro;

namespace EvriNia.Training.CurrentDataPanel
{
    /// <summary>
    /// The time of the lap being ridden and of the one before.
    /// </summary>
    public class CurrentPreviousLapViewModel : PropertyChangedBase
    {
        private TimeSpan _current;
        private TimeSpan _previous;

        /// <summary>
        /// Both setters raise a change on every set, even for an equal value. The owner keeps the
        /// times current; this class only stores them.
        /// </summary>
        public TimeSpan Current
        {
            get { return _current; }
            set
            {
                _current = value;
                NotifyOfPropertyChange();
            }
        }

        public TimeSpan Previous
        {
            get { return _previous; }
            set
            {
                _previous = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
