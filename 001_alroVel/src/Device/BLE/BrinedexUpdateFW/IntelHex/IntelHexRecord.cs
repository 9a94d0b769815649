using System;
using System.Linq;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{
    /// <summary>
    /// One line of an Intel HEX file: ':', byte count, 16-bit address, record type, the data and a checksum that makes
    /// the sum of the line's bytes 0.
    /// </summary>
    public class IntelHexRecord
    {
        public IntelHexRecord(string line)
        {
            byte[] raw = HexString.decode(line.Trim());
            // raw[0] is the data byte count. A record is that count plus 5 bytes (count, two
            // address bytes, type, checksum), so 16 data bytes make 21.
            if (raw.Length < 5 || raw.Length != raw[0] + 5)
                throw new FormatException("Intel HEX record of a wrong length: " + line);
            // The checksum byte is included, so a valid line sums to 0 modulo 256.
            if (raw.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
                throw new FormatException("Intel HEX record with a wrong checksum: " + line);

            Address = raw[1] * 256 + raw[2];
            RecordType = raw[3];
            // Take(raw[0]) leaves out the trailing checksum.
            Data = raw.Skip(4).Take(raw[0]).ToArray();
        }

        public int Address { get; }

        public byte RecordType { get; }

        public byte[] Data { get; }
    }
}
