/*
 * Defines the message types used by the activity detail view models. RequestContentMessage names
 * the content a view model asks for, and the Set...Message types carry the data back. Each type
 * sets its properties only in its constructor.
 */
using alroVel.Activity;
using alroVel.Activity.Statistic;
using alroVel.Route;
using alroVel.Training;
using alroVel.Workout;
using System;

namespace EvriNia.Activities.Detail
{
    /// <summary>
    /// A null activity is rejected up front, so handlers such as the graph page can read Activity
    /// without a null check.
    /// </summary>
    public class SetActivityMessage
    {
        private readonly dravivioActivity _activity;
        public dravivioActivity Activity
        {
            get { return _activity; }
        }

        public SetActivityMessage(dravivioActivity activity)
        {
            if (activity == null)
                throw new ArgumentNullException("activity");

            _activity = activity;
        }
    }

    /// <summary>
    /// Unlike SetActivityMessage, this accepts a null activity, even though PeakSurgesViewModel
    /// reads Activity.Statistic directly.
    /// </summary>
    public class SetPeakSurgesMessage
    {
        public dravivioActivity Activity { get; private set; }

        public SetPeakSurgesMessage(dravivioActivity activity)
        {
            this.Activity = activity;
        }
    }

    /// <summary>
    /// Holds the heart-rate and power zone statistics plus the laps array as given; the array is
    /// stored by reference.
    /// </summary>
    public class SetZonesLapsMessage
    {
        public dravivioActivityZoneStatistic HeartRateZoneStatistic { get; private set; }
        public dravivioActivityZoneStatistic PowerZoneStatistic { get; private set; }
        public dravivioActivityLap[] Laps { get; private set; }

        public SetZonesLapsMessage(dravivioActivityZoneStatistic hr, dravivioActivityZoneStatistic pwr, dravivioActivityLap[] laps)
        {
            this.HeartRateZoneStatistic = hr;
            this.PowerZoneStatistic = pwr;
            this.Laps = laps;
        }
    }

    /// <summary>
    /// Name selects the content being asked for; the view models here send "graph", "peak", "power"
    /// and "rating".
    /// </summary>
    public class RequestContentMessage
    {
        public string Name { get; private set; }

        public RequestContentMessage(string name)
        {
            this.Name = name;
        }
    }

    public class SetPowerWorkMessage
    {
        public float AveragePower { get; private set; }
        public float MaximumPower { get; private set; }
        public double NormalizedPower { get; private set; }
        /// <summary>
        /// PowerWorkViewModel divides by UserWeight to get watts per kilogram.
        /// </summary>
        public float UserWeight { get; private set; }
        public TimeSpan ZeroWattsTime { get; private set; }
        public float ZeroWattsPercent { get; private set; }
        public double Work { get; private set; }
        public double IF { get; private set; }
        public double TSS { get; private set; }

        /// <summary>
        /// Parameters map one-to-one, in order, onto the properties. Several float and double
        /// arguments sit next to each other, so callers must keep the order.
        /// </summary>
        public SetPowerWorkMessage(float avgPower, float maxPower, double normPower, float userWeight, TimeSpan zeroWtime,
            float zeroWpercent, double work, double iF, double tss)
        {
            this.AveragePower = avgPower;
            this.MaximumPower = maxPower;
            this.NormalizedPower = normPower;

            this.UserWeight = userWeight;

            this.ZeroWattsTime = zeroWtime;
            this.ZeroWattsPercent = zeroWpercent;

            this.Work = work;

            this.IF = iF;
            this.TSS = tss;
        }
    }

    public class SetSummaryMessage
    {
        public string Date { get; private set; }
        public string Time { get; private set; }
        public TimeSpan Duration { get; private set; }
        public float Distance { get; private set; }
        public float Work { get; private set; }
        public float AveragePower { get; private set; }
        public float AverageCadence { get; private set; }
        public float AverageSpeed { get; private set; }
        public float AverageHeartRate { get; private set; }

        /// <summary>
        /// Stored as a plain object with no type checks; the receiver decides how to use it.
        /// </summary>
        public object ViewExtension { get; private set; }

        public SetSummaryMessage(string date, string time, TimeSpan duration, float distance, float work, float avgPower,
            float avgCadence, float avgSpeed, float avgHeartRate, object viewExtension)
        {
            this.Date = date;
            this.Time = time;
            this.Duration = duration;
            this.Distance = distance;

            this.Work = work;
            this.AveragePower = avgPower;
            this.AverageCadence = avgCadence;
            this.AverageSpeed = avgSpeed;
            this.AverageHeartRate = avgHeartRate;

            this.ViewExtension = viewExtension;
        }
    }
}
