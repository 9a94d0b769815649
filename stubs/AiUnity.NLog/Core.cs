// Stand-in for AiUnity.NLog's manager, logger and log event: hands on to NLog's LogManager, Logger and LogEventInfo.
using System;
using System.Linq;
using System.Reflection;
using AiUnity.Common.InternalLog;
using AiUnity.Common.Log;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.Targets;
using NLog;

namespace AiUnity.NLog.Core
{
    public class NLogManager
    {
        private LoggingConfiguration configuration;

        /// <summary>Registers with NLog the targets and layout renderers that carry this library's attributes.</summary>
        public NLogManager()
        {
            string me = typeof(NLogManager).Assembly.GetName().Name;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == me))
                .SelectMany(a => a.GetTypes());
            foreach (Type type in types)
            {
                var target = type.GetCustomAttribute<TargetAttribute>();
                var renderer = type.GetCustomAttribute<LayoutRendererAttribute>();
                try
                {
                    global::NLog.LogManager.Setup().SetupExtensions(s =>
                    {
                        if (target != null)
                            s.RegisterTarget(target.Name, type);
                        if (renderer != null)
                            s.RegisterLayoutRenderer(renderer.Name, type);
                    });
                }
                catch (Exception ex)
                {
                    NLogInternalLog.Warn("Cannot register " + type + ": " + ex.Message);
                }
            }
        }

        public static NLogManager Instance => Singleton<NLogManager>.Instance;

        public bool AssertException { get; set; }

        public LoggingConfiguration Configuration
        {
            get => configuration;
            set
            {
                configuration = value;
                global::NLog.LogManager.Configuration = value?.NLogConfiguration;
            }
        }

        public void ReconfigExistingLoggers() => global::NLog.LogManager.ReconfigExistingLoggers();

        public NLogger GetLogger(string name, object context, IFormatProvider formatProvider) => new NLogger(global::NLog.LogManager.GetLogger(name));
    }

    public class NLogger
    {
        private readonly global::NLog.Logger logger;

        internal NLogger(global::NLog.Logger logger)
        {
            this.logger = logger;
        }

        public void Debug(string format, params object[] args) => Log(global::NLog.LogLevel.Debug, format, args);
        public void Info(string format, params object[] args) => Log(global::NLog.LogLevel.Info, format, args);
        public void Warn(string format, params object[] args) => Log(global::NLog.LogLevel.Warn, format, args);
        public void Error(string format, params object[] args) => Log(global::NLog.LogLevel.Error, format, args);

        private void Log(global::NLog.LogLevel level, string format, object[] args)
        {
            if (args.Length == 0)
                logger.Log(level, format);
            else
                logger.Log(level, format, args);
        }
    }

    public class LogEventInfo
    {
        internal LogEventInfo(global::NLog.LogEventInfo logEvent)
        {
            Event = logEvent;
        }

        internal global::NLog.LogEventInfo Event { get; }

        public Exception Exception => Event.Exception;

        public LogLevels Level => (LogLevels)(1 << Event.Level.Ordinal);
    }
}

namespace AiUnity.NLog.Core.Common
{
    public class AssertException : Exception
    {
        public AssertException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace AiUnity.Common.InternalLog
{
    internal static class NLogInternalLog
    {
        public static void Warn(string message) => global::NLog.Common.InternalLogger.Warn(message);
    }
}

namespace AiUnity.Common.Log
{
    [Flags]
    public enum LogLevels
    {
        Trace = 1, Debug = 2, Info = 4, Warn = 8, Error = 16, Fatal = 32
    }
}

namespace AiUnity.Common.Extensions
{
    public static class EnumExtensions
    {
        public static bool Has<T>(this T value, T flag) where T : Enum => value.HasFlag(flag);
    }
}

namespace AiUnity.Common.Patterns
{
    public static class Singleton<T> where T : new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());
        public static T Instance => instance.Value;
    }
}

namespace AiUnity.Common.Attributes
{
    /// <summary>How the editor shows a property; nothing reads it here.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayAttribute : Attribute
    {
        public DisplayAttribute(string name, string tooltip, bool advanced, int order) { }
    }
}
