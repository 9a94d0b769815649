/*
 * Drives an Elite trainer over BLE by storing a target power or slope and writing it only from
 * ReceiveData, so incoming packets set the write cadence. StartCommand checks the command against
 * the control mode, stores the clamped value and reports success before anything is sent. On each
 * packet ReceiveData either writes the system weight or calls SendResistance, which rate-limits
 * brake writes with a Stopwatch. The fields ending in OnDevice hold what the last successful write
 * sent, and DeviceDisconnected clears them so every value is resent after reconnecting.
 */
using alroVel.Device.Command;
using alroVel.Device.PageReader;
using alroVel.Device.Trainer;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace alroVel.Device.BLE
{
    public class EliteBleController : BleDeviceController
    {
        public static readonly int MaxAlowedBikeWeight = 50; //kg
        public static readonly int MaxAlowedUserWeight = 150; //kg
        public static readonly int MinAllowedBikeWeigtht = 0; //kg
        public static readonly int MinAllowedUserWeight = 0; //kg

        /// <summary>
        /// Both gaps are in milliseconds and are compared strictly with Clock.ElapsedMilliseconds
        /// minus a stored timestamp. At exactly 10000 ms a write is not yet allowed.
        /// </summary>
        private static readonly long KeepAliveResistanceSetTimeGap = 30000; //30s
        private static readonly long MinimalResistanceSetTimeGap = 10000; //10s

        private dravivioDeviceTrainerControlMode currentControlMode;
        private double diameter;
        private int eventsPerTurn;
        /// <summary>
        /// These hold the Clock time of the last write attempt. A value of zero measures the gap
        /// from construction: nothing is sent in the first 10 s, and after that a reset to zero
        /// lets the next packet write.
        /// </summary>
        private long lastResistanceSetTimestamp;
        private long lastSystemWeightSetTimestamp;
        private int targetPower = 100;
        private bool supportSystemWeigthSettings;
        /// <summary>
        /// Null means the device value is unknown. Lifted comparisons such as targetPower !=
        /// targetPowerOnDevice are then true, so the next packet allowed by the timing rules writes
        /// the value.
        /// </summary>
        private int? systemWeightOnDevice;
        private int? targetPowerOnDevice;
        private double targetSlope;
        private double? targetSlopeOnDevice;
        private double wheelVersSensorRatio;

        /// <summary>
        /// The Clock starts here, so all timestamps are relative to construction. ELITE_SMART1
        /// reads the diameter (divided by 1000) and events per turn; ELITE_POWER1 reads only the
        /// wheel/sensor ratio. Any other class leaves all three at zero. A FormatException is
        /// logged, and the fields not yet read keep their defaults.
        /// </summary>
        public EliteBleController(BleDeviceBase device, dravivioTrainerType trainerType) : base(device)
        {
            Clock = Stopwatch.StartNew();
            try
            {
                if (trainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1)
                {
                    diameter = trainerType.GetFloatParameter("diameter") / 1000;
                    eventsPerTurn = (int)trainerType.GetFloatParameter("eventsperturn");
                    wheelVersSensorRatio = 0;
                }
                else if (trainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_POWER1)
                {
                    wheelVersSensorRatio = trainerType.GetFloatParameter("wheelsensorratio");
                }
            }
            catch (FormatException e)
            {
                log.Error("ELITE trainer initialization parsing error", e);
            }
        }

        private Stopwatch Clock { get; }
        private double CurrentBikeWeight => (Settings as dravivioDeviceUserDefinedEnvironment)?.User.Bike.Weight ?? (float)11;

        /// <summary>
        /// Falls back to Settings.Weight and then to 75 when Settings is null or not a user-defined
        /// environment. In the same cases the bike weight falls back to 11.
        /// </summary>
        private double CurrentUserWeight => (Settings as dravivioDeviceUserDefinedEnvironment)?.User.Weight ?? Settings?.Weight ?? 75;

        /// <summary>
        /// Clamps both weights to 0..150 and truncates the sum to int, so 80.6 and 9.5 give 90.
        /// ShouldSetSystemWeight compares this sum with systemWeightOnDevice.
        /// </summary>
        public static int GetSystemWeight(double userWeight, double bikeWeight)
        {
            return (int)(MathHelper.Clamp(userWeight, MinAllowedUserWeight, MaxAlowedUserWeight) + MathHelper.Clamp(bikeWeight, MinAllowedUserWeight, MaxAlowedUserWeight));
        }

        /// <summary>
        /// Builds a 7-byte frame. It starts with opcode 0x02, then the slope as (slope + 200) *
        /// 100, clamped to 0..45000, in two BitConverter bytes. Four truncated, clamped and scaled
        /// coefficient bytes follow. With SetTargetSlope's values and slope 5: 20500 = 0x5014 gives
        /// 0x14 and 0x50 on a little-endian host, then 80, 51, 127 (zero wind shifted by 127) and
        /// 100.
        /// </summary>
        public static byte[] SimulationModeCommand(double slope, double rollingCoef, double windCoef, double windSpeed, double dragFactor)
        {
            var slopeBytes = BitConverter.GetBytes((ushort)MathHelper.Clamp((slope + 200) * 100, 0, 0xAFC8));
            var rollingResistanceCoef = (byte)(MathHelper.Clamp(rollingCoef, 0, 0.0127d) * 20000);
            var windResistanceCoef = (byte)(MathHelper.Clamp(windCoef, 0, 1.86) * 100);
            var r_windSpeed = (byte)(MathHelper.Clamp(windSpeed, -127, 127) + 127);
            var windDragCoef = (byte)(MathHelper.Clamp(dragFactor, 0, 1) * 100);

            return new byte[]
            {
                0x02,
                slopeBytes[0],
                slopeBytes[1],
                rollingResistanceCoef,
                windResistanceCoef,
                r_windSpeed,
                windDragCoef
            };
        }

        /// <summary>
        /// Produces two bytes and no opcode: the user weight clamped to 0..150 and the bike weight
        /// clamped to 0..50, each truncated. For example, 80.6 and 9.5 give 80 and 9.
        /// </summary>
        public static byte[] SystemWeightCommand(double userWeight, double bikeWeight)
        {
            var r_userWeight = (byte)MathHelper.Clamp(userWeight, MinAllowedUserWeight, MaxAlowedUserWeight);
            var r_bikeWeight = (byte)MathHelper.Clamp(bikeWeight, MinAllowedBikeWeigtht, MaxAlowedBikeWeight);

            return new[] { r_userWeight, r_bikeWeight };
        }

        /// <summary>
        /// The frame is opcode 0x00 followed by the power, clamped to 0..4000, in two bytes. For
        /// example, 250 gives 0x00, 0xFA, 0x00 on a little-endian host.
        /// </summary>
        public static byte[] TargetPowerCommand(int targetPower)
        {
            var powerBytes = BitConverter.GetBytes(RawPower(targetPower));

            return new byte[] { 0x00, powerBytes[0], powerBytes[1] };
        }

        /// <summary>
        /// Forgets weight support, so ReceiveData detects it again and raises the change event
        /// again. The targets and the control mode are kept.
        /// </summary>
        public override void DeviceDisconnected()
        {
            base.DeviceDisconnected();

            supportSystemWeigthSettings = false;
            targetSlopeOnDevice = null;
            targetPowerOnDevice = null;
            systemWeightOnDevice = null;
            lastSystemWeightSetTimestamp = 0;
            lastResistanceSetTimestamp = 0;
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var supportedCommands = new List<dravivioDeviceCommandType>();
            supportedCommands.AddRange(base.GetSupportedCommands());
            supportedCommands.AddRange(new[]
            {
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.GetResistanceControlType
            });

            if (supportSystemWeigthSettings)
            {
                supportedCommands.AddRange(new[]
                {
                    dravivioDeviceCommandType.SetResistanceControlType,
                    dravivioDeviceCommandType.SetSlope
                });
            }

            return supportedCommands.ToArray();
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            // The reader's circumference is set before base.ReceiveData runs, and it is set again
            // on every packet.
            if (characteristic == BleApi.GUID_CHAR_COMBO || characteristic == BleApi.GUID_CHAR_POWER)
            {
                if (readers.ContainsKey(characteristic))
                {
                    SetUpEliteSpeedReader(readers[characteristic] as IPageReaderCirmcumference);
                }
            }

            if (!supportSystemWeigthSettings && Device.SupportCharacterictic(BleApi.GUID_CHAR_ELITE_SYSTEM_WEIGHT))
            {
                supportSystemWeigthSettings = true;
                OnSupportedCommandsChanged();
            }

            base.ReceiveData(characteristic, data);

            var currentUserWeight = CurrentUserWeight;
            var currentBikeWeight = CurrentBikeWeight;

            // Each packet writes at most one thing: when a weight update is due it takes this
            // packet, and the resistance goes out on a later one.
            if (ShouldSetSystemWeight(CurrentUserWeight, CurrentBikeWeight))
            {
                SetSystemWeight(currentUserWeight, currentBikeWeight);
            }
            else
            {
                SendResistance();
            }
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }

            var commandType = cmd.CommandType;

            switch (commandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    // In the wrong mode the command is refused, not deferred. The value is only
                    // stored, clamped to 0..4000, so success means accepted rather than applied.
                    if (cmd.Parameter == null || currentControlMode != dravivioDeviceTrainerControlMode.PowerControl)
                    {
                        return false;
                    }

                    if (targetPower != (int)cmd.Parameter)
                    {
                        targetPower = RawPower((int)cmd.Parameter);
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                    break;
                case dravivioDeviceCommandType.SetSlope:
                    if ((supportSystemWeigthSettings && cmd.Parameter == null) || currentControlMode != dravivioDeviceTrainerControlMode.SlopeControl)
                    {
                        return false;
                    }

                    // The parameter must be a boxed float. It is rounded to two decimals, so 3.456
                    // becomes 3.46, and it is only stored for SendResistance to send.
                    var newTargetSlope = (float)cmd.Parameter;
                    if (targetSlope != newTargetSlope)
                    {
                        targetSlope = Math.Round(newTargetSlope, 2);
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, currentControlMode));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }

                    // A change zeroes the resistance timestamp and forgets the device power, so
                    // the new target can go out on the next packet.
                    if (currentControlMode != (dravivioDeviceTrainerControlMode)cmd.Parameter)
                    {
                        currentControlMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                        lastResistanceSetTimestamp = 0;
                        targetPowerOnDevice = null;
                    }

                    // The result flag is true only when PowerControl was requested; the mode is
                    // stored either way.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult((dravivioDeviceTrainerControlMode)cmd.Parameter == dravivioDeviceTrainerControlMode.PowerControl));

                    break;
            }

            return true;
        }

        /// <summary>
        /// With a positive ratio, the settings circumference is divided by the ratio, so 2.1 / 2
        /// gives 1.05. Otherwise the circumference is π·diameter/eventsPerTurn, so diameter 0.07
        /// with 2 events gives about 0.11.
        /// </summary>
        protected virtual void SetUpEliteSpeedReader(IPageReaderCirmcumference reader)
        {
            if (wheelVersSensorRatio > 0)
            {
                reader.Circumference = Settings.Circumference / wheelVersSensorRatio;
            }
            else
            {
                reader.Circumference = Math.PI * diameter * (1d / eventsPerTurn);
            }
        }

        private static int RawPower(int power)
        {
            return MathHelper.Clamp(power, 0, 0xFA0);
        }

        private void SendResistance()
        {
            // Suppose the last write was at 5 s and a new target arrives at 12 s: the write waits
            // for the first packet after 15 s. An unchanged target is rewritten on the first
            // packet after 35 s. Other control modes send nothing.
            var timeFromLastSetResistance = Clock.ElapsedMilliseconds - lastResistanceSetTimestamp;

            switch (currentControlMode)
            {
                case dravivioDeviceTrainerControlMode.PowerControl:
                    if ((targetPower != targetPowerOnDevice && timeFromLastSetResistance > MinimalResistanceSetTimeGap) ||
                        timeFromLastSetResistance > KeepAliveResistanceSetTimeGap)
                    {
                        SetTargetPower(targetPower);
                    }

                    break;

                case dravivioDeviceTrainerControlMode.SlopeControl:
                    if ((targetSlope != targetSlopeOnDevice && timeFromLastSetResistance > MinimalResistanceSetTimeGap) ||
                        timeFromLastSetResistance > KeepAliveResistanceSetTimeGap)
                    {
                        SetTargetSlope(targetSlope);
                    }

                    break;
            }
        }

        /// <summary>
        /// Does nothing unless the device is connected. The timestamp is taken before the write, so
        /// a failed write still delays the next attempt, while the shadow value changes only on
        /// success. SetTargetPower and SetTargetSlope follow the same pattern.
        /// </summary>
        private void SetSystemWeight(double userWeight, double bikeWeight)
        {
            if (Device.ConnectionStatus == dravivioDeviceConnectionStatus.CONNECTED)
            {
                lastSystemWeightSetTimestamp = Clock.ElapsedMilliseconds;
                var command = SystemWeightCommand(userWeight, bikeWeight);

                if (Device.WriteCharacteristicData(BleApi.GUID_CHAR_ELITE_SYSTEM_WEIGHT, command, true, true))
                {
                    systemWeightOnDevice = GetSystemWeight(userWeight, bikeWeight);
                }
            }
        }

        private void SetTargetPower(int targetPower)
        {
            if (Device.ConnectionStatus == dravivioDeviceConnectionStatus.CONNECTED)
            {
                lastResistanceSetTimestamp = Clock.ElapsedMilliseconds;
                var command = TargetPowerCommand(targetPower);

                if (Device.WriteCharacteristicData(BleApi.GUID_CHAR_ELITE_BRAKE, command, true, true))
                {
                    targetPowerOnDevice = targetPower;
                }
            }
        }

        private void SetTargetSlope(double targetSlope)
        {
            if (Device.ConnectionStatus == dravivioDeviceConnectionStatus.CONNECTED)
            {
                lastResistanceSetTimestamp = Clock.ElapsedMilliseconds;
                // The simulation frame uses fixed coefficients: rolling 0.004, wind 0.51, wind
                // speed 0 and drag 1.
                var command = SimulationModeCommand(targetSlope, 0.004, 0.51, 0, 1f);

                if (Device.WriteCharacteristicData(BleApi.GUID_CHAR_ELITE_BRAKE, command, true, true))
                {
                    targetSlopeOnDevice = targetSlope;
                }
            }
        }

        private bool ShouldSetSystemWeight(double userWeigth, double bikeWeight)
        {
            // A weight write is due only in slope mode, when the sum of the current weights
            // differs from the last written sum or none has been written, and only after more than
            // 10 s since the last weight write.
            var timeFromLastSystemWeightSet = Clock.ElapsedMilliseconds - lastSystemWeightSetTimestamp;

            if (currentControlMode == dravivioDeviceTrainerControlMode.SlopeControl &&
                systemWeightOnDevice != GetSystemWeight(CurrentUserWeight, CurrentBikeWeight))
            {
                return timeFromLastSystemWeightSet > MinimalResistanceSetTimeGap;
            }

            return false;
        }
    }
}
