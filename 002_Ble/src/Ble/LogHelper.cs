/*
 * Gives the log4net logger named after the type that declares a method.
 */
using System.Reflection;
using log4net;

namespace Sydenor.Ble
{
    public static class LogHelper
    {
        public static ILog GetLogger(MethodBase method)
        {
            return LogManager.GetLogger(method.DeclaringType);
        }
    }
}
