/*
 * Runs a roll-down calibration on one device through device commands. The constructor reads time
 * to finish, required speed, required time, status, calibration speed and type; if any read fails,
 * device is set to null so ValidDevice is false. BeginStartCalibration either resumes monitoring a
 * calibration that is already running or sends a start command whose finish handler starts a 250
 * ms polling timer. Monitor polls time, speed and status, raises onCalibrationChanged on each
 * change, and stops after fetching the failure instruction or roll-down time. Separately, Power
 * and Speed values from the device trigger a calibration speed read and
 * onCalibrationDeviceSpeedChanged.
 */
using alroVel.Device.Command;
using System;
using System.Threading;
using alroVel.Threading;
namespace alroVel.Device.Controller
{
    public class dravivioDeviceRollDownCalibrationController : dravivioDeviceController
    {
        /// <summary>
        /// The device's type value is cast to this enum: HitSpeed is 0 and KeepSpeed is 1, from
        /// declaration order.
        /// </summary>
        public enum dravivioDeviceRollDownCalibrationType
        {
            HitSpeed,
            KeepSpeed,
        }

        /// <summary>
        /// Values are the numbers the device returns for its status. The second group are aliases
        /// with the same numbers; for example, Rolling equals Calibration_Coast, which is 4.
        /// </summary>
        public enum dravivioDeviceRollDownCalibrationStatus
        {
            Not_Calibrated         = 0,
            Calibration_Failed     = 1,
            Calibration_Success    = 2,
            Calibration_Init       = 3,        
            Calibration_Coast      = 4,
            Calibration_Progress   = 5,
            Calibration_CapabilityTest  = 6,
            Calibration_NotSupported = 7,

            Idle = Not_Calibrated,
            Failed = Calibration_Failed,
            Success = Calibration_Success,
            WaitingStartOfCalibration = Calibration_Init,
            Rolling = Calibration_Coast,
            Sprint = Calibration_Progress,
            Checking = Calibration_CapabilityTest,
            StatusNotSupported = Calibration_NotSupported
        }

        /// <summary>
        /// Non-null while a start command is pending; BeginStartCalibration refuses to send a
        /// second one.
        /// </summary>
        dravivioDeviceCommand cmdStartCalibration;

        public event DeviceAction onCalibrationChanged
        {
            add
            {
                _onCalibrationChanged += value;
            }
            remove
            {
                _onCalibrationChanged -= value;
            }
        } dravivioWeakEvent<DeviceAction> _onCalibrationChanged;

        public event DeviceAction onCalibrationDeviceSpeedChanged
        {
            add
            {
                _onCalibrationDeviceSpeedChanged += value;
            }
            remove
            {
                _onCalibrationDeviceSpeedChanged -= value;
            }
        } dravivioWeakEvent<DeviceAction> _onCalibrationDeviceSpeedChanged;

        Timer tmrChecker;

        /// <summary>
        /// time and speed are updated by the constructor and Monitor, requiredTime only by the
        /// constructor, and calibrationSpeed only by device_NewValue.
        /// </summary>
        double requiredSpeed, requiredTime, timeToFinish, calibrationSpeed;

        public double RequiredSpeedMin { get { return requiredSpeed; } }
        public bool HitSpeed { get; private set; }
        public float RollDownTime { get; private set; }

        public bool IsRollDownValid { get { return RollDownTime > 0; } }
        /// <summary>
        /// 25% above the minimum; for example, a required speed of 20 gives 25.
        /// </summary>
        public double RequiredSpeedMax { get { return requiredSpeed + requiredSpeed * 0.25f; } }

        public dravivioDeviceRollDownCalibrationStatus Status { get { return status; } }
        public double TimeToFinish { get { return timeToFinish; } }
        public double RequiredTimeToFinish { get { return requiredTime; } }

        public double CalibrationSpeed
        {
            get { return calibrationSpeed; }
        }

        /// <summary>
        /// Init, Coast and Progress count as running; CapabilityTest and the end states do not.
        /// </summary>
        public bool CalibrationInProgress
        {
            get
            {
                return status == dravivioDeviceRollDownCalibrationStatus.Calibration_Coast ||
                       status == dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                       status == dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;
            }
        }

