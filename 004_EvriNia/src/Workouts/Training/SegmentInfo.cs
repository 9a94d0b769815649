/*
 * Holds one training segment's number, name, average power, cadence and heart rate, and elapsed
 * time for data binding. Every setter compares with the stored value first and raises a change
 * notification only on a real change. The numeric and time setters reject negative values with
 * ArgumentOutOfRangeException, which leaves the old value and listeners untouched. A float NaN is
 * never equal to itself and is not below zero, so it is accepted and notifies on every assignment.
 */
using System;
using Caliburn.Micro;
using System.Windows;

namespace EvriNia.Workouts.Training
{
    public class SegmentInfo : PropertyChangedBase
    {
        #region Variables

        private int _number;
        private string _name;
        private float _avgPower;
        private float _avgCadence;
        private float _avgHeartRate;
        private TimeSpan _elapsedTime;
        #endregion

        #region Properties

        public int Number
        {
            get { return _number; }
            set
            {

                if (_number != value)
                {
                    // The range check runs only after the equality test, so reassigning the
                    // current value never reaches it.
                    if (value < 0)
                        throw new ArgumentOutOfRangeException();

                    _number = value;
                    NotifyOfPropertyChange(() => Number);
                }
            }
        }
        /// <summary>
        /// Name has no validation; null and empty strings are stored and announced like any other
        /// change.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyOfPropertyChange(() => Name);
                }
            }
        }

        public float AvgPower
        {
            get { return _avgPower; }
            set
            {
                if (_avgPower != value)
                {
                    // Zero is allowed; only values below 0 throw. The same holds for cadence and
                    // heart rate.
                    if (value < 0)
                        throw new ArgumentOutOfRangeException();
                    _avgPower = value;
                    NotifyOfPropertyChange(() => AvgPower);
                }
            }
        }

        public float AvgCadence
        {
            get { return _avgCadence; }
            set
            {
                if (_avgCadence != value)
                {
                    if (value < 0)
                        throw new ArgumentOutOfRangeException();
                    _avgCadence = value;
                    NotifyOfPropertyChange(() => AvgCadence);
                }
            }
        }

        public float AvgHeartRate
        {
            get { return _avgHeartRate; }
            set
            {
                if (_avgHeartRate != value)
                {
                    if (value < 0)
                        throw new ArgumentOutOfRangeException();
                    _avgHeartRate = value;
                    NotifyOfPropertyChange(() => AvgHeartRate);
                }
            }

        }

        /// <summary>
        /// Negative spans, for example TimeSpan.FromSeconds(-1), throw; TimeSpan.Zero is accepted.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                if (_elapsedTime != value)
                {
                    if (value < TimeSpan.Zero)
                        throw new ArgumentOutOfRangeException();
                    _elapsedTime = value;
                    NotifyOfPropertyChange(() => ElapsedTime);
                }
            }
        }
        #endregion
    }
}
