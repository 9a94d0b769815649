using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace alroVel
{
    /// <summary>
    /// Settings of the backend, set by the application before the backend starts.
    /// </summary>
    public static class dravivioApplicationBackendConfig
    {
        /// <summary>
        /// Name of the data folder under the user's roaming application data, or a full path.
        /// </summary>
        public static string DataDirName { get; set; } = "Sydenor";

        /// <summary>
        /// The data folder (created on first use).
        /// </summary>
        public static DirectoryInfo DataDir
        {
            get
            {
                // When DataDirName is a full path, Path.Combine returns it as given, so the
                // roaming folder is ignored.
                var dir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DataDirName));
                if (!dir.Exists)
                {
                    // Every read checks the disk and recreates the folder if it was deleted
                    // meanwhile.
                    dir.Create();
                }
                return dir;
            }
        }

        public static Uri ApiUrl { get; set; }

        public static Uri MyUrl { get; set; }

        public static string AppVersion { get; set; }

        /// <summary>
        /// The mock devices act as real ones (for testing without hardware).
        /// </summary>
        public static bool MockDeviceAsReal { get; set; }

        /// <summary>
        /// Minutes without pedalling after which a running training stops.
        /// </summary>
        public static int TrainingAutoStopTime { get; set; }

        public static bool WinBleNotSupported { get; set; }

        /// <summary>
        /// Address of the Cyclus2 ergometer on the local network.
        /// </summary>
        public static string Cyclus2Address { get; set; } = "192.168.0.1";

        /// <summary>
        /// The serial ports looked at for COM trainers; null for those the system lists.
        /// </summary>
        public static string[] ComPortNames { get; set; }

        /// <summary>
        /// The serial port of the Bluegiga dongle; null for the one Windows lists.
        /// </summary>
        public static string BlueGigaPortName { get; set; }

        /// <summary>
        /// The catalogue of the Brinedex devices' firmware (none: a firmware comes only from the user's file).
        /// </summary>
        public static Uri FirmwareServiceUrl { get; set; }

        /// <summary>
        /// Web requests go through the system proxy with the user's credentials.
        /// </summary>
        public static void ConfigProxy()
        {
            // DefaultProxy is static, so this applies to every HttpClient in the process that has
            // no proxy of its own. Call it before the first request.
            HttpClient.DefaultProxy.Credentials = CredentialCache.DefaultCredentials;
        }
    }
}
