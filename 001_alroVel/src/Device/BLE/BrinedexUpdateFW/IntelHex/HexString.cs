/*
 * Turns hex text into bytes by stripping spaces and colons, then reading each pair of hex digits
 * as one byte. decode returns those bytes. decodeValue folds them into one number, with the first
 * byte most significant.
 */
using System;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{
    public static class HexString
    {
        public static byte[] decode(string hex)
        {
            hex = hex.Replace(" ", "");

            hex = hex.Replace(":", "");

            // The length is halved with integer division, so an odd trailing digit is dropped. A
            // pair that is not valid hex makes Convert.ToByte throw.
            byte[] raw = new byte[hex.Length / 2];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return raw;
        }

        public static Int64 decodeValue(string hex)
        {
            long iRetValue = 0;

            hex = hex.Replace(" ", "");

            hex = hex.Replace(":", "");

            byte[] raw = new byte[hex.Length / 2];
            int index;
            int startIndex = 0;
            int stopIndex = 2;
            for (index = 0; index < raw.Length; index++)
            {
                raw[index] = Convert.ToByte(hex.Substring(startIndex, stopIndex - startIndex), 16);
                startIndex = startIndex + 2;
                stopIndex = stopIndex + 2;
            }

            int iShiftIndex = 0;
            // Walks from the last byte backwards so that byte lands in the lowest 8 bits. For
            // example, "01 02" gives 0x02 + (0x01 << 8) = 0x0102 = 258.
            for (int i = raw.Length - 1; i >= 0; i--)
            {
                iRetValue += raw[i] << (iShiftIndex * 8);
                iShiftIndex++;
            }

            return iRetValue;
        }




    }
}
