/*
 * Immutable description of a workout's visual profile. It holds the workout type, the key of the
 * axis it is plotted against, a threshold and maximum bar size, the total duration, and the
 * ProfileValue bars. The full constructor checks only the axis key and the duration. The short
 * constructor makes an empty profile.
 */
using System;
using alroVel.Workout;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Workout visual profile.
    /// </summary>
    public class Profile
    {
        #region Fields
        private readonly dravivioWorkoutType _workoutType;
        private readonly string _axisKey;
        private readonly double _thresholdSize;
        private readonly double _maxSize;
        private readonly TimeSpan _duration;
        private readonly ProfileValue[] _data;
        #endregion

        #region Properties
        public dravivioWorkoutType WorkoutType
        {
            get { return _workoutType; }
        }

        public string AxisKey
        {
            get { return _axisKey; }
        }

        public double ThresholdSize
        {
            get { return _thresholdSize; }
        }

        public double MaxSize
        {
            get { return _maxSize; }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
        }

        public ProfileValue[] Data
        {
            get { return _data; }
        }
        #endregion

        #region Initialization
        public Profile(dravivioWorkoutType workoutType, string axisKey, double thresholdSize, double maxSize, TimeSpan duration, ProfileValue[] data)
        {
            if (axisKey == null)
                throw new ArgumentNullException("axisKey");
            // Duration must be positive. The data array is not checked and may be null.
            if (duration <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("duration");

            _workoutType = workoutType;
            _axisKey = axisKey;
            _thresholdSize = thresholdSize;
            _maxSize = maxSize;
            _duration = duration;
            _data = data;
        }

        /// <summary>
        /// Empty profile: zero threshold and maximum, TimeSpan.MaxValue duration and null Data.
        /// ProfileFactory returns this when the user value a workout type needs is zero, so readers
        /// of Data must allow for null.
        /// </summary>
        public Profile(dravivioWorkoutType workoutType, string axisKey) : this(workoutType, axisKey, 0d, 0d, TimeSpan.MaxValue, null)
        {
        }
        #endregion
    }
}
