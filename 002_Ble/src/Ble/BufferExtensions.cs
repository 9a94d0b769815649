using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;

namespace Sydenor.Ble
{
    /// <summary>
    /// Bytes to and from the WinRT buffers of the GATT calls.
    /// </summary>
    public static class BufferExtensions
    {
        public static byte[] ToByteArray(this IBuffer buffer)
        {
            return buffer == null ? new byte[0] : buffer.ToArray();
        }

        public static IBuffer ToIBuffer(this byte[] data)
        {
            return (data ?? new byte[0]).AsBuffer();
        }
    }
}
