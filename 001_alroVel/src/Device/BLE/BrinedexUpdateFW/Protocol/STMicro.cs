using System.Linq;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Protocol
{
    /// <summary>
    /// The STM32 bootloader's commands: each command byte goes with its complement, each address (32-bit, big-endian)
    /// and data block with their XOR checksum, and the bootloader acknowledges each step. A global erase, the image in
    /// blocks of 16 bytes (Write Memory), then Go to the image's start.
    /// </summary>
    public class STMicro : FirmwareProtocolBase
    {
        private const byte Ack = 0x79;
        private const byte WriteMemory = 0x31;
        private const byte Erase = 0x43;
        private const byte Go = 0x21;
        private const byte GlobalErase = 0xFF;
        private const int ChunkSize = 16;

        public STMicro(BleDeviceBase device, IntelHexData image) : base(device, image)
        {
        }

        public override bool ProgramFirmware()
        {
            // The Erase command, then the global-erase code with 0x00 as its checksum, each
            // acknowledged.
            if (!Command(Erase) || !Acked(GlobalErase, 0x00))
                return false;

            var chunks = Chunks(ChunkSize);
            for (int i = 0; i < chunks.Count; i++)
            {
                var data = chunks[i].Value;
                if (!Command(WriteMemory) || !Acked(WithChecksum(Address(chunks[i].Key))) ||
                    !Acked(WithChecksum(new[] { (byte)(data.Length - 1) }.Concat(data).ToArray())))
                    return false;
                ReportProgress(i + 1, chunks.Count);
            }
            // Go starts at the first block's address, so the image needs at least one block.
            return Command(Go) && Acked(WithChecksum(Address(image.Blocks[0].StartAddress)));
        }

        private bool Command(byte command)
        {
            // 0x31 goes as 31 CE.
            return Acked(command, (byte)~command);
        }

        private bool Acked(params byte[] packet)
        {
            var answer = Request(packet);
            return answer != null && answer.Length > 0 && answer[0] == Ack;
        }

        private static byte[] Address(long address)
        {
            return new[] { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address };
        }

        private static byte[] WithChecksum(byte[] data)
        {
            // The XOR of all bytes appended: 08 00 00 00 gets 08.
            return data.Concat(new[] { data.Aggregate((byte)0, (x, b) => (byte)(x ^ b)) }).ToArray();
        }
    }
}
