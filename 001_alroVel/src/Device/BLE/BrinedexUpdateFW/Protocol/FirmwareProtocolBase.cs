using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Protocol
{
    /// <summary>
    /// Programs an MCU image through the bootloader characteristic of a Brinedex device in boot mode: each request goes
    /// out as one write, and the bootloader answers it on the same characteristic.
    /// </summary>
    public abstract class FirmwareProtocolBase : dravivioEventRaiser
    {
        /// <summary>
        /// The milliseconds Request waits for the bootloader's answer after its write.
        /// </summary>
        private const int ResponseTimeout = 2000;

        protected readonly BleDeviceBase device;
        protected readonly IntelHexData image;
        /// <summary>
        /// ReceiveData sets it. It resets itself, so each answer releases one wait.
        /// </summary>
        private readonly AutoResetEvent responded = new AutoResetEvent(false);
        private byte[] response;

        protected dravivioWeakEvent<GenericValueAction<float>> _OnWriteProgressChanged;
        public event GenericValueAction<float> OnWriteProgressChanged
        {
            add { _OnWriteProgressChanged += value; }
            remove { _OnWriteProgressChanged -= value; }
        }

        protected FirmwareProtocolBase(BleDeviceBase device, IntelHexData image)
        {
            this.device = device;
            this.image = image;
        }

        /// <summary>
        /// Writes the image; false when the bootloader refuses a step or does not answer.
        /// </summary>
        public abstract bool ProgramFirmware();

        /// <summary>
        /// Data from any other characteristic is ignored. An answer that comes while no request
        /// waits still sets the event.
        /// </summary>
        public void ReceiveData(BleDeviceBase device, Guid characteristic, byte[] data)
        {
            if (characteristic != BleApi.GUID_CHAR_TALRODOR_BOOTLOADER)
                return;
            response = data;
            responded.Set();
        }

        /// <summary>
        /// Sends the packet and waits for the answer (null when none comes).
        /// </summary>
        protected byte[] Request(params byte[] packet)
        {
            // Cleared before the write, so an answer received before this request is never taken
            // as its answer.
            response = null;
            responded.Reset();
            if (!device.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_BOOTLOADER, packet, true, true))
                return null;
            // Null on timeout.
            return responded.WaitOne(ResponseTimeout) ? response : null;
        }

        /// <summary>
        /// The image's data in pieces of at most the given size, each with its address.
        /// </summary>
        protected List<KeyValuePair<long, byte[]>> Chunks(int size)
        {
            var chunks = new List<KeyValuePair<long, byte[]>>();
            foreach (var block in image.Blocks)
            {
                // A 40-byte block at 0x1000 with size 16 gives pieces at 0x1000, 0x1010 and 0x1020
                // of 16, 16 and 8 bytes. A piece never spans two blocks.
                for (int offset = 0; offset < block.Data.Length; offset += size)
                    chunks.Add(new KeyValuePair<long, byte[]>(block.StartAddress + offset, block.Data.Skip(offset).Take(size).ToArray()));
            }
            return chunks;
        }

        protected void ReportProgress(int done, int total)
        {
            // A fraction from 0 to 1. Callers report only inside their chunk loops, so total is
            // never 0 here.
            CallEvent(_OnWriteProgressChanged, (float)done / total);
        }
    }
}
