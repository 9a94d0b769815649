using System.Linq;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Protocol
{
    /// <summary>
    /// The MSP430 bootloader's core commands: a mass erase, then the image as data blocks (command, 24-bit address,
    /// up to 16 bytes); the bootloader answers each with a message whose status 0 is success.
    /// </summary>
    public class MSP430 : FirmwareProtocolBase
    {
        private const byte RxDataBlock = 0x10;
        private const byte MassErase = 0x15;
        private const byte Message = 0x3B;
        private const byte Success = 0x00;
        private const int ChunkSize = 16;

        public MSP430(BleDeviceBase device, IntelHexData image) : base(device, image)
        {
        }

        public override bool ProgramFirmware()
        {
            // The erase comes first. A missing or failed answer stops before any data is written.
            if (!Ok(Request(MassErase)))
                return false;

            var chunks = Chunks(ChunkSize);
            for (int i = 0; i < chunks.Count; i++)
            {
                long address = chunks[i].Key;
                // The address goes low byte first in 24 bits, and bits above 23 are dropped:
                // 0x01C400 gives 00 C4 01.
                var packet = new byte[] { RxDataBlock, (byte)address, (byte)(address >> 8), (byte)(address >> 16) };
                if (!Ok(Request(packet.Concat(chunks[i].Value).ToArray())))
                    return false;
                ReportProgress(i + 1, chunks.Count);
            }
            return true;
        }

        private static bool Ok(byte[] answer)
        {
            // The answer needs at least its message byte and its status byte.
            return answer != null && answer.Length >= 2 && answer[0] == Message && answer[1] == Success;
        }
    }
}
