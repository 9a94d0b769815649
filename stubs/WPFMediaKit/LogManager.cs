// Stands in for WPFMediaKit's logging hook (ILog, LogManager.LoggerFunc) and its exception type.
using System;

namespace WPFMediaKit
{
    public interface ILog
    {
        void Warn(string message, params object[] args);
    }

    public static class LogManager
    {
        public static Func<string, ILog> LoggerFunc;

        internal static ILog GetLogger(string name)
        {
            return LoggerFunc == null ? null : LoggerFunc(name);
        }
    }

    public class WPFMediaKitException : Exception
    {
    }
}
