/*
 * Carries the filter and sort choices published by WorkoutFilterViewModel; the values are fixed at
 * construction. All gives the unfiltered default: sort by name, every duration and TSS, any type,
 * rating 0.
 */
using alroVel.Category;
using alroVel.Workout;
using log4net;

namespace EvriNia.Workouts
{
    public class FilterWorkoutsMessage
    {
        public SortedBy SortedBy { get; private set; }
        public Duration Duration { get; private set; }
        public TSS TSS { get; private set; }
        public dravivioWorkoutType WorkoutType { get; private set; }
        public int Rating { get; private set; }
        public FilterWorkoutsMessage(SortedBy sort, Duration duration, TSS tss, dravivioWorkoutType type, int rating)
        {
            SortedBy = sort;
            Duration = duration;
            TSS = tss;
            WorkoutType = type;
            Rating = rating;
        }


        /// <summary>
        /// Returns a new instance on each read.
        /// </summary>
        public static FilterWorkoutsMessage All
        {
            get
            {
                return new FilterWorkoutsMessage(SortedBy.Name, Duration.All, TSS.All, dravivioWorkoutType.Any, 0);
            }
        }
    }
}
