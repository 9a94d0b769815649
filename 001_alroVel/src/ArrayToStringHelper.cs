/*
 * Converts int arrays to and from separated strings; null maps to null both ways.
 */
using System;
using System.Linq;

namespace alroVel
{
    public static class ArrayToStringHelper
    {
        public static string JoinInts(string separator, int[] values)
        {
            return values == null ? null : string.Join(separator, values);
        }

        public static int[] ParseInts(string separator, string str)
        {
            if (str == null)
            {
                return null;
            }
            // Empty entries are dropped, so "1,,2" with "," gives [1, 2]; a non-number throws
            // FormatException.
            return str.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
