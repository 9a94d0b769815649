// Stands in for Caliburn.Micro's ILog and LogManager: the logging hook the framework writes through.
using System;

namespace Caliburn.Micro
{
    public interface ILog
    {
        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        void Error(Exception exception);
    }

    public static class LogManager
    {
        private sealed class NullLog : ILog
        {
            public void Info(string format, params object[] args) { }
            public void Warn(string format, params object[] args) { }
            public void Error(Exception exception) { }
        }

        private static readonly ILog Null = new NullLog();

        public static Func<Type, ILog> GetLog = type => Null;
    }
}
