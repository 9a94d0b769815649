/*
 * Controls a BLE smart trainer that uses two characteristics. Simulation frames are written to the
 * fast-change one, and target-power and user-configuration frames to the slow-change one. The
 * trainer's notifications on both are cached and then compared with what the controller wants. A
 * write happens only when the trainer reports a different value, or as a keep-alive every 30 s.
 * Each write is spaced more than 1 s after the previous resistance write. StartCommand only stores
 * targets, and ReceiveData does all sending after each notification. When the connection drops,
 * the constructor's subscription clears every timestamp and cached reading, so the next session
 * resends everything.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Command;

namespace alroVel.Device.BLE
{
    public class JetBlackBleController : BleDeviceController
    {
        /// <summary>
        /// When the trainer already reports the wanted value, the same frame is resent only after
        /// this many seconds.
        /// </summary>
        private const float JetBlackResistanceKeepAliveIntervalInSec = 30;
        /// <summary>
        /// When the trainer's value differs from the target, writes are spaced more than this many
        /// seconds apart.
        /// </summary>
        private const float JetBlackResistanceSetIntervalInSec = 1f;
        /// <summary>
        /// Caps how fast a recorded power reading may rise, in watts per second, relative to
        /// lastInstantPowerValue.
        /// </summary>
        private const ushort MaxAllowedInstantPowerChangePerSecond = 75;
        private UInt16? lastInstantPowerValue;
        private DateTime lastInstatPowerTimestamp = DateTime.MinValue;
        private DateTime lastSendResistance = DateTime.MinValue;
        private DateTime lastSendUserSettings = DateTime.MinValue;
        private DateTime lastSendWindResistance = DateTime.MinValue;
        private DateTime lastUserConfigurationSend = DateTime.MinValue;
        /// <summary>
        /// Grade as last reported raw by the fast-change characteristic. SendResistance compares it
        /// with the encoded slope target.
        /// </summary>
        private UInt16? lastRawGradeOnSensor;
        /// <summary>
        /// Latest decoded slow-change notification. It supplies the trainer's raw weights, wheel
        /// diameter and target power for comparisons, and null means nothing has been received yet.
        /// </summary>
        private Characteristicdata.BleJetBlackSlowChange lastSlowChangeSensorData;
        private int resistanceWat = 25;
        private float resistanceSlope;
        private bool slopeMode;

        /// <summary>
        /// Subscribes to connection changes of the wrapped device, so the cached state is cleared
        /// whenever it leaves the Connected state.
        /// </summary>
        public JetBlackBleController(BleDeviceBase device)
            : base(device)
        {
            Device.ConnectionStatusChanged += this.ControlledDevice_ConnectionStatusChanged;
        }

        public static Byte[] SimulationModeCommand(double slope, double rollingResistanceCoef, double windResistanceCoef,
            double windSpeed, double draftingFactor)
        {
            // Only bytes 8–13 are set, and all other bytes of the 20-byte template stay 0xFF.
            // Slope is in percent, clamped to ±200, and encoded as × 100 + 20000. Example: 5 gives
            // 20500, so bytes 11–12 are 0x14, 0x50.
            var template = ControlComandMessageTemplate();
            byte rawWindResistanceCoef = (byte)(MathHelper.Clamp(windResistanceCoef, 0, 1.86) * 100);
            byte rawWindSpeed = (byte)(MathHelper.Clamp(windSpeed, -35, 35) * 3.6 + 127);
            byte rawDraftingFactor = (byte)(MathHelper.Clamp(draftingFactor, 0, 1) * 100);
            UInt16 rawCurrentSlope = (UInt16)(MathHelper.Clamp(slope, -200, 200) * 100 + 20000);
            byte rawRollingResistance = (byte)(MathHelper.Clamp(rollingResistanceCoef, 0, 0.0127) * 20000);
            template[8] = rawWindResistanceCoef;
            template[9] = rawWindSpeed;
            template[10] = rawDraftingFactor;
            template[11] = (byte)(rawCurrentSlope & 0xFF);
            template[12] = (byte)((rawCurrentSlope & 0xFF00) >> 8);
            template[13] = rawRollingResistance;
            return template;
        }

        public static Byte[] TargetPowerCommand(int targetPower)
        {
            // The watts are clamped to 0–4000 and scaled by 4 into little-endian bytes 2–3.
            // Example: 250 W gives 1000, so the bytes are 0xE8, 0x03.
            var template = ControlComandMessageTemplate();
            var rawTargetPower = MathHelper.Clamp(targetPower, 0, 4000) * 4;
            template[2] = (byte)(rawTargetPower & 0xFF);
            template[3] = (byte)((rawTargetPower & 0xFF00) >> 8);
            return template;
        }

        public static Byte[] UserConfigurationCommand(double userWeight, double bikeWeight, double wheelDiameter)
        {
            // Fills bytes 5–9 using the same weight encoding as the user frame, plus the wheel
            // diameter (clamped to 2.54) × 100. The default diameter used by this class encodes as
            // 66.
            var template = ControlComandMessageTemplate();
            UInt16 rawUserBodyWeight = (UInt16)(MathHelper.Clamp(userWeight, 0, 655) * 100);
            UInt16 rawBikeWeight = (UInt16)(MathHelper.Clamp(bikeWeight, 0, 50) * 20);
            byte rawWheelDiameter = (byte)(MathHelper.Clamp(wheelDiameter, 0, 2.54) * 100);
            template[5] = (byte)(rawUserBodyWeight & 0xFF);
            template[6] = (byte)((rawUserBodyWeight & 0xFF00) >> 8);
            template[7] = (byte)((rawBikeWeight & 0xF) << 4);
            template[8] = (byte)((rawBikeWeight & 0xFF0) >> 4);
            template[9] = rawWheelDiameter;
            return template;
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> AllCommands = new List<dravivioDeviceCommandType>();
            AllCommands.AddRange(base.GetSupportedCommands());
            AllCommands.AddRange(new dravivioDeviceCommandType[]
            {
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.SetSlope,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SetResistanceControlType,
            });
            return AllCommands.ToArray();
        }

        /// <summary>
        /// Fast-change notifications are recorded and their grade cached, while slow-change ones
        /// are only cached. Every notification, whichever characteristic it comes from, then
        /// triggers either a user-configuration write or a resistance check, and is always passed
        /// to the base.
        /// </summary>
        public override void ReceiveData(Guid characteristic, Byte[] data)
        {
            if (characteristic == BleApi.GUID_CHAR_JETBLACK_FAST_CHANGE)
            {
                Characteristicdata.BleJetBlackFastChange res = new Characteristicdata.BleJetBlackFastChange(data);
                if (res.InstantPower != null)
                {
                    UInt16 power = res.InstantPower.Value;
                    if (lastInstantPowerValue != null)
                    {
                        var now = DateTime.Now;
                        var delay = now.Subtract(lastInstatPowerTimestamp);
                        // Example: with a previous value of 200 W recorded 2 s earlier, a reading
                        // of 500 W is recorded as 200 + 2 × 75 = 350 W. Readings at or below the
                        // cap pass unchanged.
                        power = Math.Min(power, (UInt16)(lastInstantPowerValue.Value + delay.TotalSeconds * MaxAllowedInstantPowerChangePerSecond));
                    }
                    RecordData(new dravivioAttributeValue[] { new dravivioAttributeValue(dravivioAttribute.Power, power) }, ReaderSource.JetBlack);
                }
                if (res.InstantSpeed.HasValue)
                    RecordData(new dravivioAttributeValue[] { new dravivioAttributeValue(dravivioAttribute.Speed, res.InstantSpeed.Value) }, ReaderSource.JetBlack);
                if (res.InstantCadence != null)
                    RecordData(new dravivioAttributeValue[] { new dravivioAttributeValue(dravivioAttribute.Cadence, res.InstantCadence.Value) }, ReaderSource.JetBlack);
                // The raw value is kept, not the decoded grade, so it can be compared exactly with
                // the encoded slope in SendResistance.
                if (res.Grade != null)
                    lastRawGradeOnSensor = res.RawGrade;
            }
            else
                if (characteristic == BleApi.GUID_CHAR_JETBLACK_SLOW_CHANGE)
                lastSlowChangeSensorData = new Device.BLE.Characteristicdata.BleJetBlackSlowChange(data);

            // User configuration takes precedence, so a notification that sends it skips the
            // resistance check.
            if (NeedSendUserConfiguration())
                SendUserData();
            else
                SendResistance();
            base.ReceiveData(characteristic, data);
        }

        /// <summary>
        /// Unlike BkoolBleController, this checks support itself. Only commands outside the four
        /// handled here go to the base, whose result is ignored, so any supported non-null command
        /// returns true.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (cmd == null || !this.GetSupportedCommands().Contains(cmd.CommandType))
                return false;
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                        return false;
                    // Resetting lastSendResistance makes the delay huge, so the next notification
                    // passes both the 1 s and 30 s checks and writes at once.
                    if (resistanceWat != (int)cmd.Parameter)
                    {
                        resistanceWat = (int)cmd.Parameter;

                        if (slopeMode == false)
                            lastSendResistance = DateTime.MinValue;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                        return false;
                    if (resistanceSlope != (float)cmd.Parameter)
                    {
                        resistanceSlope = (float)cmd.Parameter;
                        if (slopeMode)
                            lastSendResistance = DateTime.MinValue;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, slopeMode ? dravivioDeviceTrainerControlMode.SlopeControl : dravivioDeviceTrainerControlMode.ResistanceControl));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                        return false;
                    slopeMode = (dravivioDeviceTrainerControlMode)cmd.Parameter == dravivioDeviceTrainerControlMode.SlopeControl;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                default:
                    base.StartCommand(cmd);
                    break;
            }
            return true;
        }

        /// <summary>
        /// A fresh array on each call, so the builders can overwrite bytes without affecting one
        /// another. Unused fields keep the value 0xFF.
        /// </summary>
        private static byte[] ControlComandMessageTemplate()
        {
            byte[] data = new byte[20];
            for (int i = 0; i < data.Length; i++)
                data[i] = 0xFF;
            return data;
        }

        private void ControlledDevice_ConnectionStatusChanged(dravivioDevice dev)
        {
            if (dev.ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                lastSendResistance = DateTime.MinValue;
                lastSendUserSettings = DateTime.MinValue;
                lastSendWindResistance = DateTime.MinValue;
                lastInstatPowerTimestamp = DateTime.MinValue;
                lastUserConfigurationSend = DateTime.MinValue;
                lastSlowChangeSensorData = null;
                lastRawGradeOnSensor = null;
                lastInstantPowerValue = null;
            }
        }

        /// <summary>
        /// With no complete slow-change reading, the frame is resent every 5 s until the trainer
        /// reports all three values. After that it is sent only when a raw value the trainer
        /// reports differs from the encoding of the settings, or of the defaults of 75 kg, 11 kg
        /// and the default diameter, and 5 s have passed. The defaults encode as 7500, 220 and 66.
        /// </summary>
        private bool NeedSendUserConfiguration()
        {
            var now = DateTime.Now;
            var delay = now.Subtract(lastUserConfigurationSend);

            if (lastSlowChangeSensorData == null ||
                lastSlowChangeSensorData.UserWeight == null ||
                lastSlowChangeSensorData.BikeWeight == null ||
                lastSlowChangeSensorData.WheelDiameter == null)
            {
                return delay.TotalSeconds > 5; // force to send data
            }
            UInt16 currentUserWeight = (UInt16)(MathHelper.Clamp(75, 0, 655) * 100);
            UInt16 currentBikeWeight = (UInt16)(MathHelper.Clamp(11, 0, 50) * 20);
            byte currentBikeDiameter = (byte)(MathHelper.Clamp(0.6684507306295642, 0, 2.54) * 100);

            if (Settings != null)
            {
                var user = Settings as dravivioDeviceUserDefinedEnvironment;
                currentUserWeight = (UInt16)(MathHelper.Clamp(user.User.Weight, 0, 655) * 100);
                currentBikeWeight = (UInt16)(MathHelper.Clamp(user.Bike.Weight, 0, 50) * 20);
                // The diameter is the bike perimeter divided by π, encoded the same way as in
                // UserConfigurationCommand.
                currentBikeDiameter = (byte)(MathHelper.Clamp(user.Bike.Perimeter/Math.PI, 0, 2.54) * 100);
            }
            return ((lastSlowChangeSensorData.RawBikeWeight != currentBikeWeight ||
                lastSlowChangeSensorData.RawUserWeight != currentUserWeight || 
                lastSlowChangeSensorData.RawWheelDiameter != currentBikeDiameter) && delay.TotalSeconds > 5);
        }

        private void SendResistance()
        {
            var delay = DateTime.Now.Subtract(lastSendResistance);
            if (slopeMode)
            {
                UInt16 rawCurrentSlope = (UInt16)(MathHelper.Clamp(resistanceSlope, -200, 200) * 100 + 20000);
                // Grade writes go to the fast-change characteristic. A mismatch or an unknown
                // grade writes when more than 1 s has passed. A matching grade is rewritten only
                // after 30 s.
                if (lastRawGradeOnSensor == null || lastRawGradeOnSensor.Value != rawCurrentSlope)
                {
                    if (delay.TotalSeconds > JetBlackResistanceSetIntervalInSec)
                    {
                        Device.WriteCharacteristicData(BleApi.GUID_CHAR_JETBLACK_FAST_CHANGE,
                            SimulationModeCommand(resistanceSlope, 0.004f, 0.51, 0, 1));
                        lastSendResistance = DateTime.Now;
                    }
                }
                else
                if (delay.TotalSeconds > JetBlackResistanceKeepAliveIntervalInSec)
                {
                    Device.WriteCharacteristicData(BleApi.GUID_CHAR_JETBLACK_FAST_CHANGE,
                        SimulationModeCommand(resistanceSlope, 0.004f, 0.51, 0, 1));
                    lastSendResistance = DateTime.Now;
                }
            }
            else
            {
                // The target is encoded without the 0–4000 clamp used by TargetPowerCommand, so
                // for watts outside that range the comparison never matches and the frame is
                // rewritten about every second.
                UInt16 rawTargetPower = (UInt16)(resistanceWat * 4);
                if (lastSlowChangeSensorData == null || lastSlowChangeSensorData.RawTargetPower != rawTargetPower)
                {
                    if (delay.TotalSeconds > JetBlackResistanceSetIntervalInSec)
                    {
                        Device.WriteCharacteristicData(BleApi.GUID_CHAR_JETBLACK_SLOW_CHANGE,
                            TargetPowerCommand(resistanceWat));
                        lastSendResistance = DateTime.Now;
                    }
                }
                else
                {
                    if (delay.TotalSeconds > JetBlackResistanceKeepAliveIntervalInSec)
                    {
                        Device.WriteCharacteristicData(BleApi.GUID_CHAR_JETBLACK_SLOW_CHANGE,
                            TargetPowerCommand(resistanceWat));
                        lastSendResistance = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Uses 75 kg, 11 kg and the default diameter unless settings are present, and encodes the
        /// diameter as perimeter divided by π. Updating lastUserConfigurationSend starts the 5 s
        /// wait checked by NeedSendUserConfiguration.
        /// </summary>
        private void SendUserData()
        {
            double userWeight = 75;
            double bikeWeight = 11;
            double bikeDiameter = 0.6684507306295642;

            if (Settings != null)
            {
                var user = Settings as dravivioDeviceUserDefinedEnvironment;

                userWeight = user.User.Weight;
                bikeWeight = user.Bike.Weight;
                bikeDiameter = user.Bike.Perimeter / Math.PI;
            }

            Device.WriteCharacteristicData(BleApi.GUID_CHAR_JETBLACK_SLOW_CHANGE,
                UserConfigurationCommand(userWeight, bikeWeight, bikeDiameter));
            lastSendUserSettings = DateTime.Now;
            lastUserConfigurationSend = DateTime.Now;
        }
    }
}
