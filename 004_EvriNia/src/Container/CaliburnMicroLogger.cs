/*
 * Adapts Caliburn.Micro's ILog to a log4net logger fetched for each type. Errors are forwarded
 * with their exception, and info and warnings are forwarded as format strings with arguments.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Caliburn.Micro;
using alroVel;

namespace EvriNia.Container
{
    public class CaliburnMicroLogger : ILog
    {
        private readonly log4net.ILog log;

        public CaliburnMicroLogger(Type type)
        {
            log = dravivioLogger.GetLogger(type);
        }

        public void Error(Exception exception)
        {
            // The exception's message becomes the log text, so a null exception throws here.
            log.Error(exception.Message, exception);
        }

        public void Info(string format, params object[] args)
        {
            log.InfoFormat(format, args);
        }

        public void Warn(string format, params object[] args)
        {
            log.WarnFormat(format, args);
        }
    }
}
