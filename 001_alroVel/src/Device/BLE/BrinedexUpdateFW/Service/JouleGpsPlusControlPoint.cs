using System;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Service
{
    /// <summary>
    /// Messages of the Joule GPS+ control point: a command code (uint16), then its values (little-endian). The device
    /// answers a command with its code and a status (0 is success), a firmware page with the page's index and a status,
    /// the closing checksum as the page 0xFFFF.
    /// </summary>
    public static class JouleGpsPlusControlPoint
    {
        public const ushort Reset = 0x0101;
        public const ushort SwitchToDfu = 0x0102;
        public const ushort FirmwareUpdateInit = 0x0201;
        public const ushort FirmwarePage = 0x0202;
        public const ushort FirmwareChecksum = 0x0203;
        public const int ImagePageSize = 256;

        public static byte[] reset()
        {
            return Message(Reset);
        }

        public static byte[] switchToDfu(byte mode)
        {
            return Message(SwitchToDfu, mode);
        }

        public static byte[] firmwareUpdateInit()
        {
            return Message(FirmwareUpdateInit);
        }

        /// <summary>
        /// The page's index, the count of pages and the page's bytes.
        /// </summary>
        public static byte[] firmwarePage(byte[] image, int index, int pageSize, int totalPacketCount)
        {
            var page = new byte[pageSize];
            // The last page may be short, and its tail stays 0. An index past the image gives a
            // negative length, and Array.Copy throws.
            Array.Copy(image, index * pageSize, page, 0, Math.Min(pageSize, image.Length - index * pageSize));
            // Index and count are sent as uint16, so values above 65535 wrap.
            return Message(FirmwarePage, Concat(UInt16(index), UInt16(totalPacketCount), page));
        }

        /// <summary>
        /// The sum of the image's bytes (uint16) and the count of pages.
        /// </summary>
        public static byte[] firmwareChecksum(int checksum, int totalPacketCount)
        {
            // Only the checksum's low 16 bits are sent.
            return Message(FirmwareChecksum, Concat(UInt16(checksum), UInt16(totalPacketCount)));
        }

        /// <summary>
        /// The image padded with 0 to whole pages.
        /// </summary>
        public static byte[] resizeFirmwareImage(byte[] image)
        {
            // Rounds up to whole pages: 300 bytes become 512, 256 stay 256, and 0 stays 0.
            var resized = new byte[(image.Length + ImagePageSize - 1) / ImagePageSize * ImagePageSize];
            image.CopyTo(resized, 0);
            return resized;
        }

        public static bool commandResponseValid(byte[] response, int command)
        {
            // A command answer has the layout of a page answer: the code (uint16), then the
            // status.
            return firmwareResponseValid(response, command);
        }

        public static bool firmwareResponseValid(byte[] response, int pageIndex)
        {
            // Status byte 0 means success.
            return response != null && response.Length >= 3 && BitConverterHelper.ToUInt16(response, 0) == pageIndex && response[2] == 0;
        }

        private static byte[] Message(ushort command, params byte[] values)
        {
            return Concat(UInt16(command), values);
        }

        private static byte[] UInt16(int value)
        {
            // Little-endian, with bits above 15 dropped: 0x0201 gives 01 02 and 300 gives 2C 01.
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var result = new System.Collections.Generic.List<byte>();
            foreach (var part in parts)
                result.AddRange(part);
            return result.ToArray();
        }
    }
}
