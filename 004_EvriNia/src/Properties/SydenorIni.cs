/*
 * Exposes static configuration values read from up to three INI sources layered by precedence. The
 * first is a release file loaded under a namespace-qualified name; the other two are a debug file
 * and a main file, both in the entry assembly's directory. Each property passes its own name as
 * the key through CallerMemberName. GetValue resolves that key so the main file overrides the
 * debug file, which in turn overrides the release value. Typed helpers turn the resolved text into
 * a bool or an int, and the Uri properties parse it into a Uri. All three readers are created
 * once, in the static constructor, on first use of the class.
 */
using System;
using System.Configuration;
using System.Linq;
using alroVel;
using EvriNia.Helper;

namespace EvriNia.Properties
{
    /// <summary>
    /// Class encapsulating the entire static content of INI configuration file.
    /// </summary>
    /// <remarks>
    /// Contains the official release ini file for accessing constant values included with the Properties namespace, 
    /// otherwise the values are read from .ini file located in the directory where the application is running.
    /// </remarks>
    public class SydenorIni
    {
        private const string CONF_RELEASE_FILENAME = nameof(EvriNia) + "." + nameof(Properties) + ".Sydenor_release.ini";
        private const string CONF_DEBUG_FILENAME = "Sydenor_debug.ini";
        private const string CONF_FILENAME = "Sydenor.ini";

        private static ConfigReader _confRelease;
        private static ConfigReader _confDebug;
        private static ConfigReader _conf;

        static SydenorIni()
        {
            _confRelease = new ConfigReader(CONF_RELEASE_FILENAME, true);

            var entryAssemblyDir = AssemblyInfoHelper.GetEntryAssemblyDir();
            var debugConfigPath = System.IO.Path.Combine(entryAssemblyDir, CONF_DEBUG_FILENAME);
            _confDebug = new ConfigReader(debugConfigPath, false);

            // Kept public so other code can locate the main INI file, which takes top precedence.
            ConfPath = System.IO.Path.Combine(entryAssemblyDir, CONF_FILENAME);
            _conf = new ConfigReader(ConfPath, false);
        }

        #region General

        public static string ConfPath { get; private set; }

        public static string DataDir
        {
            get { return GetValue(); }
        }

        public static Uri ApiUrl
        {
            // A missing or malformed value makes the Uri constructor throw when this property is
            // read, not when the class starts up.
            get { return new Uri(GetValue()); }
        }

        public static Uri VTWeb
        {
            get { return new Uri(GetValue()); }
        }

        public static Uri VTMyWeb
        {
            get { return new Uri(GetValue()); }
        }

        public static string VTMap
        {
            get { return GetValue(); }
        }


        public static string UpdaterUrl
        {
            get { return GetValue(); }
        }

        public static string GAId
        {
            get { return GetValue(); }
        }

        public static string ARExe
        {
            get { return GetValue(); }
        }

        public static string ARLogFile
        {
            get { return GetValue(); }
        }

        public static bool ARRouteTest
        {
            get { return GetBoolValue(); }
        }

        public static bool UpdaterDisableStartupCheck
        {
            get { return GetBoolValue(); }
        }

        public static bool NoSplash
        {
            get { return GetBoolValue(); }
        }

        public static bool MockDeviceAsReal
        {
            get { return GetBoolValue(); }
        }

        public static string DebugHotCalibration
        {
            get { return GetValue(); }
        }

        public static bool HotKeysDisabled
        {
            get { return GetBoolValue(); }
        }

        public static int TrainingAutoStopTime
        {
            get { return GetIntValue(); }
        }

        public static bool RouteTrainingWebDevTools
        {
         get { return GetBoolValue(); }
        }

        public static bool WinBleNotSupported
        {
         get { return GetBoolValue(); }
        }

        #endregion


        #region Configuration reading

        /// <summary>
        /// Renaming a property changes the key it reads, since the key is the calling member's
        /// name.
        /// </summary>
        private static string GetValue([System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            var releaseVal = _confRelease.GetValue(key);
            // Each later reader is given the previous value as its default argument, so a key set
            // in a later file takes precedence over the earlier ones.
            var debugVal = _confDebug.GetValue(key, releaseVal);
            var devVal = _conf.GetValue(key, debugVal);

            return devVal;
        }

        private static bool GetBoolValue([System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            var text = GetValue(key);
            // Only a case-insensitive "true" yields true, so "True" and "TRUE" count. The values
            // "1" and "yes", or a missing value, give false.
            return "true".Equals(text, StringComparison.InvariantCultureIgnoreCase);
        }

        private static int GetIntValue([System.Runtime.CompilerServices.CallerMemberName] string key = null, int defaultValue = 0)
        {
            var text = GetValue(key);
            int val = defaultValue;
            // The TryParse result is not checked; on failure it writes 0 into val, so text such as
            // "abc" or a missing value returns 0.
            int.TryParse(text, out val);
            return val;
        }

        #endregion
    }
}
