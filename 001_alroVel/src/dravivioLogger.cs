/*
 * Configures log4net once, when the class is first used, and hands out loggers. The static
 * constructor picks a config file, sets the log folder and file prefix as log4net global
 * properties, and then starts config watching. Before that it renames leftover log files from an
 * older naming scheme.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Reflection;

namespace alroVel
{
    public static class dravivioLogger
    {
        const string CONFIG_FILENAME = "log4net.config";

        /// <summary>
        /// Stored as log4net global context properties, so the configuration can refer to them as
        /// logdir and logfileprefix.
        /// </summary>
        public static string LogDir 
        {
            get { return log4net.GlobalContext.Properties["logdir"] as string; }
            private set { log4net.GlobalContext.Properties["logdir"] = value; }
        }

        public static string LogFilePrefix
        {
            get { return log4net.GlobalContext.Properties["logfileprefix"] as string; }
            private set { log4net.GlobalContext.Properties["logfileprefix"] = value; }
        }

    /// <summary>
    /// The full path of the config file that was actually chosen.
    /// </summary>
    public static string ConfigFileName { get; private set; }

        static dravivioLogger()
        {
            string logDir = AssemblyInfoHelper.GetSettingsRootPath();

            string friendlyName = log4net.Util.SystemInfo.ApplicationFriendlyName;
            // For example, an application named Trainer.exe gives "trainer", and its config file
            // is "trainer_log4net.config" in the settings folder. Under a unit test it becomes
            // "trainer_test_log4net.config".
            friendlyName = Path.GetFileNameWithoutExtension(friendlyName);
            friendlyName = friendlyName.ToLower();

            if (UnitTestDetector.IsInTest)
            {
                friendlyName += "_test";
            }

            var cfgFile = new FileInfo(Path.Combine(logDir, friendlyName + "_" + CONFIG_FILENAME));
            if (!cfgFile.Exists)
            {
                // Without an application-specific config in the settings folder, a shared config
                // next to the entry assembly is used.
                cfgFile = new FileInfo(Path.Combine(AssemblyInfoHelper.GetEntryAssemblyDir(), CONFIG_FILENAME));
            }

            // Runs before log4net is configured, so no appender has the old files open yet.
            SydenorLogMove(logDir);

            ConfigFileName = cfgFile.FullName;
            LogFilePrefix = friendlyName;
            // The properties are set before ConfigureAndWatch, so the loaded configuration can
            // resolve them. ConfigureAndWatch also re-reads the file when it changes.
            LogDir = logDir;

            XmlConfigurator.ConfigureAndWatch(cfgFile);
        }

        public static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }

        /// <summary>
        /// When called with GetCurrentMethod from a static field initializer, this gives the logger
        /// of the enclosing class.
        /// </summary>
        public static ILog GetLogger(MethodBase method)
        {
            return GetLogger(method.DeclaringType);
        }

        public static ILog GetLogger(object thiz)
        {
            return GetLogger(thiz.GetType());
        }

        [OldCode("5.0.0.")]
        static void SydenorLogMove(string logDir)
        {
            // Nothing is renamed when the folder is missing, the new file already exists or the
            // old file is absent, so this runs at most once in effect.
            if (!Directory.Exists(logDir))
            {
                return;
            }

            string dstName = Path.Combine(logDir, "sydenor.log");
            if (File.Exists(dstName))
            {
                return;
            }

            string srcName = Path.Combine(logDir, "log4net.log");
            if (!File.Exists(srcName))
            {
                return;
            }

            try
            {
                File.Move(srcName, dstName);
            }
            catch (Exception ex)
            {
                // Logging is not configured yet at this point, so the error goes to the console.
                Console.Out.WriteLine("Moving log4net.log " + ex);
            }

            // The first rolled backup is moved even if the main move failed, and a failure here is
            // ignored.
            srcName = Path.Combine(logDir, "log4net.log.1");
            if (!File.Exists(srcName))
            {
                return;
            }

            dstName = Path.Combine(logDir, "sydenor.log.1");
            try
            {
                File.Move(srcName, dstName);
            }
            catch (Exception) { }
        }
    }
}
