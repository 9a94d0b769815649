/*
 * Drives a BLE smart trainer by writing command frames to one command characteristic, and records
 * the cadence, power and speed it reports. Callers set the target through StartCommand, which only
 * stores watts, slope or mode and may clear the resistance timestamp. Incoming notifications drive
 * all writes: after each one, ReceiveData sends either the rider and bike weights or the current
 * resistance. Throttling rests on three timestamps: user data at least every 300 s or on a weight
 * change, wind resistance every 60 s in slope mode, and resistance no more than once per 2 s. The
 * static builders encode each 8-byte frame.
 */
using log4net;
using System;
using System.Collections.Generic;
using alroVel.Device.Command;

namespace alroVel.Device.BLE
{
    public class BkoolBleController : BleDeviceController
    {
        /// <summary>
        /// Written as the second byte of every target power, wind and track resistance frame; the
        /// user configuration frame does not carry it.
        /// </summary>
        public const byte BkoolSensorSydenorPartnerID = 45;
        /// <summary>
        /// SendResistance skips a write when the previous one is younger than this many seconds.
        /// </summary>
        private const float BkoolResistanceSetIntervalInSec = 2f;
        /// <summary>
        /// Target in watts for resistance-control mode; starts at 25 until SetPower changes it.
        /// </summary>
        protected int resistanceWat = 25;
        /// <summary>
        /// Slope in percent, used only while slopeMode is true; TrackResistanceCommand scales it by
        /// 0.01.
        /// </summary>
        protected float resistanceSlope;
        /// <summary>
        /// False selects target-power control and true selects slope control;
        /// SetResistanceControlType sets it and GetResistanceControlType reports it.
        /// </summary>
        private bool slopeMode;

        /// <summary>
        /// Updated from bit 0x10 of every status notification.
        /// </summary>
        private bool trainerLocked;

        /// <summary>
        /// Each value is the opcode written as byte 0 of the matching command frame.
        /// </summary>
        private enum dravivioBleBkoolSensorControlCommand
        {
            UserConfiguration = 55,
            TargetPower = 49,
            WindResistace = 50,
            TrackResistance = 51
        }

