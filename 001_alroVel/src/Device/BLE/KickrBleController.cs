/*
 * Drives a trainer over its control characteristic in ERG mode (target watts) or SIM mode (grade),
 * and runs a speed-based roll-down calibration. StartCommand only stores targets, the requested
 * mode and the calibration state. The writes happen in ReceiveData, which parses trainer responses
 * and then, at most about once a second, runs one output pass per incoming notification. A running
 * calibration takes priority over resistance output: Init sends the spindown opcode and waits for
 * enough speed, then Coast ends on a spindown-result notification or fails after 60 s. Outside
 * calibration, the mode command is written first and then the target, each repeated until the
 * matching response confirms it.
 */
using alroVel.Device.Command;
using alroVel.Device.Controller;
using alroVel.Route;
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    public class KickrBleController : BleDeviceController
    {
        private const int WF_WCPMCP_RESPONSE_TO_OPCODE_OFFSET = 0;

        private const int WF_WCPMCP_RESPONSE_CODE_OFFSET = 1;

        private const int WF_WCPMCP_RESPONSE_ERROR_OFFSET = 2;

        private const int WF_WCPMCP_RESPONSE_PARAMS_OFFSET = 3;

        private const int WF_WCPMCP_TRAINER_SPINDOWN_RESULT_OFFSET = 0;

        /// <summary>
        /// Calibration target speed. It is reported as 38 / 3.6 ≈ 10.56 m/s, and ReceiveData
        /// compares speed * 3.6 against it.
        /// </summary>
        private const float KICKR_CALIBRATION_REQUIRED_SPEED_KPH = 38;

        /// <summary>
        /// Because this is zero, the remaining time always computes to 0. The time-to-finish
        /// command therefore reports 0, and the Progress branch in ReceiveData moves on at once.
        /// </summary>
        private const double KICKR_CALIBRATION_REQUIRED_TIME = 0;

        /// <summary>
        /// Opcode byte written first in every command. A trainer response starts with
        /// WF_WCPMCP_OPCODE_RESPONSE, followed by the opcode it answers.
        /// </summary>
        public enum wf_wcpmcp_op_code_t : int
        {
            WF_WCPMCP_OPCODE_RESPONSE = 0x01,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_RESERVED_02 = 0x02,
            WF_WCPMCP_OPCODE_FACTORY_CALIBRATE = 0x03, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_SET_SLOPE = 0x04, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_SET_TEMP_SLOPE = 0x05,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_ENABLE_ANT_RADIO = 0x06,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_ASSIGN_DEVICE_INFO = 0x07,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_READ_TEMPERATURE = 0x08,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_READ_CALIBRATION = 0x09,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_READ_DEVICE_INFO = 0x0A,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_RESERVED_20 = 0x20,
            WF_WCPMCP_OPCODE_READ_ACCELEROMETER = 0x21,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SET_RESISTANCE_MODE = 0x40,
            WF_WCPMCP_OPCODE_TRAINER_SET_STANDARD_MODE = 0x41, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SET_ERG_MODE = 0x42, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SET_SIM_MODE = 0x43, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SET_CRR = 0x44, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SET_C = 0x45, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SET_GRADE = 0x46, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SET_WIND_SPEED = 0x47, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SET_WHEEL_CIRCUMFERENCE = 0x48, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_INIT_SPINDOWN = 0x49,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_READ_MODE = 0x4A,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_CONNECT_ANT_SENSOR = 0x4F,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_TEST_OP = 0x50,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_TRAINER_SPINDOWN_RESULT = 0x5A, // < Host <- Peripheral
            WF_WCPMCP_OPCODE_KURT_SET_DRIVE_CIRCUMFERENCE = 0x80, // < Host <-> Peripheral
            WF_WCPMCP_OPCODE_KURT_SET_SPINDOWN_PARAMS = 0x81,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_KURT_SET_DRAG_PARAMS = 0x82,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_KURT_SET_MOMENT_OF_INERTIA = 0x83,// < Host <-> Peripheral
            WF_WCPMCP_OPCODE_KURT_SPINDOWN_RESULT = 0x8A,// < Host <- Peripheral
        }
        public enum wf_wcpmcp_response_t : int
        {
            WF_WCPMCP_RESPONSE_RESERVED = 0,
            WF_WCPMCP_RESPONSE_SUCCESS,
            WF_WCPMCP_RESPONSE_OPCODE_NOT_SUPPORTED,
            WF_WCPMCP_RESPONSE_UNSPECIFIED_ERROR,
            WF_WCPMCP_RESPONSE_AUTHENTICATE_FAILED,
            WF_WCPMCP_RESPONSE_CALIBRATION_ERROR,
            WF_WCPMCP_RESPONSE_TRAINER_ERROR = 0x40
        }

        /// <summary>
        /// Single-bit values, one per request type, so several can be combined into one int mask.
        /// </summary>
        public enum WFWCPMCPResponeTo_t : int
        {
            WF_WCPMCP_RESPONSE_TO_NONE = 0x00000000,
            WF_WCPMCP_RESPONSE_TO_FACTORY_CALIBRATE = 0x00000001,
            WF_WCPMCP_RESPONSE_TO_SET_SLOPE = 0x00000002,
            WF_WCPMCP_RESPONSE_TO_SET_TEMP_SLOPE = 0x00000004,
            WF_WCPMCP_RESPONSE_TO_ENABLE_ANT_RADIO = 0x00000008,
            WF_WCPMCP_RESPONSE_TO_ASSIGN_DEVICE_INFO = 0x00000010,
            WF_WCPMCP_RESPONSE_TO_READ_TEMPERATURE = 0x00000020,
            WF_WCPMCP_RESPONSE_TO_READ_CALIBRATION = 0x00000040,
            WF_WCPMCP_RESPONSE_TO_READ_DEVICE_INFO = 0x00000080,
            WF_WCPMCP_RESPONSE_TO_READ_ACCELEROMETER = 0x00000100,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_RESISTANCE_MODE = 0x00000200,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_STANDARD_MODE = 0x00000400,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_ERG_MODE = 0x00000800,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_SIM_MODE = 0x00001000,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_CRR = 0x00002000,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_C = 0x00004000,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_GRADE = 0x00008000,
            WF_WCPMCP_RESPONSE_TO_TRAINER_INIT_SPINDOWN = 0x00010000,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_WIND_SPEED = 0x00020000,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_WHEEL_CIRCUMFERENCE = 0x00040000,
            WF_WCPMCP_RESPONSE_TO_TRAINER_READ_MODE = 0x00080000,
            WF_WCPMCP_RESPONSE_TO_CONNECT_ANT_SENSOR = 0x00100000,
            WF_WCPMCP_RESPONSE_TO_TRAINER_TEST_OP = 0x00200000,
            WF_WCPMCP_RESPONSE_TO_KURT_SET_DRIVE_CIRCUMFERENCE = 0x00400000,
            WF_WCPMCP_RESPONSE_TO_KURT_SET_SPINDOWN_PARAMS = 0x00800000,
            WF_WCPMCP_RESPONSE_TO_KURT_SET_DRAG_PARAMS = 0x01000000,
            WF_WCPMCP_RESPONSE_TO_KURT_SET_MOMENT_OF_INERTIA = 0x02000000,
        };


        /// <summary>
        /// Mirrors the mode the trainer last acknowledged. ReceiveData compares it with the
        /// requested control mode to decide whether a mode command must be sent first.
        /// </summary>
        public enum KICKR_MODE: int
        {
            resistance,
            standard,
            ergo,
            sim
        }

        /// <summary>
        /// Current roll-down state. StartCommand moves it to Init or Failed. ReceiveData advances
        /// it from Init or Progress to Coast, and from Coast to Success or Failed.
        /// </summary>
        alroVel.Device.Controller.dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibrationStatus;

        /// <summary>
        /// Targets for ERG mode and grade mode. A changed value clears resistanceConfirmed, which
        /// makes ReceiveData resend it.
        /// </summary>
        protected int resistanceWat = 25;
        protected float resistanceSlope = 0;
        protected dravivioDeviceTrainerControlMode resistanceMode = dravivioDeviceTrainerControlMode.PowerControl;
        /// <summary>
        /// True once the trainer has acknowledged the current target. It is cleared by target
        /// changes, by calibration reaching Coast, and when no valid power is read.
        /// </summary>
        bool resistanceConfirmed = false;
        /// <summary>
        /// Time of the last write. ReceiveData skips output for one second after it.
        /// </summary>
        DateTime lastOutput = DateTime.MinValue;
        /// <summary>
        /// Stays MinValue until the trainer acknowledges INIT_SPINDOWN. From Coast on, it marks
        /// when coasting began, for the 60 s timeout.
        /// </summary>
        DateTime spinDownStarted = DateTime.MinValue;
        /// <summary>
        /// Starts as standard so that the first output pass sends a mode command.
        /// </summary>
        KickrBleController.KICKR_MODE internalMode = KickrBleController.KICKR_MODE.standard;

        /// <summary>
        /// Set when calibration enters Coast. While it is MinValue, time-to-finish reports 0.
        /// </summary>
        DateTime calibrationInitTime = DateTime.MinValue;

        public KickrBleController(BleDeviceBase device) : base(device)
        {
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> cmdList = new List<dravivioDeviceCommandType>();
            cmdList.AddRange(base.GetSupportedCommands());
            cmdList.AddRange(new dravivioDeviceCommandType[]{
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.SetSlope,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SetResistanceControlType,
                dravivioDeviceCommandType.StartRollDownCalibration,
                dravivioDeviceCommandType.StopRollDownCalibration,
                dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish,
                dravivioDeviceCommandType.GetRollDownCalibrationStatus,
                dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed,
                dravivioDeviceCommandType.GetRollDownCalibrationSpeed,
                dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime,                
                dravivioDeviceCommandType.GetRollDownCalibrationType
            });
            return cmdList.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            // Each command is answered immediately from stored fields, and none of them writes to
            // the trainer itself.
            if (!base.StartCommand(cmd)) return false;
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.HitSpeed));
                    break;
                case dravivioDeviceCommandType.SetPower:
                    {
                        // A null parameter returns false without finishing the command.
                        if (cmd.Parameter == null)
                            return false;
                        int iWO = (int)cmd.Parameter;
                        // Only a changed value clears the confirmation, so resending the same
                        // target causes no new write.
                        if (resistanceWat != iWO)
                        {
                            resistanceWat = iWO;
                            resistanceConfirmed = false;
                        }
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        break;
                    }
                case dravivioDeviceCommandType.SetSlope:
                    {
                        if (cmd.Parameter == null)
                            return false;
                        float fSlope = (float)cmd.Parameter;
                        if (resistanceSlope != fSlope)
                        {
                            resistanceSlope = fSlope;
                            resistanceConfirmed = false;
                        }
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        break;
                    }
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    {
                        if (cmd.Parameter == null)
                            return false;
                        // No confirmation reset is needed here. ReceiveData sees internalMode
                        // differ from the new mode and sends the mode command first.
                        resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        break;
                    }

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                    // 38 km/h / 3.6 ≈ 10.56 m/s, the unit that GetCalibrationSpeed returns.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, KICKR_CALIBRATION_REQUIRED_SPEED_KPH / 3.6f));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                    {
                        double timeToFinish = 0;
                        if (calibrationInitTime != DateTime.MinValue)
                            timeToFinish = Math.Max(0, KICKR_CALIBRATION_REQUIRED_TIME - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds);
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)timeToFinish));
                        break;
                    }
                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, this.calibrationStatus));
                    break;
                case dravivioDeviceCommandType.StartRollDownCalibration:
                    {
                        // Init, Coast and Progress count as running. Any other state, including
                        // Success and Failed, may start a new run.
                        if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                        {
                            FinishCommandWithFailResult(cmd, "calibration is in progress already");
                        }
                        else
                        {
                            // Clearing both times makes ReceiveData send INIT_SPINDOWN on its next
                            // pass instead of timing from an earlier run.
                            calibrationInitTime = DateTime.MinValue;
                            spinDownStarted = DateTime.MinValue;
                            calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
                            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        }
                        break;
                    }
                case dravivioDeviceCommandType.StopRollDownCalibration:
                    // Stopping only marks the run Failed. The next output pass then falls through
                    // to the normal resistance writes.
                    if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                    {
                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    else
                    {
                        FinishCommandWithFailResult(cmd, "calibration is not running");
                    }
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)(KICKR_CALIBRATION_REQUIRED_TIME)));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                {
                    // Passes the current power so that a speed can be estimated when no valid
                    // speed value exists.
                    var pwrV = this.Device.GetCurrectValueByAttribute(dravivioAttribute.Power);
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, GetCalibrationSpeed(pwrV)));                        
                    break;
                }

            }
            return true;
        }
        /// <summary>
        /// Returns the live speed value when it is valid. Otherwise it estimates speed from power
        /// with dravivioRouteMath.GetSpeedFromWat, using Settings.Weight, or 70 when Settings is
        /// null. It returns 0 when power is also missing or invalid.
        /// </summary>
        float GetCalibrationSpeed(dravivioDeviceAttributeValue powerValue)
        {
            var speedV = this.Device.GetCurrectValueByAttribute(dravivioAttribute.Speed);
            if (speedV == null || !speedV.IsValid)
            {
                if (powerValue == null || !powerValue.IsValid) return 0;
                if (Settings != null)
                    return (float)dravivioRouteMath.GetSpeedFromWat(powerValue.Value, Settings.Weight, 0);
                else return (float)dravivioRouteMath.GetSpeedFromWat(powerValue.Value, 70, 0);
            }
            return (float)speedV.Value;
        }

        /// <summary>
        /// Writes SIM mode as opcode 0x43 followed by three little-endian 16-bit values: weight *
        /// 100, a wind value of 0.4 * 100 = 40, and 600. For example, 75 kg gives 7500 = 0x1D4C,
        /// sent as 0x4C, 0x1D. The weight must stay below 655.36 to fit the ushort.
        /// </summary>
        private void TrainerSetSimMode(float weight)
        {
            this.lastOutput = DateTime.Now;

            ushort weightOffset = (ushort)(weight * 100);
            ushort windResistance = (ushort)(0.400 * 100);
            ushort crr = 600;


            byte[] retArray = new byte[7];
            retArray[0] = (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_SIM_MODE;
            retArray[1] = (byte)((weightOffset & 0x00FF));
            retArray[2] = (byte)((weightOffset & 0xFF00) >> 8);
            retArray[3] = (byte)((windResistance & 0x00FF));
            retArray[4] = (byte)((windResistance & 0xFF00) >> 8);
            retArray[5] = (byte)((crr & 0x00FF));
            retArray[6] = (byte)((crr & 0xFF00) >> 8);
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_KICKER, retArray, true, false);

        }

        private void TrainerSetGrade(float fGrade)
        {
            this.lastOutput = DateTime.Now;

            // The percent grade becomes a fraction clamped to -1..1, shifted to 0..2, and then
            // scaled by 32768. So 0% gives 32768, 5% gives about 34406, and -100% gives 0.
            fGrade = (float)(MathHelper.Clamp(fGrade / 100, -1, 1) + 1);

            ushort usGrade = (ushort)((fGrade) * 65536 / 2);

            byte[] retArray = new byte[3];
            retArray[0] = ((byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_GRADE);
            retArray[1] = ((byte)(usGrade));
            retArray[2] = ((byte)(usGrade >> 8));
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_KICKER, retArray, true, false);
        }

        /// <summary>
        /// Single-byte INIT_SPINDOWN command. The trainer's response to it sets spinDownStarted.
        /// </summary>
        private void TrainerInitSpindown()
        {
            this.lastOutput = DateTime.Now;
            byte[] retArray = new byte[1];
            retArray[0] = ((byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_INIT_SPINDOWN);
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_KICKER, retArray, true, false);
        }
        /// <summary>
        /// Writes opcode 0x42 followed by the watts little-endian, e.g. 250 W as 0xFA, 0x00.
        /// </summary>
        private void TrainerSetErgMode(ushort usWatts)
        {
            this.lastOutput = DateTime.Now;

            byte[] retArray = new byte[3];
            retArray[0] = ((byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_ERG_MODE);
            retArray[1] = ((byte)(usWatts));
            retArray[2] = ((byte)(usWatts >> 8));
            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_KICKER, retArray, true, false);
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);

            // In a response, byte 0 is the response opcode and byte 1 is the opcode being
            // answered. The trainer's mode is tracked from these acknowledgments rather than from
            // what was sent.
            if (characteristic == BleApi.GUID_CHAR_KICKER)
            {
                if (data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_RESPONSE && data[1] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_ERG_MODE)
                {
                    // An ERG acknowledgment confirms the target only while power control is
                    // requested.
                    internalMode = KICKR_MODE.ergo;
                    if (this.resistanceMode == dravivioDeviceTrainerControlMode.PowerControl)
                        resistanceConfirmed = true;
                }
                else if (data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_RESPONSE && data[1] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_SIM_MODE)
                {
                    internalMode = KICKR_MODE.sim;
                }
                else if (data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_RESPONSE && data[1] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_GRADE)
                {
                    // A grade counts as applied only once the trainer is also in SIM mode.
                    if (this.resistanceMode == dravivioDeviceTrainerControlMode.SlopeControl && internalMode == KICKR_MODE.sim)
                        resistanceConfirmed = true;
                }
                else if (data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_RESPONSE && data[1] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_INIT_SPINDOWN)
                {
                    // Marks the spindown as acknowledged, so the Init branch stops resending it
                    // and starts its 5 s wait.
                    this.spinDownStarted = DateTime.Now;
                }
                else if (data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SPINDOWN_RESULT)
                {
                    // A result notification sets Success whatever the current state is.
                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                }
            }

            // Output runs on every notification from any characteristic, but pauses for 1 s after
            // a write. A negative gap after a clock change lets it through.
            if(DateTime.Now.Subtract(this.lastOutput).TotalSeconds > 0 && DateTime.Now.Subtract(this.lastOutput).TotalSeconds <= 1)
                return;

            var pwrV = this.Device.GetCurrectValueByAttribute(dravivioAttribute.Power);

            // Init resends INIT_SPINDOWN on each pass until it is acknowledged. It then waits
            // until speed exceeds 38 km/h and more than 5 s have passed since the acknowledgment.
            if(calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init)
            {
                if(spinDownStarted == DateTime.MinValue)
                {
                    TrainerInitSpindown();
                    return;
                }
                float speed = GetCalibrationSpeed(pwrV);
                var spinDownSec = DateTime.Now.Subtract(spinDownStarted).TotalSeconds;
                // speed is in m/s, so 11 m/s * 3.6 = 39.6 km/h passes the check.
                if (speed * 3.6f > KICKR_CALIBRATION_REQUIRED_SPEED_KPH && spinDownSec > 5)
                {
                    // Entering Coast switches to 100 W power control with no confirmed mode. Coast
                    // returns before any write, so this ERG setting is only sent after calibration
                    // ends.
                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                    resistanceMode = dravivioDeviceTrainerControlMode.PowerControl;
                    resistanceWat = 100;
                    resistanceConfirmed = false;
                    internalMode = KICKR_MODE.standard;
                    calibrationInitTime = DateTime.Now;
                    spinDownStarted = DateTime.Now;                    
                }
                return;
            }
            // With KICKR_CALIBRATION_REQUIRED_TIME at 0, the remaining time is always 0, so
            // Progress moves to Coast on its first pass.
            if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
            {
                double timeToFinish = 0;
                if (calibrationInitTime != DateTime.MinValue)
                    timeToFinish = Math.Max(0, KICKR_CALIBRATION_REQUIRED_TIME - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds);
                if (timeToFinish == 0)
                {
                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                    spinDownStarted = DateTime.Now;
                }
                return;
            }
            // Coast ends with a spindown-result notification (Success) or 60 s after coasting
            // began (Failed). No resistance is written in the meantime.
            if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast && spinDownStarted != DateTime.MinValue)
            {
                var spinDownSec = DateTime.Now.Subtract(spinDownStarted).TotalSeconds;
                if (spinDownSec > 60)
                {
                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                }
                return;
            }


            // The mode command comes before its target. The ERG command carries the watts itself,
            // while SIM mode needs a later grade write once its response has set internalMode.
            if (this.resistanceMode == dravivioDeviceTrainerControlMode.PowerControl && internalMode != KICKR_MODE.ergo)
            {
                TrainerSetErgMode((ushort)resistanceWat);
            }
            else if (this.resistanceMode == dravivioDeviceTrainerControlMode.SlopeControl && internalMode != KICKR_MODE.sim)
            {
                TrainerSetSimMode((float)this.Settings.Weight);
            }
            else if (!resistanceConfirmed)
            {
                if (this.resistanceMode == dravivioDeviceTrainerControlMode.PowerControl)
                    TrainerSetErgMode((ushort)resistanceWat);
                else TrainerSetGrade(resistanceSlope);
            }            
            else if (pwrV == null || !pwrV.IsValid)
            {
                internalMode = KICKR_MODE.standard;
                resistanceConfirmed = false;
            }
        }
    }
}
