/*
 * Records a locally measured rider's samples as one time series per sample type, keyed by the
 * training timer's total time. From these it derives averages, extremes, normalized power,
 * intensity, stress score, work, laps and per-second activity samples. Initialize must run before
 * any other call, because it creates the collections every method reads. LateUpdate adds distance
 * and speed samples at most once per second of total time, and books the frame's running-time
 * delta into the power and heart-rate zones. Averages and integrals count only the running periods
 * the timer reports, and whole-session averages and extremes are cached per type and extended as
 * samples arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Messaging.Data;
using UnityEngine;

public abstract class RealRider : Rider
{
    public delegate void PedalingChangedEvent(PedalingChange change);

    /// <summary>
    /// Seconds of training total time between the automatic distance and speed samples added in
    /// LateUpdate.
    /// </summary>
    private const float MinAddCalculatedSamplesInterval = 1f;
    /// <summary>
    /// Below this speed, zero power counts as not pedaling while the training runs; dividing by 3.6
    /// converts it to about 0.83 m/s.
    /// </summary>
    private const float AutoPauseSpeedKmph = 3f;
    /// <summary>
    /// Length, in seconds of elapsed running time, of the rolling power average whose fourth power
    /// feeds normalized power.
    /// </summary>
    private const double NormalizedPowerWindow = 30;

    private PedalingChecker pedalingChecker = new PedalingChecker();

    /// <summary>
    /// Raw samples per type, where X is the timer's total time at the sample timestamp and Y is the
    /// value.
    /// </summary>
    protected Dictionary<SampleType, LinearSpline> allSamples;
    /// <summary>
    /// Per-second resampled values built by UpdateActivitySamples.
    /// </summary>
    protected Dictionary<SampleType, ActivitySamples> allActivitySamples;
    /// <summary>
    /// Cache per type of {integral, interval, last X integrated}, extended by the whole-session
    /// GetAverageValue.
    /// </summary>
    protected Dictionary<SampleType, double[]> averageValues;
    /// <summary>
    /// Cache per type of {min, max, last X checked}, extended by the whole-session
    /// GetExtremeValues.
    /// </summary>
    protected Dictionary<SampleType, double[]> extremeValues;

    private double lastAddCalculatedSamplesTotalTime = 0.0;
    /// <summary>
    /// Total time at each whole second of elapsed running time: entry i maps second i to total
    /// time, and the list only grows.
    /// </summary>
    private List<double> activitySamplesTotalTimes;

    // Warmup / Cooldown
    public string WarmupFilePath { get; private set; }
    public string CooldownFilePath { get; private set; }
    public string MainTrainingFilePath { get; private set; }

    public List<Lap> Laps { get; private set; }
    /// <summary>
    /// NormalizedPower samples hold the fourth power of 30 s rolling averages, so the fourth root
    /// of their time average gives normalized power; rolling averages of a constant 200 W store
    /// 1.6e9 and come back as 200.
    /// </summary>
    public double NormalizedPower
    {
        get
        {
            double avgPowerToTheFourth = GetAverageValue(SampleType.NormalizedPower);
            if (double.IsNaN(avgPowerToTheFourth))
                return double.NaN;
            return Math.Pow(avgPowerToTheFourth, 1.0 / 4);
        }
    }
    /// <summary>
    /// Running hours times 100 times IF squared: one hour at IF 0.8 gives 1 × 100 × 0.64 = 64. The
    /// result is NaN whenever IF is NaN.
    /// </summary>
    public double TrainingStressScore    // in percent
    {
        get
        {
            double intesityFactor = IntesityFactor;
            if (double.IsNaN(intesityFactor))
                return double.NaN;
            return Training.RunningTime / 3600 * 100 * intesityFactor * intesityFactor;
        }
    }
    /// <summary>
    /// NaN when FTP is 0 or when there are not yet enough NormalizedPower samples to average, so
    /// callers must expect NaN early in a session.
    /// </summary>
    public double IntesityFactor
    {
        get
        {
            // IF = NP / FTP
            if (this.FTP == 0f)
                return double.NaN;
            double np = NormalizedPower;
            if (double.IsNaN(np))
                return double.NaN;
            return np / this.FTP;
        }
    }
    /// <summary>
    /// Joules as the average power over running periods times running seconds; 200 W for 3600 s
    /// gives 720000 J.
    /// </summary>
    public double Work  // in J
    {
        get
        {
            double avgPower = GetAverageValue(SampleType.Power);
            if (double.IsNaN(avgPower))
                return double.NaN;
            return avgPower * Training.RunningTime;
        }
    }

    //! constructor
    protected RealRider(int userID)
        : base(userID)
    {
    }
    protected RealRider(AddRiderData data)
        : base (data)
    {
        this.WarmupFilePath = data.warmupFilePath;
        this.CooldownFilePath = data.cooldownFilePath;
        this.MainTrainingFilePath = data.mainTrainingFilePath;
    }

    public event PedalingChangedEvent OnPedalingChanged;

    /// <summary>
    /// Replaces every collection, so calling it again discards all recorded samples, caches,
    /// activity samples and laps.
    /// </summary>
    public override void Initialize(Training training)
    {
        base.Initialize(training);
        allSamples = new Dictionary<SampleType, LinearSpline>();
        allActivitySamples = new Dictionary<SampleType, ActivitySamples>();
        averageValues = new Dictionary<SampleType, double[]>();
        extremeValues = new Dictionary<SampleType, double[]>();
        activitySamplesTotalTimes = new List<double>();
        Laps = new List<Lap>();
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        // Throttles calculated samples to one per second of total time; the first one comes once
        // total time reaches 1 s.
        if (Training.TotalTime - lastAddCalculatedSamplesTotalTime >= MinAddCalculatedSamplesInterval)
        {
            AddCalculatedSamples(VTTimestamp.Now);
            lastAddCalculatedSamplesTotalTime = Training.TotalTime;
        }

        // Zone time uses the running-time delta set by the base LateUpdate, and stale readings
        // (valid false) are skipped.
        if (PowerZones != null)
        {
            bool valid;
            double power = GetCurrentValue(SampleType.Power, out valid);
            if (valid)
            {
                int zone = PowerZones.Zone(power);
                PowerZones.AddTimeToZone(zone, deltaLateUpdateRunningTime);
            }
        }
        if (HeartRateZones != null)
        {
            bool valid;
            double heartRate = GetCurrentValue(SampleType.HeartRate, out valid);
            if (valid)
            {
                int zone = HeartRateZones.Zone(heartRate);
                HeartRateZones.AddTimeToZone(zone, deltaLateUpdateRunningTime);
            }
        }
    }

    /// <summary>
    /// Distance and Speed samples share one timestamp; subclasses extend this to record more values
    /// on the same tick.
    /// </summary>
    protected virtual void AddCalculatedSamples(double timestamp)
    {
        AddSample(new Sample(SampleType.Distance, this.Distance, timestamp));
        AddSample(new Sample(SampleType.Speed, this.Speed, timestamp));
    }

    public override void OnTrainingStateChanged()
    {
        base.OnTrainingStateChanged();
        // Adds a distance and speed point at the moment of each training state change.
        AddCalculatedSamples(VTTimestamp.Now);
    }

    //! samples
    public void AddSample(Sample sample)
    {
        // Creates a spline for the type on its first sample; each point is keyed by the total time
        // at the sample's timestamp.
        if (!allSamples.ContainsKey(sample.type))
        {
            allSamples.Add(sample.type, new LinearSpline());
        }
        LinearSpline list = allSamples[sample.type];
        double total = Training.Timer.TotalAtTimestamp(sample.timestamp);
        list.AddPoint(total, sample.value);

        if (sample.type == SampleType.Power)
        {
            // No NormalizedPower sample is added until 30 s of elapsed running time have passed.
            double elapsed = Training.Timer.ElapsedAtTotal(total);
            if (elapsed < NormalizedPowerWindow)
                return;
            // The window is the last 30 s of elapsed time mapped back to total time, and the
            // ranged average integrates only running periods inside it.
            double lastPowerFrom = Training.Timer.TotalAtElapsed(elapsed - NormalizedPowerWindow);
            double lastPowerTo = total;
            // Holds the plain window average power; raising it to the fourth power gives the
            // stored value.
            double avgPowerToTheFourth = GetAverageValue(SampleType.Power, lastPowerFrom, lastPowerTo);
            if (double.IsNaN(avgPowerToTheFourth))
                return;
            double powerToTheFourth = Math.Pow(avgPowerToTheFourth, 4.0);
            // The recursive call stores the value under NormalizedPower, which does not re-enter
            // this Power branch.
            AddSample(new Sample(SampleType.NormalizedPower, powerToTheFourth, sample.timestamp));
        }
    }

    /// <summary>
    /// Decides pedaling from power, also counting zero power as pedaling while running above the
    /// auto-pause speed. Any change reported by the pedaling checker is forwarded to
    /// OnPedalingChanged subscribers.
    /// </summary>
    public void CheckPedaling(double power)
    {
        bool pedaling = false;
        // A power of exactly double.MinValue counts as no reading and leaves pedaling false.
        if (power > double.MinValue)
        {
            pedaling = power > 0d;
            if (!pedaling && Training.IsRunning)
            {
                // auto pause based on 0 power and speed
                bool valid;
                double speed = GetCurrentValue(SampleType.Speed, out valid);
                if (valid && speed > AutoPauseSpeedKmph / 3.6f)
                    pedaling = true;
            }
        }

        // Pedaling is checked against wall-clock time and not pedaling against training total
        // time; a null result means there is no change to report.
        PedalingChange change = pedaling
            ? pedalingChecker.CheckPedaling(DateTime.Now)
            : pedalingChecker.CheckNotPedaling(Training.TotalTime);
        if (change == null)
            return;
        if (OnPedalingChanged == null)
            return;
        OnPedalingChanged(change);
    }

    /// <summary>
    /// Distance always comes from the live property. Other types return the last sample, flagged
    /// valid only if it is younger than the type's valid interval; a sample 3 s old with a 2 s
    /// interval is returned but flagged invalid.
    /// </summary>
    public override double GetCurrentValue(SampleType sampleType, out bool valid)
    {
        if (sampleType == SampleType.Distance)
        {
            valid = true;
            return Distance;
        }
        LinearSpline list = GetSamples(sampleType);
        if (list != null && list.Count > 0)
        {
            double total = Training.TotalTime;
            double intervalAfterLast = total - list.LastX;
            double sampleValidInterval = ActivitySamples.GetCurrentSampleValidInterval(sampleType);
            valid = intervalAfterLast < sampleValidInterval;
            return list.LastY;
        }
        valid = false;
        return double.NaN;
    }

    /// <summary>
    /// Divides the integral by the running interval actually covered between two total times,
    /// giving NaN when no interval is covered.
    /// </summary>
    public double GetAverageValue(SampleType sampleType, double total1, double total2)
    {
        double interval;
        double integrated = Integrate(sampleType, total1, total2, out interval);
        return interval != 0d ? integrated / interval : double.NaN;
    }

    // calculates average value since start
    public double GetAverageValue(SampleType sampleType)
    {
        // Needs two samples to integrate. The cached integral and interval are extended only over
        // the stretch after the cached X; a cache of 6000 over 30 s plus 1000 over 5 s gives 7000
        // / 35 = 200.
        LinearSpline points = GetSamples(sampleType);
        if (points == null || points.Count < 2)
            return double.NaN;
        double lastTimestamp = points.LastX;
        double[] values;
        if (averageValues.TryGetValue(sampleType, out values))
        {
            double integral = values[0];
            double interval = values[1];
            double timestamp = values[2];
            if (lastTimestamp > timestamp)
            {
                double deltaInterval;
                double deltaIntegral = Integrate(sampleType, timestamp, lastTimestamp, out deltaInterval);
                // If the new stretch covers no interval, the cache is left untouched and the
                // previous average is returned.
                if (deltaInterval == 0d)
                    return integral / interval;
                double newIntegral = integral + deltaIntegral;
                double newInterval = interval + deltaInterval;
                values[0] = newIntegral;
                values[1] = newInterval;
                values[2] = lastTimestamp;
                return newIntegral / newInterval;
            }
            return integral / interval;
        }
        else
        {
            double interval;
            double integral = Integrate(sampleType, 0d, lastTimestamp, out interval);
            // The cache is created only once a nonzero interval exists, so a cached interval of
            // zero is never divided by.
            if (interval != 0d)
            {
                averageValues.Add(sampleType, new double[] { integral, interval, lastTimestamp });
                return integral / interval;
            }
            return double.NaN;
        }
    }

    /// <summary>
    /// The timer returns a flat list of start/end pairs of running periods within the range, so the
    /// loop steps by two and sums each period's spline integral and covered interval.
    /// </summary>
    private double Integrate(SampleType sampleType, double total1, double total2, out double interval)
    {
        interval = 0d;
        LinearSpline points = GetSamples(sampleType);
        if (points == null || points.Count < 2)
            return 0d;
        List<double> intervals = Training.Timer.RunningTimes(total1, total2);
        if (intervals.Count == 0)
            return 0d;
        double intervalAfterLast = ActivitySamples.GetCurrentSampleValidInterval(sampleType);
        double integral = 0d;
        for (int i = 0; i < intervals.Count; i += 2)
        {
            double start = intervals[i];
            double end = intervals[i + 1];
            double deltaInterval;
            double deltaIntegral = points.Integrate(start, end, intervalAfterLast, out deltaInterval);
            integral += deltaIntegral;
            interval += deltaInterval;
        }
        return integral;
    }

    /// <summary>
    /// Returns false with NaN when there are no samples or no running time in the range; otherwise
    /// folds each running period's extrema together.
    /// </summary>
    public bool GetExtremeValues(SampleType sampleType, double total1, double total2, out double min, out double max)
    {
        LinearSpline points = GetSamples(sampleType);
        if (points == null || points.Count == 0)
        {
            max = min = double.NaN;
            return false;
        }
        List<double> intervals = Training.Timer.RunningTimes(total1, total2);
        if (intervals.Count == 0)
        {
            max = min = double.NaN;
            return false;
        }

        // Starts at opposite extremes so the first period's values replace them.
        min = double.MaxValue;
        max = double.MinValue;
        for (int i = 0; i < intervals.Count; i += 2)
        {
            double start = intervals[i];
            double end = intervals[i + 1];
            double deltaMin, deltaMax;
            points.Extrema(start, end, out deltaMin, out deltaMax);
            min = Math.Min(deltaMin, min);
            max = Math.Max(deltaMax, max);
        }
        return true;
    }

    /// <summary>
    /// Session-wide extremes, cached per type like the averages. Unlike the ranged overload, it
    /// scans the spline directly from total time 0 without splitting it into running periods.
    /// </summary>
    public bool GetExtremeValues(SampleType sampleType, out double min, out double max)
    {
        LinearSpline points = GetSamples(sampleType);
        if (points == null || points.Count == 0)
        {
            min = max = double.NaN;
            return false;
        }
        double lastTimestamp = points.LastX;
        double[] values;
        if (extremeValues.TryGetValue(sampleType, out values))
        {
            double tempMin = values[0];
            double tempMax = values[1];
            double timestamp = values[2];
            if (lastTimestamp > timestamp)
            {
                double deltaMin, deltaMax;
                // Only a successful scan of the new stretch updates the cache; otherwise the
                // cached values are returned unchanged.
                if (points.Extrema(timestamp, lastTimestamp, out deltaMin, out deltaMax))
                {
                    min = Math.Min(tempMin, deltaMin);
                    max = Math.Max(tempMax, deltaMax);
                    values[0] = min;
                    values[1] = max;
                    values[2] = lastTimestamp;
                }
                else
                {
                    min = tempMin;
                    max = tempMax;
                }
            }
            else
            {
                min = tempMin;
                max = tempMax;
            }
            return true;
        }

        if (points.Extrema(0d, lastTimestamp, out min, out max))
        {
            extremeValues.Add(sampleType, new double[] { min, max, lastTimestamp });
            return true;
        }
        return false;
    }

    public LinearSpline GetSamples(SampleType sampleType)
    {
        LinearSpline points;
        return allSamples.TryGetValue(sampleType, out points)
            ? points
            : null;
    }

    /// <summary>
    /// Returns the live dictionary, so changes made by callers affect the recorded samples.
    /// </summary>
    public Dictionary<SampleType, LinearSpline> GetAllSamples()
    {
        return allSamples;
    }

    public Dictionary<SampleType, ActivitySamples> GetAllActivitySamples()
    {
        return allActivitySamples;
    }

    /// <summary>
    /// Resamples every type except NormalizedPower to one value per whole second of running time,
    /// appending only the seconds not yet stored. With appendInvalid false, a type waits until its
    /// samples reach the next second and stops at the end of its data. With true, seconds past the
    /// data are filled within 1.5 s of it or marked invalid.
    /// </summary>
    public void UpdateActivitySamples(bool appendInvalid)
    {
        if (Training == null)
            return;
        // Truncates running time, so 125.7 s yields 125 seconds, numbered 0 to 124.
        int activitySampleCount = (int) Training.RunningTime;
         
        // Extends the second-to-total-time table only from its current length, so earlier entries
        // are never recomputed.
        Training.Timer.PerformQuery(() =>
        {
            for (int i = activitySamplesTotalTimes.Count; i < activitySampleCount; ++i)
            {
                double timestamp = Training.Timer.TotalAtElapsed(i);
                activitySamplesTotalTimes.Add(timestamp);
            }
        });
        foreach (SampleType sampleType in allSamples.Keys)
        {
            if (sampleType == SampleType.NormalizedPower)
                continue;
            if (!allActivitySamples.ContainsKey(sampleType))
                allActivitySamples[sampleType] = new ActivitySamples();
            ActivitySamples activitySamples = allActivitySamples[sampleType];
            if (activitySamples.Count >= activitySampleCount)
                continue;
            LinearSpline points = allSamples[sampleType];
            if (points.Count == 0)
                continue;
            if (!appendInvalid)
            {
                // Skips types whose last sample lies before the next second to add, so they are
                // not filled ahead of their data.
                if (activitySamplesTotalTimes[activitySamples.Count] > points.LastX)
                    continue;
            }
            double sampleValidInterval = ActivitySamples.GetSamplesGapValidInterval(sampleType);
            int decimalPlaces = ActivitySamples.GetSampleDecimalPlaces(sampleType);
            // Rounding step from the type's decimal places; 2 places give 0.01.
            double tolerance = Math.Pow(10, -decimalPlaces);
            // Starting point of a forward walk; the index only increases because the seconds to
            // add are increasing.
            int index = points.Index(activitySamplesTotalTimes[activitySamples.Count]);
            for (int i = activitySamples.Count; i < activitySampleCount; ++i)
            {
                double timeToAdd = activitySamplesTotalTimes[i];
                for (; index < points.Count && points.XAt(index) < timeToAdd; ++index)
                {
                }
                double interval;
                double value;
                // Before the first sample the interval is zero or negative, and the first value is
                // used.
                if (index == 0)
                {
                    interval = timeToAdd - points.FirstX;
                    value = points.FirstY;
                }
                else if (index == points.Count)
                {
                    if (!appendInvalid)
                        break;
                    // After the last sample the interval is negative, so it passes the check only
                    // up to 1.5 s beyond the data.
                    interval = points.LastX - timeToAdd;
                    value = points.LastY;
                }
                else
                {
                    // Between samples the value is interpolated, and the gap between the two
                    // neighbours decides validity; neighbours 0.5 s apart give an interval of 0.5.
                    interval = points.XAt(index) - points.XAt(index - 1);
                    value = VTMath.Lerp(points.XAt(index - 1), points.YAt(index - 1), points.XAt(index), points.YAt(index), timeToAdd);
                }

                // Accepts up to 1.5 s of extrapolation at either end and gaps shorter than the
                // type's limit. Anything else stores an invalid marker, so positions stay one per
                // second.
                if (interval > -1.5 && interval < sampleValidInterval)
                {
                    // round to save space
                    value = VTMath.Round(value, tolerance);
                    activitySamples.Add(value);
                }
                else
                {
                    activitySamples.AddInvalid();
                }
            }
        }
    }

    /// <summary>
    /// Closes a lap from the end of the previous lap (or 0) to the current running time and
    /// distance. The lap is titled by its 1-based position and stores per-type statistics.
    /// </summary>
    public Lap Lap()
    {
        double startTime = 0d;
        double startDistance = 0d;
        if (Laps.Count > 0)
        {
            Lap lastLap = Laps.Last();
            startTime = lastLap.EndTime;
            startDistance = lastLap.EndDistance;
        }
        double endTime = Training.RunningTime;
        double endDistance = Distance;
        string title = string.Format("Lap {0}", Laps.Count + 1);
        Lap lap = new Lap(title, startTime, endTime, startDistance, endDistance);
        lap.SamplesStatistics = GetLapSamplesStatistics(lap);
        Laps.Add(lap);
        return lap;
    }

    public Dictionary<SampleType, SamplesStatistics> GetLapSamplesStatistics(Lap lap)
    {
        Dictionary<SampleType, SamplesStatistics> dictionary = new Dictionary<SampleType, SamplesStatistics>();
        foreach (SampleType sampleType in allSamples.Keys)
        {
            SamplesStatistics samplesStatistics = GetLapSamplesStatistics(sampleType, lap);
            dictionary.Add(sampleType, samplesStatistics);
        }
        return dictionary;
    }

    /// <summary>
    /// Lap bounds are elapsed running times, so they are mapped to total times before reusing the
    /// ranged average and extremes; with no data, min and max stay NaN.
    /// </summary>
    public SamplesStatistics GetLapSamplesStatistics(SampleType sampleType, Lap lap)
    {
        double total1 = Training.Timer.TotalAtElapsed(lap.StartTime);
        double total2 = Training.Timer.TotalAtElapsed(lap.EndTime);
        double avg = GetAverageValue(sampleType, total1, total2);
        double min;
        double max;
        GetExtremeValues(sampleType, total1, total2, out min, out max);
        return new SamplesStatistics(min, max, avg);
    }
}
