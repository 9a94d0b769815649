/*
 * Holds the figures shown for one lap of an activity, and each setter raises a change notification
 * only when its value actually changes. Static factories create a lap with its number and fill it
 * from a dravivioActivityLap at one of three levels. The basic level copies name and duration;
 * route training adds power, speed and distance; interval training adds power, heart rate and
 * cadence. Number and Name both feed FullName, which is why their setters notify it as well.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;

namespace EvriNia.Training
{
    public class LapViewModel : PropertyChangedBase
    {
        private int _number;
        private string _name;
        private TimeSpan _duration;
        private float _avgPower;
        private float _avgHeartRate;
        private float _avgCadence;
        
        private float _avgSpeed;
        private float _distance;

        public LapViewModel()
        {
        }

        public LapViewModel(int number)
        {
            Number = number;
        }

        public int Number
        {
            get { return _number; }
            set
            {
                if (_number == value) return;
                _number = value;

                NotifyOfPropertyChange(nameof(Number));
                NotifyOfPropertyChange(nameof(FullName));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;

                NotifyOfPropertyChange(nameof(Name));
                NotifyOfPropertyChange(nameof(FullName));
            }
        }

        /// <summary>
        /// Derived display label: number 3 with no name gives "#3", and with the name "Sprint"
        /// gives "#3 - Sprint".
        /// </summary>
        [SuppressMessage("ReSharper", "NotResolvedInText")]
        public string FullName
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                    return string.Format("#{0}", Number);

                return string.Format("#{0} - {1}", Number, Name);
            }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    NotifyOfPropertyChange(nameof(Duration));
                }
            }
        }

        public float AvgPower
        {
            get { return _avgPower; }
            set
            {
                // Exact float comparison, so any difference in value, however small, raises a
                // notification.
                if (_avgPower != value)
                {
                    _avgPower = value;
                    NotifyOfPropertyChange(nameof(AvgPower));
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
                    _avgHeartRate = value;
                    NotifyOfPropertyChange(nameof(AvgHeartRate));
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
                    _avgCadence = value;
                    NotifyOfPropertyChange(nameof(AvgCadence));
                }
            }
        }

        public float AvgSpeed
        {
            get { return _avgSpeed; }
            set
            {
                if (_avgSpeed == value) return;
                _avgSpeed = value;

                NotifyOfPropertyChange(nameof(AvgSpeed));
            }
        }

        public float Distance
        {
            get { return _distance; }
            set
            {
                if (_distance == value) return;
                _distance = value;

                NotifyOfPropertyChange(nameof(Distance));
            }
        }

        /// <summary>
        /// The factories differ only in which SetData method fills the new instance. Number is set
        /// first, so FullName is already correct when the name arrives.
        /// </summary>
        public static LapViewModel CreateBasic(int number, dravivioActivityLap lap)
        {
            var instance = new LapViewModel(number);
            instance.SetDataBasic(lap);

            return instance;
        }

        public static LapViewModel CreateForIntervalTraining(int number, dravivioActivityLap lap)
        {
            var instance = new LapViewModel(number);
            instance.SetDataForIntervalTraining(lap);

            return instance;
        }

        public static LapViewModel CreateForRouteTraining(int number, dravivioActivityLap lap)
        {
            var instance = new LapViewModel(number);
            instance.SetDataForRouteTraining(lap);

            return instance;
        }
        
        /// <summary>
        /// Throws on a null lap. Both richer setters call this first, so a null lap fails here
        /// before lap.Statistic is touched. Duration is read as seconds, so 90 becomes 1:30.
        /// </summary>
        public void SetDataBasic(dravivioActivityLap lap)
        {
            if (lap == null)
                throw new ArgumentNullException(nameof(lap));
            
            Name = lap.Name;
            Duration = TimeSpan.FromSeconds(lap.Duration);
        }

        /// <summary>
        /// The speed average is multiplied by 3.6 and the distance is divided by 1000, so 10 and
        /// 5000 are shown as 36 and 5. Heart rate and cadence are left as they were.
        /// </summary>
        public void SetDataForRouteTraining(dravivioActivityLap lap)
        {
            SetDataBasic(lap);

            var attributes = lap.Statistic.AttributesStatistics;
            AvgPower = attributes.GetStatisticForAttribute(dravivioAttribute.Power).Average;
            AvgSpeed = attributes.GetStatisticForAttribute(dravivioAttribute.Speed).Average * 3.6f;
            Distance = (float)lap.Distance / 1000f;
        }
        
        /// <summary>
        /// AvgSpeed and Distance keep their current values; only the power, heart and cadence
        /// averages are copied from the lap statistics.
        /// </summary>
        public void SetDataForIntervalTraining(dravivioActivityLap lap)
        {
            SetDataBasic(lap);

            var attributes = lap.Statistic.AttributesStatistics;
            AvgPower = attributes.GetStatisticForAttribute(dravivioAttribute.Power).Average;
            AvgHeartRate = attributes.GetStatisticForAttribute(dravivioAttribute.Heart).Average;
            AvgCadence = attributes.GetStatisticForAttribute(dravivioAttribute.Cadence).Average;
        }
    }
}
