/*
 * Holds the ride's distance and work for the panel and raises a change notification on every set,
 * even when the value has not changed.
 */
using Caliburn.Micro;

namespace EvriNia.Training.CurrentDataPanel
{
    public class CurrentDistanceWorkViewModel : PropertyChangedBase
    {
        private double _distance;
        private double _work;

        /// <summary>The ridden distance in km.</summary>
        public double Distance
        {
            get { return _distance; }
            set
            {
                _distance = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>The work done in kJ.</summary>
        public double Work
        {
            get { return _work; }
            set
            {
                _work = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
