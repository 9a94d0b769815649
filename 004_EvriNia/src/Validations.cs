/*
 * Each check throws a VTException with a message for the user instead of returning a result, so
 * callers can run several checks in a row and stop at the first failure. The two Throw methods
 * give the messages for parse failures that callers detect themselves.
 */
using System;

namespace EvriNia
{
    /// <summary>
    /// Checks of the values the user enters; a wrong value throws a <see cref="VTException"/>,
    /// which the binding shows at the field.
    /// </summary>
    public static class Validations
    {
        public static string Trim(string value)
        {
            return value?.Trim();
        }

        public static void CheckMandatory(string value)
        {
            // Both null and "" fail, but text made only of blanks passes unless Trim runs first.
            if (string.IsNullOrEmpty(value))
                throw new VTException("The value is required.");
        }

        public static void CheckMaxLength(string value, int maxLength)
        {
            // Null passes. Length counts UTF-16 characters.
            if (value != null && value.Length > maxLength)
                throw new VTException(string.Format("The value may have at most {0} characters.", maxLength));
        }

        public static void CheckMinMax<T>(T value, T min, T max) where T : IComparable<T>
        {
            // Both bounds count as allowed: CheckMinMax(5, 1, 5) passes and 6 throws.
            if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
                throw new VTException(string.Format("The value must be from {0} to {1}.", min, max));
        }

        public static void CheckDateOfBirth(DateTime value)
        {
            // Today is midnight, so a value later today that has a time part counts as a future
            // date.
            if (value > DateTime.Today || value < DateTime.Today.AddYears(-120))
                throw new VTException("The date of birth is not valid.");
        }

        public static void ThrowNotNumber()
        {
            throw new VTException("The value must be a number.");
        }

        public static void ThrowWrongFormat()
        {
            throw new VTException("The value has a wrong format.");
        }
    }
}
