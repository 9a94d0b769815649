using System;

namespace alroVel
{
    public static class StringHelper
    {
        public static string NullToEmpty(string str)
        {
            return str ?? string.Empty;
        }

        public static string EmptyToNull(this string str)
        {
            // Only null and "" become null. A whitespace string such as " " is returned as is.
            return string.IsNullOrEmpty(str) ? null : str;
        }

        /// <summary>
        /// The trimmed string, or null when nothing is left.
        /// </summary>
        public static string TrimOrNull(this string str)
        {
            // "  a " gives "a", and "   " gives null.
            return str?.Trim().EmptyToNull();
        }

        public static string ToUpper(string str)
        {
            // The conversion uses the current culture.
            return str?.ToUpper();
        }

        public static string ToString(object obj, string nullValue)
        {
            return obj == null ? nullValue : obj.ToString();
        }

        /// <summary>
        /// Removes the prefix if the string starts with it.
        /// </summary>
        public static string RemoveLeft(this string str, string prefix)
        {
            // Ordinal comparison, and at most one prefix is removed: "abab" with "ab" gives "ab".
            // The prefix must not be null.
            return str != null && str.StartsWith(prefix, StringComparison.Ordinal) ? str.Substring(prefix.Length) : str;
        }

        /// <summary>
        /// Removes the suffix if the string ends with it.
        /// </summary>
        public static string RemoveRight(this string str, string suffix)
        {
            return str != null && str.EndsWith(suffix, StringComparison.Ordinal) ? str.Substring(0, str.Length - suffix.Length) : str;
        }

        public static string HtmlMoreHereLink(string uri)
        {
            // uri is inserted as given, so it must not contain a double quote.
            return "<a href=\"" + uri + "\">More here</a>";
        }

        /// <summary>
        /// Exception type and messages (inner ones too), without the stack trace.
        /// </summary>
        public static string StrictExceptionToString(Exception ex)
        {
            if (ex == null)
            {
                return "null";
            }
            string str = ex.GetType().FullName + ": " + ex.Message;
            // Inner exceptions are chained recursively, e.g. "System.Exception: a --->
            // System.InvalidOperationException: b".
            return ex.InnerException == null ? str : str + " ---> " + StrictExceptionToString(ex.InnerException);
        }
    }
}
