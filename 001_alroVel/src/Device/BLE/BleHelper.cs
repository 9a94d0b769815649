/*
 * Formats Bluetooth addresses as colon-separated hex text from a 64-bit number, a byte array or a
 * hex string, and compares address byte arrays by content.
 */
using System;
using System.Linq;

namespace alroVel.Device.BLE
{
    public static class BleHelper
    {
        public static String BluetoothAddressToString(UInt64 address)
        {
            // The number is written as at least 12 uppercase hex digits, zero-padded, then split
            // into pairs by the string overload; a value wider than 48 bits gives more digits.
            return BleHelper.BluetoothAddressToString(String.Format("{0:X12}", address));
        }

        public static String BluetoothAddressToString(byte[] address)
        {
            if (address == null)
            {
                return null;
            }

            // Bytes are reversed and printed without padding, so a byte 0x05 shows as 5 rather
            // than 05.
            return String.Join(":", address.Reverse().Select(a => a.ToString("X")));
        }

        public static String BluetoothAddressToString(String address)
        {
            if (address == null)
            {
                return null;
            }

            // Splits the text into two-character groups and appends any odd leftover character, so
            // ABCDE becomes AB:CD:E.
            String returnString = String.Join(":", Enumerable.Range(0, address.Length / 2).Select(i => address.Substring(i * 2, 2)));

            int remainder = address.Length % 2;

            if (remainder != 0)
            {
                returnString += ":" + address.Substring(address.Length - remainder);
            }

            return returnString;
        }

        public static Boolean BluetoothAddressesEqual(byte[] addr1, byte[] addr2)
        {
            // The same reference, including both null, counts as equal.
            if (addr1 == addr2)
            {
                return true;
            }

            if (addr1 == null || addr2 == null)
            {
                return false;
            }

            return addr1.SequenceEqual(addr2);
        }
    }
}
