/*
 * Gives the program's folders, version data and file version, finds installed programs through the
 * Windows registry, and detects whether the code runs under a test host. Version and location are
 * read from the entry assembly, or from the assembly holding this code when there is no entry
 * assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace alroVel
{
    public static class AssemblyInfoHelper
    {
        private const string SettingsDirName = "Sydenor";

        private static Assembly EntryAssembly
        {
            // GetEntryAssembly is null when the process has no managed entry assembly, so the
            // executing assembly is used then.
            get { return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); }
        }

        /// <summary>
        /// Folder of the user's local settings and logs.
        /// </summary>
        public static string GetSettingsRootPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SettingsDirName);
        }

        public static string GetEntryAssemblyDir()
        {
            return AppContext.BaseDirectory;
        }

        public static string GetPathRelativeToAssembly(string path)
        {
            // Rooted paths pass unchanged; relative ones resolve against the program's base
            // directory.
            return Path.IsPathRooted(path) ? path : Path.Combine(GetEntryAssemblyDir(), path);
        }

        public static string GetInformationalVersion()
        {
            var attr = EntryAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            // Falls back to the assembly version when no informational version attribute is set.
            return attr != null ? attr.InformationalVersion : EntryAssembly.GetName().Version.ToString();
        }

        public static FileVersionInfo GetAssemblyFileVersion()
        {
            return FileVersionInfo.GetVersionInfo(EntryAssembly.Location);
        }

        public static string GetAssemblyName(MethodBase method)
        {
            return method.DeclaringType.Assembly.GetName().Name;
        }

        /// <summary>
        /// Path of an installed program's exe from the Windows "App Paths" registry, or null.
        /// </summary>
        public static string FindInstalledApp(string exeName)
        {
            // The registry is read only on Windows; other systems get null.
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exeName))
            {
                // The key's default value holds the path, possibly in quotes; the quotes are
                // stripped and the file must exist, else null.
                string path = key?.GetValue(null) as string;
                return path != null && File.Exists(path.Trim('"')) ? path.Trim('"') : null;
            }
        }
    }

    public static class UnitTestDetector
    {
        /// <summary>
        /// The scan runs once, on first use, and its answer is kept for the process; assemblies
        /// loaded later do not change it.
        /// </summary>
        private static readonly Lazy<bool> isInTest = new Lazy<bool>(() =>
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string name = assembly.GetName().Name;
                if (name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase) || name.StartsWith("Microsoft.VisualStudio.TestPlatform", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        });

        public static bool IsInTest
        {
            get { return isInTest.Value; }
        }
    }
}
