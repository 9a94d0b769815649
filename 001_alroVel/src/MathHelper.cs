/*
 * Two numeric helpers: a generic clamp into an inclusive range and a degrees-to-radians
 * conversion.
 */
using System;

namespace alroVel
{
    public static class MathHelper
    {
        /// <summary>
        /// Min is checked first, so if min exceeds max, values below min give min and all others
        /// give max.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }

        public static double DegToRad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
