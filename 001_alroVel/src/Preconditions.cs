/*
 * Guard helpers that throw when a check fails: ArgumentNullException or ArgumentException for
 * arguments, NullReferenceException for other null values.
 */
using System;

namespace alroVel
{
    public static class Preconditions
    {
        public static void CheckArgumentNotNull(object argument, string name = null)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void CheckArgument(bool condition, string message)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Unlike CheckArgumentNotNull, the text given here becomes the exception's message, not a
        /// parameter name.
        /// </summary>
        public static void CheckNotNull(object value, string message = null)
        {
            if (value == null)
            {
                throw new NullReferenceException(message);
            }
        }
    }
}
