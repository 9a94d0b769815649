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
        private const byte ReservedByte = 0xFF;
        private const double ResistanceSetIntervalInSec = 2;
        private const double UserConfigurationIntervalInSec = 300;

        private readonly dravivioDeviceFECReader reader = new dravivioDeviceFECReader();
        private int resistanceWat = 100;
        private float resistanceSlope;
        private dravivioDeviceTrainerControlMode resistanceMode = dravivioDeviceTrainerControlMode.PowerControl;
        private DateTime lastSendResistance = DateTime.MinValue;
        private DateTime lastSendUserSettings = DateTime.MinValue;

        public TacxBleController(BleDeviceBase device) : base(device)
        {
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            return base.GetSupportedCommands().Concat(new[]
            {
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.SetSlope,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SetResistanceControlType
            }).ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
                return false;

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceWat = (int)cmd.Parameter;
                    lastSendResistance = DateTime.MinValue;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceSlope = (float)cmd.Parameter;
                    lastSendResistance = DateTime.MinValue;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                    lastSendResistance = DateTime.MinValue;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
            }
            return true;
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            if (characteristic != BleApi.GUID_CHAR_TACX_FEC_READ)
                return;

            if (data.Length >= 12 && data[0] == AntSync)
                RecordData(reader.ReceiveData(data.Skip(4).Take(8).ToArray()), ReaderSource.FTMS);

            if (DateTime.Now.Subtract(lastSendUserSettings).TotalSeconds > UserConfigurationIntervalInSec)
            {
                var environment = Settings as dravivioDeviceUserDefinedEnvironment;
                Send(BkoolBleController.UserConfigurationCommandWithUserWeight(environment?.User.Weight ?? 75, environment?.Bike.Weight ?? 10));
                lastSendUserSettings = DateTime.Now;
            }
            else if (DateTime.Now.Subtract(lastSendResistance).TotalSeconds > ResistanceSetIntervalInSec)
            {
                Send(resistanceMode == dravivioDeviceTrainerControlMode.PowerControl
                    ? BkoolBleController.TargetPowerCommand(ReservedByte, resistanceWat)
                    : BkoolBleController.TrackResistanceCommand(ReservedByte, resistanceSlope, 0.004));
                lastSendResistance = DateTime.Now;
            }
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

        private void Send(byte[] page)
        {
            Device.WriteCharacteristicData(BleApi.GUID_CHAR_TACX_FEC_WRITE, AntMessage(page));
        }
    }
}
