/*
 * Controls Kinetic smart trainers through the Kinetic SDK. Power and config notifications are
 * decoded with the base's system ID. Power, speed and cadence are recorded, and the calibration
 * state, spindown time and threshold speed are cached. Each notification, except while a roll-down
 * calibration runs, calls SetResistance, which writes an ERG or simulation command at most every
 * two seconds. StartCommand stores watts, slope and mode, which reach the trainer on the next
 * SetResistance write, and answers calibration queries from the cached config.
 */
using Kinetic;
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Command;
using alroVel.Device.Controller;
using static alroVel.Device.Controller.dravivioDeviceRollDownCalibrationController;

namespace alroVel.Device.BLE
{
    public class KineticSmartBleController : KineticBleController
    {
        /// <summary>
        /// ERG by default; SetResistanceControlType switches between ERG and SIM.
        /// </summary>
        Kinetic.SmartControl.ControlMode targetMode = Kinetic.SmartControl.ControlMode.ERG;
        /// <summary>
        /// Last calibration state decoded from a config notification.
        /// </summary>
        Kinetic.SmartControl.CalibrationState calibratioState;

        DateTime lastResistanceSet = DateTime.MinValue;
        /// <summary>
        /// Target watts for ERG mode, narrowed to ushort when sent.
        /// </summary>
        int resistanceWat = 100;

        float resisranceSlope = 0f;
        /// <summary>
        /// Starts at 32.2 / 3.6 ≈ 8.94 m/s and is replaced by each config notification's threshold,
        /// also divided by 3.6.
        /// </summary>
        float calibrationReqSpeed = KINETIC_CALIBRATION_REQUIRED_SPEED_KPH / 3.6f;

        /// <summary>
        /// While true, ReceiveData skips SetResistance, so no control writes follow the calibration
        /// start command until it is stopped.
        /// </summary>
        bool calibrationRunning =false;
        public KineticSmartBleController(BleDeviceBase device) : base(device)
        {
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);

            // Without a system ID nothing is decoded, recorded or written.
            if (systemID == null)
            {
                return;
            }

            if (characteristic == BleApi.GUID_CHAR_KINETIC_SMART_PowerUuid)
            {
                // Speed is converted from km/h to m/s before recording; for example, 36 km/h
                // becomes 10.
                var pdata = Kinetic.SmartControl.ProcessPowerData(data, systemID);

                dravivioAttributeValue[] dravivioData = new dravivioAttributeValue[]
                {
                    new dravivioAttributeValue(dravivioAttribute.Power, pdata.power),
                    new dravivioAttributeValue(dravivioAttribute.Speed, pdata.speedKPH / 3.6f),
                    new dravivioAttributeValue(dravivioAttribute.Cadence, pdata.cadenceRPM)
                };

                RecordData(dravivioData, ReaderSource.KineticInRide);
            }
            else if (characteristic == BleApi.GUID_CHAR_KINETIC_SMART_ConfigUuid)
            {
                var configData = Kinetic.SmartControl.ProcessConfigData(data);
                rollDownTime = (float)configData.spindownTime;
                calibratioState = configData.calibrationState;
                calibrationReqSpeed = ((float)configData.calibrationThresholdKPH) / 3.6f;
            }

            if (calibrationRunning == false)
            {
                SetResistance();
            }
        }

        private void SetResistance()
        {
            var timeDiff = DateTime.Now.Subtract(lastResistanceSet);
            // Writes when more than 2 seconds have passed, or when the difference is negative
            // because the clock moved back. The initial MinValue makes the first call write.
            if (timeDiff.TotalSeconds < 0 || timeDiff.TotalSeconds > 2)
            {
                lastResistanceSet = DateTime.Now;
                byte[] ctlData = null;
                if (targetMode == Kinetic.SmartControl.ControlMode.ERG)
                {
                    // The cast to ushort means values outside 0 to 65535 wrap.
                    ctlData = Kinetic.SmartControl.SetErgModeCommandData((ushort)resistanceWat);
                }
                else
                {
                    float grade_plane_angle = resisranceSlope;
                    // Passes rider weight from settings, fixed constants and resisranceSlope
                    // unchanged.
                    ctlData = Kinetic.SmartControl.SetSimulationModeCommandData((float)Settings.Weight, 0.004f, 0.6f, grade_plane_angle, 0);
                }
                Device.WriteCharacteristicData(BleApi.GUID_CHAR_KINETIC_SMART_ControlPointUuid, ctlData);
            }
        }

