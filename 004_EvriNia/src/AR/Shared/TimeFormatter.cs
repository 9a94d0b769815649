/*
 * Formats a DateTime as year-month-day and 24-hour time exactly as given, with no time-zone
 * conversion. The escaped colons stay literal whatever the culture's time separator is.
 */
using System;

namespace EvriNia.AR.Shared
{
    class TimeFormatter
    {
        const string DateTimeFormat = @"yyyy-MM-dd HH\:mm\:ss";

        public static string Format(DateTime d)
        {
            return d.ToString(DateTimeFormat);
        }
        
    }
}
