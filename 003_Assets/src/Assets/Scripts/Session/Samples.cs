/*
 * Shared sample data of a ride. SampleType uses the desktop's attribute ids so samples can travel
 * as ints. LinearSpline keeps points sorted by x and gives interpolated values, extrema, integrals
 * and averages over a range. ActivitySamples stores one value per second of running time, with a
 * sentinel for gaps, and interpolates between whole seconds. Zones finds the zone of a value from
 * upper limits and adds up the time spent in each zone. Lap and SamplesStatistics hold the results
 * of a lap.
 */
using System;
using System.Collections.Generic;

// Same values as alroVel.dravivioAttribute: samples travel between the desktop and Unity as these ints.
public enum SampleType
{
    Distance = 1,
    Speed = 2,
    Cadence = 4,
    HeartRate = 5,
    Power = 6,
    Altitude = 3,
    Latitude = 8,
    Longitude = 9,
    NormalizedPower = 1000
}

[Serializable]
public class Sample
{
    public SampleType type;
    public double value;
    public double timestamp;

    public Sample()
    {
    }

    public Sample(SampleType type, double value, double timestamp)
    {
        this.type = type;
        this.value = value;
        this.timestamp = timestamp;
    }
}

/// <summary>
/// Points (x ascending) joined by straight lines.
/// </summary>
public class LinearSpline
{
    /// <summary>
    /// xs and ys are kept the same length and in the same order, with xs sorted ascending.
    /// </summary>
    private readonly List<double> xs = new List<double>();
    private readonly List<double> ys = new List<double>();

    public int Count { get { return xs.Count; } }
    /// <summary>
    /// The First and Last properties throw on an empty spline.
    /// </summary>
    public double FirstX { get { return xs[0]; } }
    public double FirstY { get { return ys[0]; } }
    public double LastX { get { return xs[xs.Count - 1]; } }
    public double LastY { get { return ys[ys.Count - 1]; } }

    public double XAt(int i)
    {
        return xs[i];
    }

    public double YAt(int i)
    {
        return ys[i];
    }

    // index of the first point at or after x
    public int Index(double x)
    {
        // BinarySearch gives the complement of the insertion point when x is absent; ~ turns it
        // back into that index.
        int i = xs.BinarySearch(x);
        return i >= 0 ? i : ~i;
    }

    public void AddPoint(double x, double y)
    {
        // Appending is the fast path. An x smaller than LastX is inserted before the first point
        // at or after it, which keeps xs sorted.
        int i = Count == 0 || x >= LastX ? Count : Index(x);
        xs.Insert(i, x);
        ys.Insert(i, y);
    }

    public bool Extrema(double a, double b, out double min, out double max)
    {
        min = double.MaxValue;
        max = double.MinValue;
        // Takes the points inside [a, b].
        for (int i = Index(a); i < Count && xs[i] <= b; i++)
        {
            min = Math.Min(min, ys[i]);
            max = Math.Max(max, ys[i]);
        }
        // Also takes the interpolated values at a and b when they lie strictly inside the spline's
        // range, so a range that falls between two points still has extrema.
        foreach (double x in new[] { a, b })
        {
            if (Count > 0 && x > FirstX && x < LastX)
            {
                double y = ValueAt(x);
                min = Math.Min(min, y);
                max = Math.Max(max, y);
            }
        }
        // False when no point and no interpolated end fell in the range, leaving min at MaxValue
        // and max at MinValue.
        return min <= max;
    }

    /// <summary>
    /// Integral over [a, b]. A point's value holds for at most maxGap after it when the next point is further away.
    /// interval is the covered length.
    /// </summary>
    public double Integrate(double a, double b, double maxGap, out double interval)
    {
        interval = 0d;
        double integral = 0d;
        // Starts one point before a, so the segment that contains a is counted.
        for (int i = Math.Max(0, Index(a) - 1); i < Count && xs[i] < b; i++)
        {
            bool last = i + 1 == Count;
            // A segment counts as linear only if the next point is within maxGap. Otherwise the
            // point's value is held flat for maxGap, or up to the next point if that is nearer,
            // and the rest of the gap adds nothing to integral or interval.
            bool linear = !last && xs[i + 1] - xs[i] <= maxGap;
            // The last point also holds its value for maxGap.
            double segmentEnd = linear ? xs[i + 1] : xs[i] + maxGap;
            if (!last)
                segmentEnd = Math.Min(segmentEnd, xs[i + 1]);
            double from = Math.Max(a, xs[i]);
            double to = Math.Min(b, segmentEnd);
            if (to <= from)
                continue;
            double yFrom = linear ? ValueAt(from) : ys[i];
            double yTo = linear ? ValueAt(to) : ys[i];
            // Trapezoid rule. Example: points (0,0), (1,10), (2,20) over [0.5, 1.5] give 7.5·0.5 +
            // 12.5·0.5 = 10 with an interval of 1.
            integral += (yFrom + yTo) / 2 * (to - from);
            // Example: points (0,4) and (10,8) with maxGap 3 cover only [0, 3], which gives
            // integral 12 and interval 3.
            interval += to - from;
        }
        return integral;
    }