        /// <summary>
        /// Returns true if monitoring was started or the start command was sent. RollDownTime is
        /// reset to 0, so IsRollDownValid stays false until a new success.
        /// </summary>
        public bool BeginStartCalibration()
        {
            RollDownTime = 0;

            // The cached status is checked first. A running calibration without a timer only needs
            // monitoring, and one with a timer already active returns false.
            if (CalibrationInProgress)
            {
                if (tmrChecker == null)
                    BeginMonitoring();
                else
                    return false;
                return true;
            }

            if (cmdStartCalibration != null)
                return false;

            // The status is refreshed from the device before deciding whether to send a new start
            // command.
            dravivioDeviceCommand statusCmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            dravivioDeviceCommandResult statusRes = statusCmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (statusRes == null || !statusRes.Success)
                return false;
            status = (dravivioDeviceRollDownCalibrationStatus)statusRes.ReturnedValue;

            if (CalibrationInProgress)
            {
                if (tmrChecker == null)
                    BeginMonitoring();
                else
                    return false;
                return true;
            }

            cmdStartCalibration = new dravivioDeviceCommand(dravivioDeviceCommandType.StartRollDownCalibration);
            cmdStartCalibration.onFinish += cmdStartCalibration_onFinish;

            // On a send failure the field is cleared so a later call can try again.
            if (!cmdStartCalibration.StartOnDevice(device))
            {
                cmdStartCalibration = null;
                return false;
            }
            return true;
        }
       
        /// <summary>
        /// Returns true once the stop command is sent; the resulting status change is seen by
        /// Monitor.
        /// </summary>
        public bool BeginStopCalibration()
        {
            if (!CalibrationInProgress)
                return false;

            dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.StopRollDownCalibration);
            if (!cmd.StartOnDevice(device))
                return false;

            return true;
        }

        private void cmdStartCalibration_onFinish(dravivioDevice dev, dravivioDeviceCommand cmd)
        {
            // Cleared first so a new start is allowed. On failure the event is raised without
            // monitoring, and Status keeps its previous value.
            cmdStartCalibration = null;
            if (cmd.Result == null || !cmd.Result.Success)
            {
                CallEvent(_onCalibrationChanged, dev);
                return;
            }
            BeginMonitoring();
            CallEvent(_onCalibrationChanged, dev);
        }

        void BeginMonitoring()
        {
            // The first poll runs immediately, then every 250 ms.
            tmrChecker = new Timer(new TimerCallbackMonitor(Monitor), null, 0, 250);
        }

