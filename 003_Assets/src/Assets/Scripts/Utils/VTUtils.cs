/*
 * Static helpers for the client: clocks on two time bases, interpolation and rounding, fixed UI
 * colors and alphas, HUD values split into number text and unit, and RectTransform size shortcuts.
 * The VTUnits methods each scale a value, choose a format and a unit, and leave the rest to Parts.
 */
using System;
using System.Globalization;
using Assets.Scripts.Utils.Units;
using UnityEngine;

public enum VideoSource
{
    None,
    Stream,
    Download
}

public enum CameraDistance
{
    Me,
    Near,
    Far
}

// Seconds since 1601-01-01 UTC, the time base of the desktop's samples.
public static class VTTimestamp
{
    public static double Now
    {
        // ToFileTimeUtc counts 100 ns ticks, the same unit as TimeSpan ticks, so the TimeSpan
        // turns the count straight into seconds.
        get { return new TimeSpan(DateTime.UtcNow.ToFileTimeUtc()).TotalSeconds; }
    }
}

// Seconds since 1970-01-01 UTC.
public static class UnixTimestamp
{
    public static double Now
    {
        get { return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds; }
    }
}

public static class VTMath
{
    public static float Lerp(float x1, float y1, float x2, float y2, float x)
    {
        // Unclamped, so x outside the two points extrapolates; equal x values give y1 instead of
        // dividing by zero. E.g. (0, 10), (4, 30) at x = 1 gives 15.
        return x1 == x2 ? y1 : y1 + (y2 - y1) * (x - x1) / (x2 - x1);
    }

    public static double Lerp(double x1, double y1, double x2, double y2, double x)
    {
        return x1 == x2 ? y1 : y1 + (y2 - y1) * (x - x1) / (x2 - x1);
    }

    public static double Round(double value, double tolerance)
    {
        // Nearest multiple of tolerance, with Math.Round's default rounding to even on the
        // quotient: Round(7.5, 5) gives 10 and so does Round(12.5, 5). A zero tolerance gives NaN.
        return Math.Round(value / tolerance) * tolerance;
    }
}

public static class VTColor
{
    public static readonly Color Blue = new Color(0f, 0.47f, 0.84f);
    public static readonly Color Black = new Color(0.1f, 0.1f, 0.1f);
    public static readonly Color Green = new Color(0.3f, 0.69f, 0.31f);
    public static readonly Color Orange = new Color(1f, 0.6f, 0f);

    public static readonly Color[] RiderColors =
    {
        new Color(0.9f, 0.22f, 0.21f),
        new Color(1f, 0.6f, 0f),
        new Color(0.3f, 0.69f, 0.31f),
        new Color(0.61f, 0.15f, 0.69f),
        new Color(0f, 0.74f, 0.83f),
        new Color(1f, 0.92f, 0.23f),
        new Color(0.47f, 0.33f, 0.28f),
        new Color(0.91f, 0.12f, 0.39f)
    };

    public const float DarkItemOpacity = 0.25f;
    public const float LightItemOpacity = 0f;
    public const float DefaultTextAlpha = 1f;
    public const float DefaultIconAlpha = 0.8f;
    public const float DisabledAlpha = 0.3f;
}

// Values formatted for the HUD as {value, unit}.
public static class VTUnits
{
    public static string[] FormatDistanceParts(double meters, UnitSystem unitSystem)
    {
        if (unitSystem == UnitSystem.English)
        {
            double miles = meters / 1609.344;
            // Under 0.1 mi (about 161 m) whole feet, else miles to one decimal: 100 m gives 328
            // ft, 5000 m gives 3.1 mi.
            return Math.Abs(miles) < 0.1 ? Parts(meters * 3.28084, "0", "ft") : Parts(miles, "0.0", "mi");
        }
        return Math.Abs(meters) < 1000 ? Parts(meters, "0", "m") : Parts(meters / 1000, "0.0", "km");
    }

    public static string[] FormatClimbParts(double meters, UnitSystem unitSystem)
    {
        return unitSystem == UnitSystem.English ? Parts(meters * 3.28084, "0", "ft") : Parts(meters, "0", "m");
    }

    public static string[] FormatSpeedParts(double metersPerSecond, UnitSystem unitSystem)
    {
        return unitSystem == UnitSystem.English ? Parts(metersPerSecond * 2.236936, "0.0", "mph") : Parts(metersPerSecond * 3.6, "0.0", "km/h");
    }

    public static string[] FormatPowerParts(double watts)
    {
        return Parts(watts, "0", "W");
    }

    public static string[] FormatHeartRateParts(double bpm)
    {
        return Parts(bpm, "0", "bpm");
    }

    public static string[] FormatCadenceParts(double rpm)
    {
        return Parts(rpm, "0", "rpm");
    }

    public static string[] FormatSlopeParts(double percent)
    {
        return Parts(percent, "0.0", "%");
    }

    private static string[] Parts(double value, string format, string unit)
    {
        // Element 0 is the number, 1 the unit; the invariant culture keeps a dot as decimal
        // separator under any system locale.
        return new[] { value.ToString(format, CultureInfo.InvariantCulture), unit };
    }
}

public static class RectTransformExtensions
{
    public static float GetWidth(this RectTransform rectTransform)
    {
        // sizeDelta is the width and height only when the anchors meet at one point; with
        // stretched anchors it is the difference from the anchor rectangle.
        return rectTransform.sizeDelta.x;
    }

    public static float GetHeight(this RectTransform rectTransform)
    {
        return rectTransform.sizeDelta.y;
    }
}
