/*
 * Routes WPFMediaKit's logging into log4net. Configure installs a factory that builds a
 * WpfMediaKitLogger for each logger name, and each method forwards to the matching log4net level.
 * Errors that carry an exception are logged inside a NoLogGAProperty scope whose flag comes from
 * DoNotLogGAError.
 */
using System;
using System.Linq;
using alroVel;
using WPFMediaKit;

namespace EvriNia.Container
{
    class WpfMediaKitConfig
    {
        internal static void Configure() {
            LogManager.LoggerFunc = (string name) => new WpfMediaKitLogger(name);
        }
    }
    
    public class WpfMediaKitLogger : WPFMediaKit.ILog
    {
        private log4net.ILog _log;

        public WpfMediaKitLogger(String name) {
            _log = dravivioLogger.GetLogger(name);
        }

        public bool IsInfoEnabled
        {
            get
            {
                return _log.IsInfoEnabled;
            }
        }

        public bool IsDebugEnabled
        {
            get
            {
                return _log.IsDebugEnabled;
            }
        }

        public void Error(Exception exception, string message, params object[] args)
        {
            // The level is checked first, so the formatting below is skipped when error logging is
            // off.
            if (!_log.IsErrorEnabled)
            {
                return;
            }
            if (exception == null)
            {
                _log.ErrorFormat(message, args);
                return;
            }
            // The message is formatted here first, and the exception is passed separately so
            // log4net keeps it.
            using (new alroVel.Logging.NoLogGAProperty(DoNotLogGAError(exception)))
            {
                _log.Error(String.Format(message, args), exception);
            }

        }

        public void Warn(string message, params object[] args)
        {
            _log.WarnFormat(message, args);
        }

        public void Debug(string message, params object[] args)
        {
            _log.DebugFormat(message, args);
        }

        public void Info(string message, params object[] args)
        {
            _log.InfoFormat(message, args);
        }
        
        /// <summary>
        /// Returns true only for a WPFMediaKitException whose message contains "Could not create
        /// VMR9."; a null or any other exception gives false.
        /// </summary>
        internal static bool DoNotLogGAError(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }
            var msg = ex.Message;
            if ((ex is WPFMediaKitException) && msg != null && msg.Contains("Could not create VMR9."))
            {
                return true;
            }
            return false;
        }
    }
}
