/*
 * Converts to Unix seconds; Local and Unspecified times are read in the machine's zone.
 */
using System;

namespace alroVel
{
    public static class DateTimeHelper
    {
        public static long ToUnixTimestamp(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }
    }
}
