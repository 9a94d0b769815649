/*
 * Turns a workout into a chart profile of bars laid end to end in time, where each bar's height
 * depends on the workout type. The constructor stores the user and the workout. The public Build
 * picks a private builder by type, and each builder calls the shared Build with an axis key, a
 * threshold and a function giving a segment's size. CreateFromActivity first turns an activity's
 * one supported timeseries into a workout, then returns a factory for the activity's owner.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using alroVel;
using alroVel.Workout;
using alroVel.User;
using alroVel.Activity;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Workout profile factory.
    /// </summary>
    public class ProfileFactory
    {
        #region Constants
        /// <summary>
        /// Threshold used for slope profiles, where the power profiles use the user's FTP instead.
        /// </summary>
        private const double ThresholdSlope = 8d;
        #endregion

        #region Fields
        private readonly dravivioUser _user;
        private readonly dravivioWorkout _workout;
        #endregion

        #region Initialization
        public ProfileFactory(dravivioUser user, dravivioWorkout workout)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (workout == null)
                throw new ArgumentNullException("workout");

            _user = user;
            _workout = workout;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Segments with no positive duration are skipped, and each remaining one starts where the
        /// previous ended. For example, durations 60s and 120s with sizes 100 and 200 give bars at
        /// 0s and 60s, a total of 180s and a maximum of 200. The maximum starts at 0, so it stays 0
        /// if every size is negative.
        /// </summary>
        private Profile Build(string axisKey, double thresholdSize, Func<dravivioWorkoutSegment, double> getSize)
        {
            if (getSize == null)
                throw new ArgumentNullException("getSize");

            var segments = _workout.Segments.Where(a => a.DurationTS > TimeSpan.Zero).ToArray();
            var maxSize = 0d;
            var currentTime = TimeSpan.Zero;
            var profileValues = new ProfileValue[segments.Length];

            for (var i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                var duration = segment.DurationTS;
                var size = getSize(segment);

                if (maxSize < size)
                    maxSize = size;

                profileValues[i] = new ProfileValue(currentTime, duration, size);
                currentTime += duration;
            }

            // No segment had a positive duration, so an empty profile with only the type and axis
            // key is returned.
            if (currentTime == TimeSpan.Zero)
                return new Profile(_workout.Type, axisKey);

            return new Profile(_workout.Type, axisKey, thresholdSize, maxSize, currentTime, profileValues);
        }

        private Profile BuildByPower()
        {
            return Build("power", _user.FTP, a => a.Value);
        }

        private Profile BuildByWeight()
        {
            // Without a weight no size can be computed, so an empty Power profile is returned.
            if (_user.Weight == 0d)
                return new Profile(dravivioWorkoutType.Power, "power");

            // The segment value is scaled by weight, so 3 with a weight of 70 gives 210.
            return Build("power", _user.FTP, a => _user.Weight * a.Value);
        }

        private Profile BuildByFTP()
        {
            if (_user.FTP == 0d)
                return new Profile(dravivioWorkoutType.FTP, "power");

            // The segment value is a percentage of FTP, so 75 with an FTP of 200 gives 150.
            return Build("power", _user.FTP, a => _user.FTP * (a.Value / 100d));
        }

        private Profile BuildBySlope()
        {
            return Build("slope", ThresholdSlope, a => a.Value);
        }

        public Profile Build()
        {
            switch (_workout.Type)
            {
                case dravivioWorkoutType.Free:
                    return BuildByPower();
                case dravivioWorkoutType.Power:
                    return BuildByWeight();
                case dravivioWorkoutType.FTP:
                    return BuildByFTP();
                case dravivioWorkoutType.Slope:
                    return BuildBySlope();
                default:
                    // Any workout type without a builder throws.
                    throw new NotImplementedException(_workout.Type.ToString());
            }
        }
        #endregion

        #region Activity methods
        /// <summary>
        /// Lists exactly the attributes that GetWorkoutType can map.
        /// </summary>
        private static bool IsSupported(dravivioActivityTimeseries timeseries)
        {
            switch (timeseries.Attribute)
            {
                case dravivioAttribute.Power:
                case dravivioAttribute.PowerKg:
                case dravivioAttribute.PowerFTP:
                case dravivioAttribute.Slope:
                    return true;
                default:
                    return false;
            }
        }

        private static dravivioWorkoutType GetWorkoutType(dravivioAttribute attribute)
        {
            switch (attribute)
            {
                case dravivioAttribute.Power:
                    return dravivioWorkoutType.Free;
                case dravivioAttribute.PowerKg:
                    return dravivioWorkoutType.Power;
                case dravivioAttribute.PowerFTP:
                    return dravivioWorkoutType.FTP;
                case dravivioAttribute.Slope:
                    return dravivioWorkoutType.Slope;
                default:
                    throw new NotImplementedException(attribute.ToString());
            }
        }

        private static dravivioWorkoutSegment CreateSegment(float duration, float value)
        {
            return new dravivioWorkoutSegment { Duration = duration, Value = value };
        }

        public static ProfileFactory CreateFromActivity(dravivioActivity activity)
        {
            if (activity == null)
                throw new ArgumentNullException("activity");

            // SingleOrDefault throws InvalidOperationException if the activity has more than one
            // supported series.
            var timeseries = activity.Timeseries.SingleOrDefault(IsSupported);
            if (timeseries == null)
                return null;

            // Interval is read as milliseconds per sample, so 1000 gives 1 second per sample.
            var duration = (float) TimeSpan.FromMilliseconds(timeseries.Interval).TotalSeconds;
            var segments = new List<dravivioWorkoutSegment>();
            dravivioWorkoutSegment lastSegment = null;
            var totalDuration = 0f;

            // Values are walked from last to first, so segments come out in reverse sample order.
            // A run of exactly equal values becomes one segment: the previous segment is replaced
            // by one whose duration is longer by one sample. For example, samples 5, 5, 7 give
            // segments (1s, 7) and (2s, 5).
            foreach (var value in Enumerable.Reverse(timeseries.Values))
            {
                if (lastSegment == null || lastSegment.Value != value)
                {
                    lastSegment = CreateSegment(duration, value);
                }
                else
                {
                    lastSegment = CreateSegment(lastSegment.Duration + duration, value);
                    segments.RemoveAt(segments.Count - 1);
                }

                segments.Add(lastSegment);
                // Grows by one sample per value whether or not it merged, so it ends as sample
                // count times interval.
                totalDuration += duration;
            }

            var workout = new dravivioWorkout { Duration = totalDuration, Type = GetWorkoutType(timeseries.Attribute) };
            workout.Segments.AddRange(segments);

            // The activity's owner becomes the user, and the constructor throws if Owner is null.
            return new ProfileFactory(activity.Owner, workout);
        }
        #endregion
    }
}
