using System;
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device
{
    /// <summary>
    /// The load of an FE-C trainer (over ANT+ or a BLE FE-C service): the target power (page 49) or the track slope
    /// (page 51) is due every two seconds while the trainer sends, the user configuration (page 55) every five minutes.
    /// </summary>
    public class dravivioDeviceFECControl
    {
        private const byte ReservedByte = 0xFF;

        public static readonly dravivioDeviceCommandType[] Commands =
        {
            dravivioDeviceCommandType.SetPower,
            dravivioDeviceCommandType.SetSlope,
            dravivioDeviceCommandType.GetResistanceControlType,
            dravivioDeviceCommandType.SetResistanceControlType
        };

        private int resistanceWat = 100;
        private float resistanceSlope;
        private dravivioDeviceTrainerControlMode resistanceMode = dravivioDeviceTrainerControlMode.PowerControl;
        private DateTime lastSendResistance = DateTime.MinValue;
        private DateTime lastSendUserSettings = DateTime.MinValue;

        /// <summary>
        /// Takes a load command and finishes it; false when its parameter is missing. Other commands are left as they are.
        /// </summary>
        public bool StartCommand(dravivioDeviceCommand cmd, Action<dravivioDeviceCommand, dravivioDeviceCommandResult> finish)
        {
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceWat = (int)cmd.Parameter;
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceSlope = (float)cmd.Parameter;
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    finish(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
                    return true;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                    break;
                default:
                    return true;
            }
            lastSendResistance = DateTime.MinValue;
            finish(cmd, new dravivioDeviceCommandResult(true));
            return true;
        }

        /// <summary>
        /// The page the trainer is due now (the user configuration from the device's settings), or null.
        /// </summary>
        public byte[] NextPage(dravivioIDeviceEnvironment settings)
        {
            if (DateTime.Now.Subtract(lastSendUserSettings).TotalSeconds > 300)
            {
                var environment = settings as dravivioDeviceUserDefinedEnvironment;
                lastSendUserSettings = DateTime.Now;
                return BkoolBleController.UserConfigurationCommandWithUserWeight(environment?.User.Weight ?? 75, environment?.Bike.Weight ?? 10);
            }
            if (DateTime.Now.Subtract(lastSendResistance).TotalSeconds <= 2)
                return null;
            lastSendResistance = DateTime.Now;
            return resistanceMode == dravivioDeviceTrainerControlMode.PowerControl
                ? BkoolBleController.TargetPowerCommand(ReservedByte, resistanceWat)
                : BkoolBleController.TrackResistanceCommand(ReservedByte, resistanceSlope, 0.004);
        }
    }
}