        override public dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var cmds = new List<dravivioDeviceCommandType>();
            cmds.AddRange(base.GetSupportedCommands());
            cmds.Add(dravivioDeviceCommandType.SetPower);
            cmds.Add(dravivioDeviceCommandType.SetSlope);
            cmds.Add(dravivioDeviceCommandType.SetResistanceControlType);
            return cmds.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.HitSpeed));
                    break;
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    // Takes effect on the next SetResistance write, up to about two seconds later,
                    // and only in ERG mode.
                    resistanceWat = (int)cmd.Parameter;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    dravivioDeviceTrainerControlMode _targetMode = dravivioDeviceTrainerControlMode.PowerControl;
                    if (targetMode == Kinetic.SmartControl.ControlMode.SIM)
                    {
                        _targetMode = dravivioDeviceTrainerControlMode.SlopeControl;
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, _targetMode));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }

                    // A mode whose integer value is 0 selects ERG; every other value selects SIM.
                    if ((int)(dravivioDeviceTrainerControlMode)cmd.Parameter == 0)
                    {
                        targetMode = Kinetic.SmartControl.ControlMode.ERG;
                    }
                    else
                    {
                        targetMode = Kinetic.SmartControl.ControlMode.SIM;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    resisranceSlope = (float)cmd.Parameter;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, calibrationReqSpeed));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                    // States not mapped below report Not_Calibrated.
                    var cstatus = dravivioDeviceRollDownCalibrationStatus.Not_Calibrated;
                    switch (  calibratioState)
                    {
                        case SmartControl.CalibrationState.RIDER_REQUESTED:
                        case SmartControl.CalibrationState.IN_PROGRESS:
                            cstatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                            break;
                        case SmartControl.CalibrationState.PASSED:
                            cstatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                            break;
                        case SmartControl.CalibrationState.FAILED:
                            cstatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                            break;
                        case SmartControl.CalibrationState.WARMING_UP:
                        case SmartControl.CalibrationState.INIT:
                            cstatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
                            break;
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationStatus>(true, cstatus));
                    break;
                case dravivioDeviceCommandType.StartRollDownCalibration:
                    {
                        // Pauses the periodic ERG/SIM writes before sending the start block.
                        calibrationRunning = true;
                        byte[] startBlock = SmartControl.StartCalibrationCommandData(false);
                        Device.WriteCharacteristicData(BleApi.GUID_CHAR_KINETIC_SMART_ControlPointUuid, startBlock);
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }

                    break;
                case dravivioDeviceCommandType.StopRollDownCalibration:
                    // Resumes periodic resistance writes from the next notification.
                    calibrationRunning = false;
                    byte[] stopBlock = SmartControl.StopCalibrationCommandData(false);
                    Device.WriteCharacteristicData(BleApi.GUID_CHAR_KINETIC_SMART_ControlPointUuid, stopBlock);
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    // Not Used on windows
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 5f));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                    // Reads the device's current speed; a missing or invalid value reports 0.
                    var speedData = Device.GetCurrectValueByAttribute(dravivioAttribute.Speed);
                    double speedValue = 0;
                    if (speedData != null && speedData.IsValid)
                    {
                        speedValue = speedData.Value;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)speedValue));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationFailInstruction:
                    // A fixed instruction is given only in the FAILED state; otherwise the command
                    // fails with a message.
                    if (calibratioState == SmartControl.CalibrationState.FAILED)
                    {
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, "Tighten resistatance"));
                    }
                    else
                    {
                        FinishCommandWithFailResult(cmd, "No message to display");
                    }
                    break;
            }

            return true;
        }

    }



}
