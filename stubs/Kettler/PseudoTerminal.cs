// Part of the stand-ins for devices on a serial line (Kettler trainer, BLED112 dongle): a pseudo-terminal (Linux) whose
// other end, PortName, takes the place of the device's COM port; the stand-in reads and writes its side through Stream.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Kettler
{
    public class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100;

        private readonly int slave;

        public PseudoTerminal()
        {
            int fd = posix_openpt(O_RDWR | O_NOCTTY);
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
                throw new IOException("no pseudo-terminal");
            var buffer = new StringBuilder(256);
            ptsname_r(fd, buffer, (IntPtr)buffer.Capacity);
            PortName = buffer.ToString();
            // kept open so the line stays up while the program closes and opens its end
            slave = open(PortName, O_RDWR | O_NOCTTY);
            Stream = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 1);
        }

        public string PortName { get; }

        public FileStream Stream { get; }

        public void Dispose()
        {
            close(slave);
            Stream.Dispose();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int ptsname_r(int fd, StringBuilder buf, IntPtr buflen);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);
    }
}
