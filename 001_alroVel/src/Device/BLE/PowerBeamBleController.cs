/*
 * Runs a rolldown calibration on a trainer reached over BLE, layered on the base trainer
 * controller's normal data exchange. StartCommand puts the controller into the init state. From
 * then on, SendData writes calibration mode messages to the control point instead of the base
 * traffic. ReceiveData watches the speed attribute and control point responses to move the state
 * through progress, coast, success or failure. SendData and ReceiveData lock on the instance
 * around this shared state, and the query commands report it together with the fixed required
 * speed and time.
 */
using alroVel.Device.Command;
using alroVel.Device.Controller;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.BLE
{
    public class PowerBeamBleController : TalrodorTrainerBleController
    {
        // Calibration

        private const double POWERBEAM_CALIBRATION_REQUIRED_TIME = 20;
        /// <summary>
        /// Divided by 3.6 both to compare with the speed attribute and to report the required
        /// speed, so 30 becomes about 8.33.
        /// </summary>
        private const float POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH = 30;
        /// <summary>
        /// Measured from the latest mode 5 send; exceeding it while calibrating sets failure in
        /// ReceiveData.
        /// </summary>
        private const float POWERBEAM_CALIBRATION_DURATION_LIMIT = 90; // in seconds 

        private DateTime lastNoneSend = DateTime.MinValue;
        private DateTime lastCalibSend = DateTime.MinValue;

        /// <summary>
        /// Init, Progress and Coast count as running, and SendData and ReceiveData take their
        /// calibration paths only in those three states.
        /// </summary>
        private dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibrationStatus;

        /// <summary>
        /// Filled from a success response, in seconds; stays 0 until the first success.
        /// </summary>
        private float rollDownTime;

        /// <summary>
        /// Set when speed first exceeds the required speed in Init; MinValue means progress has not
        /// started, which also gates the 0x09 response handling in ReceiveData.
        /// </summary>
        private DateTime calibrationInitTime = DateTime.MinValue;
        /// <summary>
        /// Stays MinValue until mode 5 is sent, then serves as the base for the 90 s timeout.
        /// </summary>
        private DateTime calibrationInitSpinDownTime = DateTime.MinValue;

        /// <summary>
        /// The last mode chosen for sending, tracked with its send count and last send time; a new
        /// mode resets count and time so it goes out on the next tick.
        /// </summary>
        private int modeInternalStatus;
        private int modeIntrnalSendCount;
        private DateTime modeInternalLastSend = DateTime.MinValue;

        public PowerBeamBleController(BleDeviceBase device) : base(device)
        {
        }

        /// <summary>
        /// Builds a 10-byte control point message whose byte 2 carries the mode and whose remaining
        /// bytes stay zero. SendData calls it on every tick while calibrating, but it writes only
        /// when the per-mode throttle allows.
        /// </summary>
        protected void TrainerSendCalibrationMessage()
        {
            byte[] calibrationMessage = new byte[10];
            
            calibrationMessage[0] = 0x00;
            calibrationMessage[1] = 0x10;
            
            int mode = 0;
            switch (calibrationStatus)
            {
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init:
                    mode = 4;
                    break;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast:
                    mode = 5;
                    // The method returns here, so during coast nothing is written and the mode
                    // counters keep their previous values.
                    return;
                case dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress:
                    // Remaining time is the required time minus the time elapsed since
                    // calibrationInitTime, clamped at zero. For example, 12 s elapsed leaves 8,
                    // which selects mode 4, while 20 s or more leaves 0, which selects mode 5.
                    if (Math.Max(0d, POWERBEAM_CALIBRATION_REQUIRED_TIME - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds) > 0)
                    {
                        mode = 4; 
                    }
                    else
                    {
                        mode = 5;               
                    }
                    break;
            }

            if (modeInternalStatus != mode)
            {
                modeInternalStatus = mode;
                modeIntrnalSendCount = 0;
                modeInternalLastSend = DateTime.MinValue;
            }

            // send message every second and max 5 times
            if (DateTime.Now.Subtract(modeInternalLastSend).TotalSeconds >= 1 && modeIntrnalSendCount < 5)
            {
                // With one-second spacing, each mode is written at most 5 times, at roughly 0, 1,
                // 2, 3 and 4 s, and later ticks drop it silently.
                modeIntrnalSendCount++;
                modeInternalLastSend = DateTime.Now;
            }
            else
            {
                return;
            }

            calibrationMessage[2] = (byte)modeInternalStatus;

            // Each mode 5 send refreshes this timestamp, so the 90 s timeout in ReceiveData counts
            // from the last of up to 5 sends.
            if (mode == 5)
            {
                // for powebeam the calibration is still running until resistance is applied
                // so we have to warn ourselves that the command is not reached timeout
                calibrationInitSpinDownTime = DateTime.Now;
            }

            this.Device.WriteCharacteristicData(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, calibrationMessage);
        }

        /// <summary>
        /// While calibration is running, the calibration message replaces the base send entirely;
        /// otherwise the base sends its usual data, outside the lock.
        /// </summary>
        protected override void SendData()
        {
            lock (this)
            {
                // calibration is running, but we are not in no resistance control mode, so enable it
                if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
                {
                    TrainerSendCalibrationMessage();
                    return;
                }
            }

            base.SendData();
        }

        /// <summary>
        /// Updates calibration state under the lock, then hands the packet to the base.
        /// </summary>
        public override void ReceiveData(Guid charactrerictic, byte[] data)
        {
            lock (this)
            {
                if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
                {
                    // Speed is read on every received packet of any characteristic while
                    // calibrating; an absent or invalid attribute counts as 0, which never starts
                    // progress.
                    var speedAttribute = this.Device.GetCurrectValueByAttribute(dravivioAttribute.Speed);
                    double currSpeed = 0;
                    if (speedAttribute != null && speedAttribute.IsValid)
                    {
                        currSpeed = speedAttribute.Value;
                    }

                    // Only the Init state moves to Progress, so later packets above the speed do
                    // not reset calibrationInitTime.
                    if (currSpeed > POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH / 3.6f && calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init)
                    {
                        calibrationInitTime = DateTime.Now;
                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;
                    }

                    if (calibrationInitSpinDownTime != DateTime.MinValue)
                    {
                        // Example: with the last mode 5 send at 0 s, a packet arriving at 91 s
                        // sets Failed; the check runs in every running state, Coast included.
                        if (DateTime.Now.Subtract(calibrationInitSpinDownTime).TotalSeconds > POWERBEAM_CALIBRATION_DURATION_LIMIT)
                        {
                            BleDeviceController.log.Info("Power Beam Win BLE calibration failed - timeout");
                            calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                        }
                    }
                }

                if (charactrerictic == BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT)
                {
                    if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
                    {
                        // From here, bytes up to index 9 are read, so control point responses are
                        // expected to be at least 10 bytes long.
                        if (log.IsDebugEnabled) log.Debug("cdata:" + BitConverter.ToString(data));
                        // check command response internals (OC = 0 is internal response send while calibration is executed)
                        if (data[2] == 0x0A || data[2] == 0x00)
                        {
                            // Byte 3 matches byte 1 of the sent calibration message, and byte 9
                            // then selects coast, success or failure.
                            if (data[3] == 0x10)
                            {
                                if (modeInternalStatus != 5) // wait for resistance in progress
                                {
                                    // Returning here also skips the base ReceiveData call for this
                                    // packet.
                                    return;
                                }

                                if (data[9] == 4)
                                {
                                    BleDeviceController.log.Info("Power Beam Win BLE calibration cost phase");
                                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                                }
                                else if (data[9] == 5)
                                {
                                    // Bytes 4 and 5 form a little-endian millisecond count: 0xB8
                                    // and 0x0B give 184 + 11·256 = 3000 ms, stored as 3.0 s.
                                    rollDownTime = (float)(data[4] + data[5] * 256) / 1000f;        // seconds
                                    BleDeviceController.log.Info("Power Beam Win BLE calibration finished successfully");
                                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                                }
                                else if (data[9] == 6)
                                {
                                    BleDeviceController.log.Info("Power Beam Win BLE calibration failed");
                                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                                }
                            }
                        }

                        // A second path for 0x09 responses, applied once progress has started and
                        // without waiting for mode 5; it never overlaps the block above, which
                        // accepts only 0x0A and 0x00.
                        if (calibrationInitTime != DateTime.MinValue)
                        {
                            if (data[2] == 0x09 && data[3] == 0x10 && data[9] == 4)
                            {
                                BleDeviceController.log.Info("Power Beam Win BLE calibration cost phase");
                                calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                            }
                            if (data[2] == 0x09 && data[3] == 0x10 && data[9] == 5)
                            {
                                rollDownTime = (float)(data[4] + data[5] * 256) / 1000f;        // seconds
                                BleDeviceController.log.Info("Power Beam Win BLE calibration finished successfully");
                                calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                            }
                            if (data[2] == 0x09 && data[3] == 0x10 && data[9] == 6)
                            {
                                BleDeviceController.log.Info("Power Beam Win BLE calibration failed");
                                calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                            }
                        }
                    }
                }
            }


            // Reached for every packet except those dropped by the early return while waiting for
            // mode 5.
            base.ReceiveData(charactrerictic, data);

        }

        #region Commands

        /// <summary>
        /// Lets the base validate or handle the command first, and passes on a false from it.
        /// Commands not matched here are left to the base and still return true.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.KeepSpeed));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, POWERBEAM_CALIBRATION_REQUIRED_SPEED_KPH / 3.6f));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                    // Before progress starts this is the full 20 s; afterwards, 7.5 s elapsed
                    // gives 12.5, and the result never drops below 0.
                    double timeToFinish = POWERBEAM_CALIBRATION_REQUIRED_TIME;
                    if (calibrationInitTime != DateTime.MinValue)
                    {
                        timeToFinish = Math.Max(0d, POWERBEAM_CALIBRATION_REQUIRED_TIME - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds);
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)timeToFinish));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, calibrationStatus));
                    break;

                case dravivioDeviceCommandType.StartRollDownCalibration:
                    {
                        // A start is rejected in any of the three running states; Success, Failed
                        // or any other state may start again.
                        if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                        {
                            FinishCommandWithFailResult(cmd, "calibration is in progress already");
                        }
                        else
                        {
                            // we are not in calibration, so start it
                            this.calibrationInitSpinDownTime = DateTime.MinValue;
                            // Both timestamps are cleared so the new run gets neither the old
                            // timeout base nor the old elapsed time; rollDownTime is not cleared.
                            this.calibrationInitTime = DateTime.MinValue;
                            this.calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;

                            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        }
                    }
                    break;

                case dravivioDeviceCommandType.StopRollDownCalibration:
                    {
                        if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                        {
                            // Stopping is recorded as Failed, which ends the calibration paths in
                            // SendData and ReceiveData on their next call.
                            this.calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        }
                        else
                        {
                            FinishCommandWithFailResult(cmd, "calibration is not running");
                        }
                    }
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)POWERBEAM_CALIBRATION_REQUIRED_TIME));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                    {
                        // Uses the same speed lookup as ReceiveData, reporting 0 when the
                        // attribute is absent or invalid.
                        var speedAttribute = this.Device.GetCurrectValueByAttribute(dravivioAttribute.Speed);
                        double currSpeed = 0;
                        if (speedAttribute != null && speedAttribute.IsValid)
                        {
                            currSpeed = speedAttribute.Value;
                        }
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)currSpeed));
                    }
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, this.rollDownTime));
                    break;
            }

            return true;

        }

        /// <summary>
        /// Extends the base list with nine calibration commands; duplicates coming from the base
        /// are not removed.
        /// </summary>
        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> supportedCommands = new List<dravivioDeviceCommandType>();
            supportedCommands.AddRange(base.GetSupportedCommands());
            supportedCommands.Add(dravivioDeviceCommandType.StartRollDownCalibration);
            supportedCommands.Add(dravivioDeviceCommandType.StopRollDownCalibration);
            supportedCommands.Add(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
            supportedCommands.Add(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            supportedCommands.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
            supportedCommands.Add(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
            supportedCommands.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
            supportedCommands.Add(dravivioDeviceCommandType.GetRollDownCalibrationType);
            supportedCommands.Add(dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime);
            return supportedCommands.ToArray();
        }
        #endregion

    }

}
