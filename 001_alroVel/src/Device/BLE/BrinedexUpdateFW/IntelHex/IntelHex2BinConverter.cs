/*
 * Flattens Intel HEX lines into one byte array in file order, keeping only the bytes of data
 * records. Extended address records set a running upper offset. Once some data has been collected,
 * an offset that is not exactly the next 64 KiB segment ends the conversion early and returns the
 * bytes so far. Data whose offset plus record address is below 0x1000 is skipped. Any line that
 * does not start with a colon makes the whole result null.
 */
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{
    public class IntelHex2BinConverter
    {
        /// <summary>
        /// Processing the lines in hex file and 
        /// creating the bin file
        /// </summary>
        public static byte[] convert(string[] hexLines)
        {
            uint bytesOffset = 0;
            List<byte> bList = new List<byte>();

            foreach (string line in hexLines)
            {
                if (!line.StartsWith(":"))
                {
                    return null;
                }


                byte[] decoded = HexString.decode(line);
                // The decoded line has byte 0 as the length, bytes 1-2 as the big-endian address
                // and byte 3 as the record type, followed by the data.
                byte numOfBytes = decoded[0];
                UInt16 address = (UInt16)(decoded[1] * 256 + decoded[2]);
                byte recordType = decoded[3];

                switch (recordType)
                {
                    //Extended Linear Address Record
                    case 0x04:
                        uint tmpOffset = (uint)(decoded[4] * 256 + decoded[5]);
                        if (bList.Count > 0)
                        {
                            // Example: with bytesOffset 0x00010000, only an upper word of 0x0002
                            // is accepted. Any other value, including 0x0001 again, returns the
                            // bytes collected so far.
                            if (tmpOffset != (bytesOffset >> 16) + 1)
                            {
                                return bList.ToArray();
                            }
                        }
                        bytesOffset = tmpOffset << 16;
                        break;
                    case 0x02:
                        // A segment base is the 16-bit value shifted left by 4, so 0x1000 gives
                        // 0x10000. Only its bits above bit 16 are compared with the current
                        // offset.
                        uint tmpOffsetLow = (uint)((decoded[4] * 256 + decoded[5]) << 4);
                        if (bList.Count > 0)
                        {
                            if (tmpOffsetLow >> 16 != (bytesOffset >> 16) + 1)
                            {
                                return bList.ToArray();
                            }
                        }



                        bytesOffset = tmpOffsetLow;
                        break;
                    case 0:
                        // The address is used only for this threshold, not to place bytes. Kept
                        // data is appended in arrival order, so gaps between records are closed up
                        // rather than padded.
                        if (bytesOffset + address >= 0x1000)
                        {
                            for (int i = 0; i < numOfBytes; i++)
                            {
                                bList.Add(decoded[i + 4]);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }


            return bList.ToArray();
        }
    }
}