        void Monitor(object state)
        {
            // Locals hold the fresh readings so they can be compared with the cached fields below.
            double timeToFinish = 0, requiredSpeed = 0;
            dravivioDeviceRollDownCalibrationStatus status;

            // Dispose sets device to null, so a tick that fires after it returns here.
            if (device == null)
                return;

            // Dispose takes the same lock before clearing device, so these three reads do not
            // interleave with it.
            lock (device)
            {
                dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
                dravivioDeviceCommandResult res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
                // Any failed read raises the event and stops polling; the cached values are left
                // unchanged.
                if (res == null || !res.Success)
                {
                    CallEvent(_onCalibrationChanged, device);
                    EndMonitoring();
                    return;
                }
                // ReturnedValue is unboxed as float and then widened to double.
                timeToFinish = (float)res.ReturnedValue;

                cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
                res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
                if (res == null || !res.Success)
                {
                    CallEvent(_onCalibrationChanged, device);
                    EndMonitoring();
                    return;
                }
                requiredSpeed = (float)res.ReturnedValue;

                cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
                res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
                if (res == null || !res.Success)
                {
                    CallEvent(_onCalibrationChanged, device);
                    EndMonitoring();
                    return;
                }
                status = (dravivioDeviceRollDownCalibrationStatus)res.ReturnedValue;
            }

            // Nothing is raised when all three readings match the cached ones.
            if (status != this.status ||
                requiredSpeed != this.requiredSpeed ||
                timeToFinish != this.timeToFinish)
            {
                this.timeToFinish = timeToFinish;
                this.requiredSpeed = requiredSpeed;
                this.status = status;

                // After a failure, the instruction is fetched if possible, then polling stops; a
                // failed fetch leaves the previous instruction in place.
                if (status == dravivioDeviceRollDownCalibrationStatus.Calibration_Failed)
                {
                    dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationFailInstruction);
                    dravivioDeviceCommandResult res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
                    if (res != null && res.Success)
                        CalibrationFailInstruction = (string)cmd.Result.ReturnedValue;

                    CallEvent(_onCalibrationChanged, device);
                    EndMonitoring();
                }
                else if (status == dravivioDeviceRollDownCalibrationStatus.Calibration_Success)
                {
                    dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime);
                    dravivioDeviceCommandResult res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
                    // A successful read with a value above 0 makes IsRollDownValid true.
                    if (res != null && res.Success)
                        RollDownTime = (float)cmd.Result.ReturnedValue;
                    CallEvent(_onCalibrationChanged, device);
                    EndMonitoring();
                }
                else
                    CallEvent(_onCalibrationChanged, device);
            }
        }

        dravivioDeviceRollDownCalibrationStatus status;

        public string CalibrationFailInstruction { get; private set; }

        /// <summary>
        /// A stop command is sent whenever the device is still held, even if no calibration is
        /// running. The handler is removed and device cleared under the lock that Monitor also
        /// uses. The timer is disposed last.
        /// </summary>
        public override void Dispose()
        {
            if (device != null)
            {
                dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.StopRollDownCalibration);
                cmd.StartOnDevice(device);
                lock (device)
                {
                    device.NewValue -= device_NewValue;
                    device = null;
                }
            }
            
            base.Dispose();
            EndMonitoring();
        }
        void EndMonitoring()
        {
            if (tmrChecker != null)
            {
                tmrChecker.Dispose();
                tmrChecker = null;
            }
        }

        /// <summary>
        /// Every read must succeed in order. The first failure leaves device null, so ValidDevice
        /// is false and there is no NewValue subscription and no monitoring.
        /// </summary>
        public dravivioDeviceRollDownCalibrationController(dravivioDevice device) : base(device)
        {
            dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
            dravivioDeviceCommandResult res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            timeToFinish = (float)res.ReturnedValue;
            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            this.requiredSpeed = (float)res.ReturnedValue;    
            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            requiredTime = (float)res.ReturnedValue;

            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            status = (dravivioDeviceRollDownCalibrationStatus)res.ReturnedValue;

            // Only the success of this read is checked; its value is not stored here.
            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);    
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }

            cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationType);
            res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (res == null || !res.Success)
            {
                this.device = null;
                return;
            }
            this.HitSpeed = (dravivioDeviceRollDownCalibrationType)res.ReturnedValue == dravivioDeviceRollDownCalibrationType.HitSpeed;

            // The handler is attached only after all reads succeed. If the device is already
            // calibrating, monitoring starts at once.
            this.device.NewValue += device_NewValue;
            if (CalibrationInProgress)
                BeginMonitoring();
        }

        /// <summary>
        /// Power and Speed values trigger a calibration speed read. The event fires only when the
        /// value differs from the cache, which starts at 0, so the first non-zero reading raises
        /// it.
        /// </summary>
        private void device_NewValue(dravivioDeviceAttributeValue val)
        {
            if(val.Attribute == dravivioAttribute.Power || val.Attribute == dravivioAttribute.Speed)
            {
                dravivioDeviceCommand cmd = new dravivioDeviceCommand(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
                dravivioDeviceCommandResult res = cmd.StartOnDeviceSynchronously(device, TimeSpan.Zero);
                if (res == null || !res.Success)
                {
                    return;
                }
                if(calibrationSpeed!=(float)res.ReturnedValue)
                {
                    calibrationSpeed = (float)res.ReturnedValue;
                    CallEvent(_onCalibrationDeviceSpeedChanged, device);
                }
            }
        }
    }
}
