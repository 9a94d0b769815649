/*
 * Display wrapper for one activity info. Distance, speed, heart rate and power are converted once
 * in the constructor and kept. Name, training type, start time and duration read through to the
 * wrapped info on each access.
 */
using alroVel.Activity;
using alroVel.Training;
using System;

namespace EvriNia.Activities
{
    public class dravivioActivityListItem
    {
        public dravivioActivityListItem(dravivioActivityInfo activity)
        {
            Activity = activity;
            // Divides by 1000, for example 25300 becomes 25.3.
            Distance = activity.Distance / 1000.0f;
            // The cast drops the fraction, so an average of 142.8 shows as 142; power is handled
            // the same way.
            AverageHeartRate = (int)activity.StatisticAverageHeartRate;
            AveragePower = (int)activity.StatisticAveragePower;
            // Multiplies by 3.6, the factor from metres per second to kilometres per hour, for
            // example 8.5 becomes 30.6.
            AverageSpeed = (float)activity.StatisticAverageSpeed * 3.6f;
        }

        public dravivioActivityInfo Activity { get; private set; }
        
        public string Name
        {
            get
            {
                return Activity.ActivityName;
            }
        }

        public TimeSpan DurationPrecise
        {
            get
            {
                // Interprets the stored value as seconds, for example 3725.5 becomes 1:02:05.5.
                return TimeSpan.FromSeconds(Activity.DurationPrecise);
            }
        }

        public float Distance { get; private set; }

        public float AverageSpeed { get; private set; }

        public int AverageHeartRate { get; private set; }

        public int AveragePower { get; private set; }

        public dravivioTrainingType TrainingType
        {
            get
            {
                return Activity.TrainingType;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return Activity.StartTime;
            }
        }
    }
}
