using Caliburn.Micro;
using alroVel.Workout;

namespace EvriNia.Controls
{
    /// <summary>
    /// The load of a ride: the target the trainer is given, the rider's offset to it and what the rider rides,
    /// in the unit of the load's type (W, W/kg, % of FTP or % of slope).
    /// </summary>
    public class LoadControlViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Power by default, so the texts show watts.
        /// </summary>
        private dravivioWorkoutType _loadType = dravivioWorkoutType.Power;
        private double _yourLoad;
        private double _targetLoad;
        private float _targetOffset;
        private bool _compact;

        /// <param name="enabled">The rider can change the load here.</param>
        public LoadControlViewModel(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; private set; }

        public dravivioWorkoutType LoadType
        {
            get { return _loadType; }
            // Both texts use a format that depends on the type, so both are refreshed.
            set
            {
                _loadType = value;
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(nameof(TargetText));
                NotifyOfPropertyChange(nameof(YourText));
            }
        }

        /// <summary>What the rider rides.</summary>
        public double YourLoad
        {
            get { return _yourLoad; }
            set
            {
                // TargetText does not depend on this value, so only YourText is raised.
                _yourLoad = value;
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(nameof(YourText));
            }
        }

        /// <summary>The target without the rider's offset.</summary>
        public double TargetLoad
        {
            get { return _targetLoad; }
            set
            {
                _targetLoad = value;
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(nameof(TargetText));
            }
        }

        /// <summary>What the rider added to the target.</summary>
        public float TargetOffset
        {
            get { return _targetOffset; }
            set
            {
                // The shown target includes the offset, so TargetText is raised.
                _targetOffset = value;
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(nameof(TargetText));
            }
        }

        public bool Compact
        {
            get { return _compact; }
            set
            {
                _compact = value;
                NotifyOfPropertyChange();
            }
        }

        public string TargetText
        {
            // Target 200 with offset 5 gives "205 W". In W/kg, 3.0 with 0.5 gives "3.5 W/kg".
            // Numbers use the current culture's separator.
            get { return string.Format(GetLoadFormat(), TargetLoad + TargetOffset); }
        }

        public string YourText
        {
            get { return string.Format(GetLoadFormat(), YourLoad); }
        }

        /// <summary>
        /// W/kg and slope show one decimal, while FTP and watts show whole numbers. Power, and any
        /// type not listed, falls back to watts.
        /// </summary>
        public string GetLoadFormat()
        {
            switch (LoadType)
            {
                case dravivioWorkoutType.PowerWeight:
                    return "{0:0.0} W/kg";
                case dravivioWorkoutType.FTP:
                    return "{0:0} % FTP";
                case dravivioWorkoutType.Slope:
                    return "{0:0.0} %";
                default:
                    return "{0:0} W";
            }
        }
    }
}
