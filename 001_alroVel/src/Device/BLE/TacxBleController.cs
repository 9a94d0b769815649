using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Command;
using alroVel.Device.PageReader;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// A Tacx trainer over its FE-C service: the trainer's ANT+ fitness equipment pages come and go as ANT messages
    /// (sync, length, message id, channel, the 8-byte page, checksum) on the FE-C characteristics. The target power and
    /// the slope go out as the FE-C control pages (the same pages Bkool's trainers take), with the user's configuration.
    /// </summary>
    public class TacxBleController : BleDeviceController
    {
        private const byte AntSync = 0xA4;
        private const byte AntAcknowledgedData = 0x4F;
        private const byte AntChannel = 0x05;

        private readonly dravivioDeviceFECReader reader = new dravivioDeviceFECReader();
        private readonly dravivioDeviceFECControl control = new dravivioDeviceFECControl();

        public TacxBleController(BleDeviceBase device) : base(device)
        {
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            return base.GetSupportedCommands().Concat(dravivioDeviceFECControl.Commands).ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            return base.StartCommand(cmd) && control.StartCommand(cmd, FinishCommandWithResult);
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            if (characteristic != BleApi.GUID_CHAR_TACX_FEC_READ)
                return;

            if (data.Length >= 12 && data[0] == AntSync)
                RecordData(reader.ReceiveData(data.Skip(4).Take(8).ToArray()), ReaderSource.FTMS);

            byte[] page = control.NextPage(Settings);
            if (page != null)
                Device.WriteCharacteristicData(BleApi.GUID_CHAR_TACX_FEC_WRITE, AntMessage(page));
        }

        /// <summary>
        /// The page as an acknowledged ANT message.
        /// </summary>
        public static byte[] AntMessage(byte[] page)
        {
            var message = new List<byte> { AntSync, (byte)(page.Length + 1), AntAcknowledgedData, AntChannel };
            message.AddRange(page);
            message.Add(message.Aggregate((byte)0, (x, b) => (byte)(x ^ b)));
            return message.ToArray();
        }
    }
}
