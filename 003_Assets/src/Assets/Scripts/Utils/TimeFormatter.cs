/*
 * Turns a signed count of seconds into clock text: Format builds an hours form and a minutes form
 * from the absolute value, then returns, signs or extends one of them by style.
 */
using System;

namespace Assets.Scripts.Utils
{
    public enum TimeFormat
    {
        Style1,     // 1:02:03, training time
        Style10,    // 2:03 or 1:02:03, a time
        Style11,    // +2:03, a time after another
        Style12,    // -2:03 or +2:03, a time difference
        Style13     // 1:02:03.4, a result time
    }

    public static class TimeFormatter
    {
        public static string Format(double seconds, TimeFormat format)
        {
            string sign = seconds < 0 ? "-" : "+";
            TimeSpan t = TimeSpan.FromSeconds(Math.Abs(seconds));
            // Hours come from TotalHours, so 90000 s gives 25:00:00 instead of wrapping at a day.
            string hms = string.Format("{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
            string ms = t.TotalHours >= 1 ? hms : string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
            switch (format)
            {
                case TimeFormat.Style10:
                    return ms;
                case TimeFormat.Style11:
                case TimeFormat.Style12:
                    return sign + ms;
                case TimeFormat.Style13:
                    // Tenths are cut, not rounded: 3723.48 s gives 1:02:03.4.
                    return string.Format("{0}.{1}", hms, t.Milliseconds / 100);
                default:
                    return (seconds < 0 ? "-" : "") + hms;
            }
        }
    }
}
