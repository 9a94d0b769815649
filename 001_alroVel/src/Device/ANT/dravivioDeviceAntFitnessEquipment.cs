using System;
using System.Linq;
using alroVel.Device.BLE;
using alroVel.Device.Command;
using alroVel.Device.PageReader;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// ANT+ fitness equipment (FE-C) trainer: its general (16) and trainer (25) pages give speed, heart rate, cadence and
    /// power; the target power (page 49) or the track slope (page 51) goes back as an acknowledged page every two seconds
    /// while the trainer sends, the user configuration (page 55) every five minutes.
    /// </summary>
    public class dravivioDeviceAntFitnessEquipment : dravivioDeviceAntPlus
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private const byte ReservedByte = 0xFF;
        private const double ResistanceSetIntervalInSec = 2;
        private const double UserConfigurationIntervalInSec = 300;

        private readonly dravivioDeviceFECReader reader = new dravivioDeviceFECReader();
        private int resistanceWat = 100;
        private float resistanceSlope;
        private dravivioDeviceTrainerControlMode resistanceMode = dravivioDeviceTrainerControlMode.PowerControl;
        private DateTime lastSendResistance = DateTime.MinValue;
        private DateTime lastSendUserSettings = DateTime.MinValue;

        public dravivioDeviceAntFitnessEquipment(dravivioDeviceAntInfo info) : base(info)
        {
        }

        protected override int Period
        {
            get { return dravivioDeviceAntDefine.ANT_PERIOD_FITNESS_EQUIPMENT; }
        }

        protected override void SetSupportedCommands()
        {
            supportedCommands = new[]
            {
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.SetSlope,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SetResistanceControlType
            };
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
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceSlope = (float)cmd.Parameter;
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
                    return true;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                    break;
            }
            lastSendResistance = DateTime.MinValue;
            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
            return true;
        }

        protected override void ReceiveRawData(byte[] data, ANT_Managed_Library.ANT_Channel channel)
        {
            var values = reader.ReceiveData(data);
            if (values != null)
                RecordValues(values, ReaderSource.FTMS);

            if (DateTime.Now.Subtract(lastSendUserSettings).TotalSeconds > UserConfigurationIntervalInSec)
            {
                var environment = Settings as dravivioDeviceUserDefinedEnvironment;
                Send(channel, BkoolBleController.UserConfigurationCommandWithUserWeight(environment?.User.Weight ?? 75, environment?.Bike.Weight ?? 10));
                lastSendUserSettings = DateTime.Now;
            }
            else if (DateTime.Now.Subtract(lastSendResistance).TotalSeconds > ResistanceSetIntervalInSec)
            {
                Send(channel, resistanceMode == dravivioDeviceTrainerControlMode.PowerControl
                    ? BkoolBleController.TargetPowerCommand(ReservedByte, resistanceWat)
                    : BkoolBleController.TrackResistanceCommand(ReservedByte, resistanceSlope, 0.004));
                lastSendResistance = DateTime.Now;
            }
        }

        private void Send(ANT_Managed_Library.ANT_Channel channel, byte[] page)
        {
            if (!channel.sendAcknowledgedData(page, 200))
                log.Warn($"FE-C page {page.First()} not acknowledged by {AntID}");
        }
    }
}
