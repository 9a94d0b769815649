using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using alroVel.IO;
using log4net;

namespace alroVel
{
    /// <summary>
    /// Brings the data dir and the settings of an earlier start of the program to this version.
    /// </summary>
    public static class alroVelMigration
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// Before the backend is configured: this version keeps its data in the data dir named by the ini (under the roaming
        /// application data, or a full path) and its settings in the user's config file; the data dir is made on the first start.
        /// </summary>
        public static void SydenorUpgrade(string dataDirName, Func<string> userConfigPath)
        {
            // Path.Combine returns dataDirName unchanged when it is a full path. An existing dir
            // ends the method, so the rest runs only on the first start.
            var dataDir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), dataDirName));
            if (dataDir.Exists)
                return;
            try
            {
                dataDir.Create();
                // userConfigPath is called only when the dir was just created.
                log.Info("First start: data dir " + dataDir.FullName + ", settings " + userConfigPath());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // The failure is only logged. Startup goes on, and Run reports the dir if it still
                // cannot be written.
                log.Error("Cannot create data dir " + dataDir.FullName, e);
            }
        }

        /// <summary>
        /// After the backend is configured: the data dir must take this version's files; the user is told when it cannot.
        /// </summary>
        public static void Run()
        {
            try
            {
                // A random name avoids touching existing files. Writing and then deleting tests
                // both rights on the data dir.
                FileInfo probe = dravivioApplicationBackendConfig.DataDir.CreateFileInfo(Path.GetRandomFileName());
                File.WriteAllBytes(probe.FullName, new byte[0]);
                probe.Delete();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                log.Error("Data dir cannot be written", e);
                BackendFatalErrorReporter.DiskAccessFail(true);
            }
        }

        /// <summary>
        /// The backend's own settings.
        /// </summary>
        public static void UpgradeSettings()
        {
            UpgradeSettings(Properties.Settings.Default);
        }

        /// <summary>
        /// Settings saved by an earlier version are taken over once (settings that have the property UpgradeRequired).
        /// </summary>
        public static void UpgradeSettings(ApplicationSettingsBase settings)
        {
            // The indexer throws when the settings have no UpgradeRequired property.
            if (!(bool)settings["UpgradeRequired"])
                return;
            settings.Upgrade();
            // Cleared and saved after Upgrade, so values are taken over only once per new settings
            // file.
            settings["UpgradeRequired"] = false;
            settings.SaveQuietly();
        }
    }
}
