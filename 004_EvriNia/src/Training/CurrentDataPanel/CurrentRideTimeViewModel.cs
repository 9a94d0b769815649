/*
 * Holds the ride's elapsed time, TSS and IF for display. Each setter stores its value and raises a
 * change for that property so bound views refresh.
 */
using System;
using Caliburn.Micro;

namespace EvriNia.Training.CurrentDataPanel
{
    public class CurrentRideTimeViewModel : PropertyChangedBase
    {
        private TimeSpan _current;
        /// <summary>
        /// IntervalTrainingViewModelBase sets this to 0, as it does IF, while the activity has no
        /// statistic.
        /// </summary>
        private double _tss;
        private double _if;

        public TimeSpan Current
        {
            get { return _current; }
            set
            {
                _current = value;
                NotifyOfPropertyChange();
            }
        }

        public double TSS
        {
            get { return _tss; }
            set
            {
                _tss = value;
                NotifyOfPropertyChange();
            }
        }

        public double IF
        {
            get { return _if; }
            set
            {
                _if = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