    public double Average(double a, double b)
    {
        double interval;
        // With maxGap set to MaxValue every gap is interpolated, so the average is over the whole
        // covered part of [a, b].
        double integral = Integrate(a, b, double.MaxValue, out interval);
        // NaN when no segment falls in the range.
        return interval != 0d ? integral / interval : double.NaN;
    }

    private double ValueAt(double x)
    {
        int i = Index(x);
        // Outside the points the end values are held.
        if (i == 0)
            return ys[0];
        if (i == Count)
            return LastY;
        return VTMath.Lerp(xs[i - 1], ys[i - 1], xs[i], ys[i], x);
    }
}

/// <summary>
/// Values of one sample type, one a second of running time, as the activity file stores them.
/// </summary>
public class ActivitySamples
{
    /// <summary>
    /// The value that marks a missing second in Data.
    /// </summary>
    public const double InvalidValue = -99999;

    public List<double> Data { get; private set; }

    public int Count { get { return Data.Count; } }

    public ActivitySamples()
    {
        Data = new List<double>();
    }

    public void Add(double value)
    {
        // NaN is stored as the invalid marker.
        Data.Add(double.IsNaN(value) ? InvalidValue : value);
    }

    public void AddInvalid()
    {
        Data.Add(InvalidValue);
    }

    // value at the running time, between the seconds around it
    public double Value(double time, out bool valid)
    {
        // Example: time 2.4 reads Data[2] and Data[3] and interpolates between them. A negative
        // time floors below 0 and is invalid.
        int i = (int)Math.Floor(time);
        valid = i >= 0 && i < Count && Data[i] != InvalidValue;
        if (!valid)
            return double.NaN;
        // When the next second is missing or past the end, the value of this second holds on its
        // own.
        if (i + 1 < Count && Data[i + 1] != InvalidValue)
            return VTMath.Lerp(i, Data[i], i + 1, Data[i + 1], time);
        return Data[i];
    }

    // how long a sample stays the current value, in seconds
    public static double GetCurrentSampleValidInterval(SampleType sampleType)
    {
        // The same for every sample type.
        return 3d;
    }

    // the longest gap between two samples that is filled in, in seconds
    public static double GetSamplesGapValidInterval(SampleType sampleType)
    {
        return 5d;
    }

    /// <summary>
    /// Six places for coordinates, two for speed, one for distance and altitude, none for the rest.
    /// </summary>
    public static int GetSampleDecimalPlaces(SampleType sampleType)
    {
        switch (sampleType)
        {
            case SampleType.Latitude:
            case SampleType.Longitude:
                return 6;
            case SampleType.Speed:
                return 2;
            case SampleType.Distance:
            case SampleType.Altitude:
                return 1;
            default:
                return 0;
        }
    }
}

public class SamplesStatistics
{
    public double minimum;
    public double maximum;
    public double average;

    public SamplesStatistics(double min, double max, double avg)
    {
        minimum = min;
        maximum = max;
        average = avg;
    }
}

public class Lap
{
    public Lap(string name, double startTime, double endTime, double startDistance, double endDistance)
    {
        Name = name;
        StartTime = startTime;
        EndTime = endTime;
        StartDistance = startDistance;
        EndDistance = endDistance;
    }

    public string Name { get; private set; }
    public double StartTime { get; private set; }
    public double EndTime { get; private set; }
    public double StartDistance { get; private set; }
    public double EndDistance { get; private set; }
    /// <summary>
    /// Not set by the constructor; it is filled in separately.
    /// </summary>
    public Dictionary<SampleType, SamplesStatistics> SamplesStatistics { get; set; }
}

/// <summary>
/// Zones by their upper limits (the last zone is above the last limit), and the time spent in each.
/// </summary>
[Serializable]
public class Zones
{
    [Serializable]
    public class Color
    {
        public float r, g, b, a;
    }

    /// <summary>
    /// Upper limits in ascending order; there is one zone more than there are limits.
    /// </summary>
    public double[] limits;
    public Color[] colors;

    /// <summary>
    /// Private, so Unity's serializer leaves it out. It is created at the first AddTimeToZone, and
    /// until then TimeInZone gives 0.
    /// </summary>
    private double[] times;

    public int ZoneCount { get { return limits.Length + 1; } }

    public int Zone(double value)
    {
        int i = 0;
        // A value equal to a limit belongs to the zone above it. Example: with limits {100, 200},
        // 150 is zone 1 and 200 is zone 2.
        while (i < limits.Length && value >= limits[i])
            i++;
        return i;
    }

    public void AddTimeToZone(int zone, double time)
    {
        if (times == null)
            times = new double[ZoneCount];
        times[zone] += time;
    }

    public double TimeInZone(int zone)
    {
        return times == null ? 0d : times[zone];
    }

    public double UpperLimit(int zone)
    {
        return limits[zone];
    }

    public string FormatVT(double value)
    {
        // The label is one-based and capped at the number of limits. Example: with limits {100,
        // 200}, a value of 250 is zone 2 and is labelled "Z2", the same label as zone 1.
        return "Z" + Math.Min(Zone(value) + 1, limits.Length);
    }
}
