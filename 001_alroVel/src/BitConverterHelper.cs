/*
 * Reads unsigned and signed numbers from a byte array at an offset, low byte first.
 */
using System;
using System.Buffers.Binary;

namespace alroVel
{
    /// <summary>
    /// Reads little-endian numbers from device data.
    /// </summary>
    public static class BitConverterHelper
    {
        public static byte ToUInt8(byte[] data, int offset)
        {
            return data[offset];
        }

        public static ushort ToUInt16(byte[] data, int offset)
        {
            // Bytes 0x34, 0x12 read as 0x1234 = 4660; the span throws ArgumentOutOfRangeException
            // when fewer than two bytes remain.
            return BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(data, offset, 2));
        }

        public static short ToInt16(byte[] data, int offset)
        {
            // Signed, so bytes 0xFF, 0xFF read as -1.
            return BinaryPrimitives.ReadInt16LittleEndian(new ReadOnlySpan<byte>(data, offset, 2));
        }
    }
}
