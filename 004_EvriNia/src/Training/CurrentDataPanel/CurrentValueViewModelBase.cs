using Caliburn.Micro;

namespace EvriNia.Training.CurrentDataPanel
{
    /// <summary>
    /// A value of the live data panel of a ride: its current value, and its maximum and average over the ride.
    /// </summary>
    public abstract class CurrentValueViewModelBase : PropertyChangedBase
    {
        private double _current;
        private double _max;
        private double _avg;

        public double Current
        {
            get { return _current; }
            // Current is written only through SetCurentValue. Max and Avg are set directly by the
            // owner from the activity's totals.
            private set
            {
                _current = value;
                NotifyOfPropertyChange();
            }
        }

        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                NotifyOfPropertyChange();
            }
        }

        public double Avg
        {
            get { return _avg; }
            set
            {
                _avg = value;
                NotifyOfPropertyChange();
            }
        }

        public void SetCurentValue(double value)
        {
            // The value is stored as given, valid or not; no check is made here.
            Current = value;
        }
    }
}