        /// <summary>
        /// DateTime.MinValue means "never sent": the elapsed time is then huge, so the next
        /// notification sends immediately.
        /// </summary>
        private DateTime lastSendUserSettings = DateTime.MinValue;
        private DateTime lastSendWindResistance = DateTime.MinValue;
        private DateTime lastSendResistance = DateTime.MinValue;
        /// <summary>
        /// Last weights written to the trainer. NeedSetUserData compares the settings against them,
        /// and SendUserData falls back to them when no user-defined environment is set.
        /// </summary>
        private float lastSendUserWeight = 75.0f;
        private float lastSendBikeWeight = 10.0f;
        public BkoolBleController(BleDeviceBase device) : base(device)
        {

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
        /// The base class must accept the command first. A null parameter returns false without
        /// finishing the command. Commands outside the switch still return true once the base has
        /// accepted them.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
                return false;

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                        return false;
                    // The parameter is unboxed as int. Nothing is reset when the value is
                    // unchanged, so repeating a command does not force a write.
                    if (resistanceWat != (int)cmd.Parameter)
                    {
                        resistanceWat = (int)cmd.Parameter;

                        // Clearing the timestamp lets the next notification write the new target
                        // without the 2 s wait, but only when the change affects the active mode.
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
                    // Switching mode leaves lastSendResistance as it is, so the other mode's first
                    // frame still respects the 2 s spacing.
                    slopeMode = (dravivioDeviceTrainerControlMode)cmd.Parameter == dravivioDeviceTrainerControlMode.SlopeControl;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns true when either weight in the settings differs from the last one sent, or when
        /// more than 300 s have passed. Because the timestamp starts at MinValue, the first check
        /// after creation is always true.
        /// </summary>
        private bool NeedSetUserData()
        {
            var delay = DateTime.Now.Subtract(lastSendUserSettings);
            bool send = false;

            if (Settings != null)
            {
                if (Settings is dravivioDeviceUserDefinedEnvironment e)
                {
                    send |= e.User.Weight != lastSendUserWeight;
                    send |= e.Bike.Weight != lastSendBikeWeight;
                }                
            }

            send |= delay.TotalSeconds > 300;

            return send;
        }

        private bool NeedSetWindResistance()
        {
            var delay = DateTime.Now.Subtract(lastSendWindResistance);
            return delay.TotalSeconds > 60;
        }

        /// <summary>
        /// COMBO and POWER notifications stop before base.ReceiveData and trigger no write. Every
        /// other characteristic is decoded if recognised, triggers at most one write, and is then
        /// passed to the base.
        /// </summary>
        public override void ReceiveData(Guid characteristic, Byte[] data)
        {
            if (characteristic == BleApi.GUID_CHAR_COMBO)
                return;
            if (characteristic == BleApi.GUID_CHAR_POWER)
                return;
            if (characteristic == BleApi.GUID_CHAR_BKOOL_STATUS)
            {
                var bits = data[0];
                trainerLocked = (bits & 0x10) > 0;

                // Bit 0x20 in the status byte clears the user-settings timestamp, so user data
                // goes out in this same call.
                if ((bits & 0x20) > 0)
                    lastSendUserSettings = DateTime.MinValue;
            }
            if (characteristic == BleApi.GUID_CHAR_BKOOL_MAGNITUDES)
            {
                var res = new Characteristicdata.BleBkoolMagnitudes(data);
                RecordData(new dravivioAttributeValue[] {
                    new dravivioAttributeValue(dravivioAttribute.Cadence, res.InstantCadence),
                    new dravivioAttributeValue(dravivioAttribute.Power, res.InstantPower),
                    new dravivioAttributeValue(dravivioAttribute.Speed, res.InstantSpeed) },
                    ReaderSource.Bkool_trainer);
            }

            // User data takes precedence. Resistance is not sent on a notification that sent
            // weights and waits for the next one.
            if (NeedSetUserData())
                SendUserData();
            else
                SendResistance();

            base.ReceiveData(characteristic, data);
        }

        /// <summary>
        /// In slope mode the wind frame is due every 60 s. When it is due it takes this call's
        /// write, and the track frame waits for a later notification.
        /// </summary>
        private void SendResistance()
        {
            var delay = DateTime.Now.Subtract(lastSendResistance);

            if (slopeMode)
            {
                if (NeedSetWindResistance())
                {
                    SendWindResistance();
                    return;
                }
                // Example: last write 1.5 s ago returns here, and 2.1 s ago writes. A zero or
                // negative delay does not block the write.
                if (delay.TotalSeconds > 0 && delay.TotalSeconds < BkoolResistanceSetIntervalInSec)
                    return;
                Device.WriteCharacteristicData(BleApi.GUID_CHAR_BKOOL_COMMAND,
                    TrackResistanceCommand(BkoolSensorSydenorPartnerID,
                        resistanceSlope,
                        0.004f));
                lastSendResistance = DateTime.Now;
            }
            else
            {
                if (delay.TotalSeconds > 0 && delay.TotalSeconds < BkoolResistanceSetIntervalInSec)
                    return;
                Device.WriteCharacteristicData(BleApi.GUID_CHAR_BKOOL_COMMAND,
                    TargetPowerCommand(BkoolSensorSydenorPartnerID,
                    resistanceWat));
                lastSendResistance = DateTime.Now;
            }
        }

        /// <summary>
        /// Sends fixed values: coefficient 0.6, no wind and drafting factor 1, which
        /// WindResistanceCommand encodes as 60, 127 and 100.
        /// </summary>
        private void SendWindResistance()
        {
            Device.WriteCharacteristicData(BleApi.GUID_CHAR_BKOOL_COMMAND,
                WindResistanceCommand(BkoolSensorSydenorPartnerID, 0.6f, 0, 1));
            lastSendWindResistance = DateTime.Now;
        }

        /// <summary>
        /// The weights are stored before the write, so NeedSetUserData sees no change on later
        /// calls even if this write does not reach the trainer.
        /// </summary>
        private void SendUserData()
        {
            // Default Settings
            float bikeWeight = lastSendBikeWeight;
            float userWeight = lastSendUserWeight;

            // Update Bike Settings
            if (Settings != null)
            {
                if (Settings is dravivioDeviceUserDefinedEnvironment e)
                {
                    bikeWeight = e.Bike.Weight;
                    userWeight = e.User.Weight;
                }
            }

            // Save data
            lastSendUserWeight = userWeight;
            lastSendBikeWeight = bikeWeight;

            Device.WriteCharacteristicData(BleApi.GUID_CHAR_BKOOL_COMMAND, UserConfigurationCommandWithUserWeight(userWeight, bikeWeight));
            lastSendUserSettings = DateTime.Now;
        }


        /// <summary>
        /// Example: 75 kg gives 7500 = 0x1D4C, so bytes 1–2 are 0x4C, 0x1D. 10 kg × 20 = 200 = 0xC8
        /// is split into 12 bits: the low nibble goes to the top of byte 4 (0x80) and the next 8
        /// bits to byte 5 (0x0C).
        /// </summary>
        public static Byte[] UserConfigurationCommandWithUserWeight(double userWeight, double bikeWeight)
        {
            UInt16 rawUserBodyWeight = (UInt16)(MathHelper.Clamp(userWeight, 0, 655) * 100);
            UInt16 rawBikeWeight = (UInt16)(MathHelper.Clamp(bikeWeight, 0, 50) * 20);
            return new byte[]
            {
                   (byte)dravivioBleBkoolSensorControlCommand.UserConfiguration,
                   (byte)(rawUserBodyWeight & 0xFF),
                   (byte)((rawUserBodyWeight & 0xFF00) >> 8),
                   0,
                   (byte)((rawBikeWeight & 0xF) << 4),
                   (byte)((rawBikeWeight & 0xFF0) >> 4),
                   0,
                   0
            };
        }

        /// <summary>
        /// Watts are clamped to 0–4000 and scaled by 4, then written little-endian into bytes 6–7.
        /// Example: 250 W gives 1000 = 0x03E8, so the bytes are 0xE8, 0x03.
        /// </summary>
        public static Byte[] TargetPowerCommand(Byte partnerID, int watts)
        {
            var targetPower = (ushort)(MathHelper.Clamp(watts, 0, 4000) * 4);
            return new byte[]
            {
                (byte)dravivioBleBkoolSensorControlCommand.TargetPower,
                partnerID,
                0,
                0,
                0,
                0,
                (byte)(targetPower & 0xFF),
                (byte)((targetPower & 0xFF00) >> 8)
            };
        }

        public static Byte[] WindResistanceCommand(Byte partnerID,
            double windResistanceCoef, double windSpeed, double draftingFactor)
        {
            // Wind speed is clamped to ±35, multiplied by 3.6 and offset by 127, which gives 1 to
            // 253. The coefficient (0–1.86) and drafting factor (0–1) are each multiplied by 100.
            byte rawWindSpeed = (byte)(MathHelper.Clamp(windSpeed, -35, 35) * 3.6 + 127);
            byte rawWindResistanceCoef = (byte)(MathHelper.Clamp(windResistanceCoef, 0, 1.86) * 100);
            byte rawDraftingFactor = (byte)(MathHelper.Clamp(draftingFactor, 0, 1) * 100);
            return new byte[]
            {
                (byte)dravivioBleBkoolSensorControlCommand.WindResistace,
                partnerID,
                0,
                0,
                0,
                rawWindResistanceCoef,
                rawWindSpeed,
                rawDraftingFactor
            };
        }


        public static Byte[] TrackResistanceCommand(Byte partnerID,
            double slope, double rollingResistanceCoef)
        {
            // The percent slope becomes a fraction, is clamped to ±2 and is encoded as fraction ×
            // 10000 + 20000. Example: 5% gives 0.05, then 20500 = 0x5014, so bytes 5–6 are 0x14,
            // 0x50. A rolling coefficient of 0.004 gives 80 in byte 7.
            slope *= 0.01;
            UInt16 rawCurrentSlope = (UInt16)(MathHelper.Clamp(slope, -2, 2) * 10000 + 20000);
            byte rawRollingResistance = (byte)(MathHelper.Clamp(rollingResistanceCoef, 0, 0.0127) * 20000);
            return new byte[]
            {
                (byte)dravivioBleBkoolSensorControlCommand.TrackResistance,
                partnerID,
                0,
                0,
                0,
                (byte)(rawCurrentSlope & 0xFF),
                (byte)((rawCurrentSlope & 0xFF00) >> 8),
                rawRollingResistance
            };
        }
    }
}
