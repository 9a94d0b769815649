using System.Collections.Generic;
using System.Linq;
using alroVel.Activity;
using alroVel.Workout;
using OxyPlot;
using EvriNia.Training;

namespace EvriNia.Controls
{
    /// <summary>
    /// The graph of an interval ride: the rider's power, heart rate and cadence, and a workout's target power.
    /// </summary>
    public class GraphViewModel : GraphViewModelBase
    {
        private readonly dravivioWorkout _workout;

        public GraphViewModel(dravivioActivity activity)
            : this(activity, null)
        {
        }

        public GraphViewModel(dravivioActivity activity, dravivioWorkout workout)
            : base(activity)
        {
            _workout = workout;
        }

        protected override double DefaultMaxPower
        {
            // The highest target power, or the base default when there is no target.
            get { return TargetData.Select(p => p.Y).DefaultIfEmpty(base.DefaultMaxPower).Max(); }
        }

        /// <summary>The workout's target power over time (none for a workout of slopes).</summary>
        public IEnumerable<DataPoint> TargetData
        {
            get
            {
                // No workout, or a workout of slopes, gives no points.
                if (_workout == null || _workout.Type == dravivioWorkoutType.Slope)
                    yield break;

                double time = 0;
                // Each segment gives two points at one power, at its start and its end, so the
                // line steps. Segments (60 s, 200) and (120 s, 250) give (0,200), (60,200),
                // (60,250), (180,250).
                foreach (dravivioWorkoutSegment segment in _workout.Segments)
                {
                    double power = GetPower(segment.Value);
                    yield return new DataPoint(time, power);
                    time += segment.Duration;
                    yield return new DataPoint(time, power);
                }
            }
        }

        /// <summary>
        /// W/kg is multiplied by the owner's weight: 3 at 70 kg gives 210 W. A percentage of FTP:
        /// 80 at 250 W gives 200 W. Anything else is taken as watts.
        /// </summary>
        private double GetPower(double value)
        {
            switch (_workout.Type)
            {
                case dravivioWorkoutType.PowerWeight:
                    return value * _activity.Owner.Weight;
                case dravivioWorkoutType.FTP:
                    return value * _ftpPower / 100;
                default:
                    return value;
            }
        }
    }
}
