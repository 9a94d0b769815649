using System;

namespace Sydenor.Ble
{
    /// <summary>
    /// A Windows version (major, minor, build, revision).
    /// </summary>
    public class OSVersion : IComparable<OSVersion>
    {
        private readonly Version version;

        public OSVersion(int major, int minor, int build, int revision)
        {
            version = new Version(major, minor, build, revision);
        }

        /// <summary>
        /// The version of the Windows this program runs on (0.0.0.0 on another system).
        /// </summary>
        public static OSVersion Current()
        {
            if (!OperatingSystem.IsWindows())
            {
                return new OSVersion(0, 0, 0, 0);
            }
            var v = Environment.OSVersion.Version;
            return new OSVersion(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        public int CompareTo(OSVersion other)
        {
            return version.CompareTo(other?.version);
        }

        public override string ToString()
        {
            return version.ToString();
        }
    }
}
