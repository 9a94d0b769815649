/*
 * Shared DFU constants, giving the packets per receipt notification and the bytes per packet, plus
 * a helper that serialises unsigned 32-bit values.
 */
namespace alroVel.Device.BLE.BrinedexUpdateFW.NordicDFU
{
    public class Utility
    {
        public const int PACKETS_NOTIFICATION_INTERVAL = 10;
        public const int PACKET_SIZE = 20;

        public static byte[] GetBytes(uint[] sourceData)
        {
            // Writes each value little-endian in 4 bytes, so 0x01020304 becomes 04 03 02 01.
            byte[] bytes = new byte[sourceData.Length * 4];
            for (int i = 0; i < sourceData.Length; i++)
            {
                bytes[(i * 4) + 3] = (byte)((sourceData[i] & 0xFF000000) >> 24);
                bytes[(i * 4) + 2] = (byte)((sourceData[i] & 0x00FF0000) >> 16);
                bytes[(i * 4) + 1] = (byte)((sourceData[i] & 0x0000FF00) >> 8);
                bytes[i * 4] = (byte)(sourceData[i] & 0x000000FF);
            }

            return bytes;
        }


    }
}
