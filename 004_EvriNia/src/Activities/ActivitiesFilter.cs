/*
 * Extension methods that sort and filter activity list items and can be chained, for example
 * Select by type, then Limit by duration and distance, then Sort. Each returns either a deferred
 * LINQ query or the input itself. Each checks for a null sequence at the call rather than on
 * enumeration, because none of them is an iterator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Training;
using EvriNia.Routes;

namespace EvriNia.Activities
{
    public static class ActivitiesFilter
    {
        public static IEnumerable<dravivioActivityListItem> Sort(this IEnumerable<dravivioActivityListItem> activities, SortedBy sort)
        {
            if (activities == null)
                throw new ArgumentNullException(nameof(activities));

            // Date, Duration and TSS put the largest value first. TypeOfActivity sorts by
            // ascending type and lists each type's activities oldest first. An unknown value
            // throws.
            switch (sort)
            {
                case SortedBy.Date:
                    return activities.OrderByDescending(a => a.StartTime);

                case SortedBy.TypeOfActivity:
                    return activities.OrderBy(a => a.TrainingType).ThenBy(a => a.StartTime);

                case SortedBy.Duration:
                    return activities.OrderByDescending(a => a.DurationPrecise);

                case SortedBy.TSS:
                    // The TSS statistic is cast to double to serve as the ordering key.
                    return activities.OrderByDescending(a => (double)a.Activity.StatisticTSS);

                default:
                    throw new ArgumentOutOfRangeException("sort=" + sort);
            }

        }
        
        public static IEnumerable<dravivioActivityListItem> Limit(this IEnumerable<dravivioActivityListItem> activities, Duration duration)
        {
            if (activities == null)
                throw new ArgumentNullException(nameof(activities));

            // Buckets are half-open in minutes, so a boundary value falls into the higher bucket:
            // exactly 30 minutes matches One, not Half, and exactly 120 matches OverTwo.
            switch (duration)
            {
                case Duration.All:
                    return activities;

                case Duration.Half:
                    return activities.Where(a => a.DurationPrecise.TotalMinutes < 30);

                case Duration.One:
                    return activities.Where(a => a.DurationPrecise.TotalMinutes >= 30 && a.DurationPrecise.TotalMinutes < 60);

                case Duration.Two:
                    return activities.Where(a => a.DurationPrecise.TotalMinutes >= 60 && a.DurationPrecise.TotalMinutes < 120);

                case Duration.OverTwo:
                    return activities.Where(a => a.DurationPrecise.TotalMinutes >= 120);

                default:
                    // Unknown values throw NotImplementedException, unlike Sort, which throws
                    // ArgumentOutOfRangeException.
                    throw new NotImplementedException(nameof(duration));
            }
        }

        public static IEnumerable<dravivioActivityListItem> Limit(this IEnumerable<dravivioActivityListItem> activities, Distance distance)
        {
            if (activities == null)
                throw new ArgumentNullException(nameof(activities));

            // The same half-open scheme applies to the distance value: 10 falls into Twenty, 50
            // into SeventyFive and 100 into AboveHundred. The buckets don't overlap.
            switch (distance)
            {
                case Distance.All:
                    return activities;

                case Distance.Ten:
                    return activities.Where(a => (double)a.Distance < 10);

                case Distance.Twenty:
                    return activities.Where(a => (double)a.Distance >= 10 && (double)a.Distance < 20);

                case Distance.Thirty:
                    return activities.Where(a => (double)a.Distance >= 20 && (double)a.Distance < 30);

                case Distance.Fifty:
                    return activities.Where(a => (double)a.Distance >= 30 && (double)a.Distance < 50);

                case Distance.SeventyFive:
                    return activities.Where(a => (double)a.Distance >= 50 && (double)a.Distance < 75);

                case Distance.Hundred:
                    return activities.Where(a => (double)a.Distance >= 75 && (double)a.Distance < 100);

                case Distance.AboveHundred:
                    return activities.Where(a => (double)a.Distance >= 100);

                default:
                    throw new NotImplementedException(nameof(distance));
            }
        }

        /// <summary>
        /// Named like LINQ's Select but takes a training type, so it filters rather than projects.
        /// Any returns the sequence unchanged.
        /// </summary>
        public static IEnumerable<dravivioActivityListItem> Select(this IEnumerable<dravivioActivityListItem> activities, dravivioTrainingType trainingType)
        {
            if (activities == null)
                throw new ArgumentNullException(nameof(activities));

            if (trainingType == dravivioTrainingType.Any)
                return activities;

            return activities.Where(a => a.TrainingType == trainingType);
        }
    }
}
