/*
 * Drives a Bluetooth fitness machine through the FTMS control point. Each incoming notification
 * goes through ReceiveData. It decodes the data into recorded values, targets the device reports,
 * or calibration state, and then sends at most one pending request. Requests follow a fixed
 * priority: control permission, a start command for devices with the Elite trainer service,
 * spin-down calibration, wheel circumference, system weight, then target power or slope. Only one
 * control-point write may be outstanding; runningCPOperation tracks it until a matching response
 * arrives or 3 seconds pass. StartCommand only changes the wanted state, and the writes happen on
 * later notifications, timed against one Stopwatch.
 */
using alroVel.Device.BLE.Characteristicdata.FTMS;
using alroVel.Device.Command;
using alroVel.Device.Controller;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Keeps the wanted state (mode, targets, calibration request) apart from the values the device
    /// last reported. ReceiveData closes the gap between them one write at a time.
    /// </summary>
    public class FtmsBleController : BleDeviceController
    {
        /// <summary>
        /// Starting value for calibrationRequiredSpeed. CancelCalibration restores it whenever a
        /// calibration ends without success.
        /// </summary>
        private static readonly float DefaultCalibrationRequiredSpeed = 8.33333397f;

        /// <summary>
        /// All time gaps are in milliseconds, because they are compared with
        /// Clock.ElapsedMilliseconds. If the target already matches the device, it is still resent
        /// once this much time has passed since the last send.
        /// </summary>
        private static readonly long KeepAliveResistanceSetTimeGap = 30000L;
        
        /// <summary>
        /// Limits feature reads to one per second while ftmsFeatures is still unknown.
        /// </summary>
        private static readonly long MinimalFeaturesRequestTimeGap = 1000L;

        /// <summary>
        /// Shortest wait between two resistance writes when the target differs from the device.
        /// ShouldSetWeight uses the same gap.
        /// </summary>
        private static readonly long MinimalResistanceSetTimeGap = 1000L;

        /// <summary>
        /// Shortest wait between two spin-down start requests while the status stays
        /// Calibration_Init.
        /// </summary>
        private static readonly long MinimalStartCalibrationtTimeGap = 5000L;

        /// <summary>
        /// Shortest wait between two wheel circumference writes.
        /// </summary>
        private static readonly long MinimalWheelCircumferenceSetTimeGap = 10000L;

        /// <summary>
        /// Latest speed from indoor bike data, already divided by 3.6. GetRollDownCalibrationSpeed
        /// reports it.
        /// </summary>
        private double calibrationSpeed;

        /// <summary>
        /// Moves from Init to Progress to Coast to Success. It becomes Failed on device error, on
        /// timeout, on cancel, on permission loss or on disconnect. Init, Progress and Coast count
        /// as running.
        /// </summary>
        private dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibrationStatus;

        /// <summary>
        /// Replaced by the device's value once a spin-down response succeeds, and reset to the
        /// default on cancel.
        /// </summary>
        private float calibrationRequiredSpeed = DefaultCalibrationRequiredSpeed;

        /// <summary>
        /// Stays null until the features message picks a mode or SetResistanceControlType sets one.
        /// Disconnect does not clear it, so the chosen mode survives a reconnect.
        /// </summary>
        private dravivioDeviceTrainerControlMode? currentControlMode;

        /// <summary>
        /// Stays null until the feature characteristic is read. All Support* properties report
        /// false until then.
        /// </summary>
        private BleFtmsFeature ftmsFeatures;

        private long lastFeaturesRequestTimestamp;

        private long lastResistanceSetTimestamp;

        private long lastStartSpindownTimestamp;

        private long lastWeigthSetTimestamp;

        private long lastWheelCircumferenceSetTimestamp;

        /// <summary>
        /// The one control-point request awaiting a response. Every control-point send must find it
        /// null. It is cleared by a matching response, by a failed write, by the 3-second timeout
        /// or by disconnect.
        /// </summary>
        private ControlPointOperation? runningCPOperation;

        /// <summary>
        /// Set when the device responds to StartOrResume, whatever the result code. Cleared on
        /// reset, on permission loss and on disconnect, so the command is sent again afterwards.
        /// </summary>
        private bool startTrainingCommandConfirmed;

        /// <summary>
        /// System weight from the last successful write to the Elite weight characteristic. It is
        /// what the code expects the device to hold, not a value read back.
        /// </summary>
        private int? systemWeightOnDevice;

        /// <summary>
        /// Raw target power from the device's TargetPowerChanged status. SendResistance compares
        /// against this, not against what was sent.
        /// </summary>
        private short? targetPowerOnDevice;

        /// <summary>
        /// Wanted slope, stored unscaled. RawSlope converts it only when comparing or sending.
        /// </summary>
        private double targetSlope;

        /// <summary>
        /// Raw grade (value × 100) from the device's BikeSimulationParametersChanged status.
        /// </summary>
        private short? targetSlopeOnDevice;

        /// <summary>
        /// Raw circumference (metres × 10000) from the device's WheelCircumferenceChanged status.
        /// </summary>
        private ushort? wheelCircumferenceOnDevice;

        /// <summary>
        /// Wanted ERG power. SendResistance writes it whenever it differs from targetPowerOnDevice.
        /// </summary>
        private int targetPower = 100;

        #region Constructors

        /// <summary>
        /// Starts the clock at once, so a stored timestamp of 0 means the gap equals the time since
        /// construction. This is how a reset timestamp makes the next send come soon.
        /// </summary>
        public FtmsBleController(BleDeviceBase device) : base(device)
        {
            Clock = Stopwatch.StartNew();
        }

        #endregion Constructors

        #region Properties

        public bool ControlPermissionGranted { get; private set; }

        /// <summary>
        /// True only while a spin-down is under way. When it is true, ReceiveData skips the wheel,
        /// weight and resistance writes.
        /// </summary>
        private bool CalibrationRunning => calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init
            || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress
            || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;

        private Stopwatch Clock { get; }

        /// <summary>
        /// Falls back to 11 when Settings is not the user-defined environment type.
        /// </summary>
        private double CurrentBikeWeight => (Settings as dravivioDeviceUserDefinedEnvironment)?.User.Bike.Weight ?? 11;

        /// <summary>
        /// Takes the user's weight from the user-defined environment if present, otherwise
        /// Settings.Weight. It falls back to 75 when Settings is null.
        /// </summary>
        private double CurrentUserWeight => (Settings as dravivioDeviceUserDefinedEnvironment)?.User.Weight ?? Settings?.Weight ?? 75f;

        /// <summary>
        /// Falls back to 2.1 when Settings is null. RawWheelCircumference scales it by 10000 for
        /// the device.
        /// </summary>
        private double CurrentWheelCircumference => (float?)Settings?.Circumference ?? 2.1f;

        private bool SupportCalibration => ftmsFeatures?.SupportedTargetSettings.HasFlag(BleFtmsFeature.TargetSettings.SpinDown) ?? false;

        private bool SupportErgMode => ftmsFeatures?.SupportedTargetSettings.HasFlag(BleFtmsFeature.TargetSettings.Power) ?? false;

        private bool SupportSimMode => ftmsFeatures?.SupportedTargetSettings.HasFlag(BleFtmsFeature.TargetSettings.BikeSimulationParams) ?? false;

        private bool SupportWheelCircumferenceSettings => ftmsFeatures?.SupportedTargetSettings.HasFlag(BleFtmsFeature.TargetSettings.WheelCircumference) ?? false;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Builds a SetBikeSimulationParameters request of seven bytes: op code, wind speed (int16,
        /// × 1000), grade (int16, × 100), rolling resistance (byte, × 10000) and wind resistance
        /// (byte, × 100). Each value is clamped to its field. For example, slope 5, wind 0, rolling
        /// 0.004 and wind resistance 0.52 give grade 500, wind 0, rolling 40 and wind resistance
        /// 52. Multi-byte fields come from BitConverter in the host's byte order.
        /// </summary>
        public static byte[] BikeSimulationParameterCommnad(double slope, double windSpeed, double rollingResistance, double windReistance)
        {
            var rawWindSpeed = BitConverter.GetBytes((short)MathHelper.Clamp(windSpeed * 1000, short.MinValue, short.MaxValue));
            var rawSlope = BitConverter.GetBytes(RawSlope(slope));
            var rawRollingResistance = (byte)MathHelper.Clamp(rollingResistance * 10000, byte.MinValue, byte.MaxValue);
            var rawWindReistance = (byte)MathHelper.Clamp(windReistance * 100, byte.MinValue, byte.MaxValue);

            return new byte[] {
                (byte)BleFtmsControlPoint.RequestOpCode.SetBikeSimulationParameters,
                rawWindSpeed[0], rawWindSpeed[1],
                rawSlope[0], rawSlope[1],
                rawRollingResistance,
                rawWindReistance
            };
        }

        /// <summary>
        /// Builds a three-byte SetTargetPower request: the op code, then a clamped int16 power. For
        /// example, 250 W gives raw 250 as two bytes in host byte order.
        /// </summary>
        public static byte[] TargetPowerCommand(int targetPower)
        {
            var rawPower = BitConverter.GetBytes(RawPower(targetPower));

            return new byte[] {  (byte)BleFtmsControlPoint.RequestOpCode.SetTargetPower, rawPower[0], rawPower[1] };
        }

        /// <summary>
        /// Builds a three-byte SetWheelCircumference request: the op code, then the circumference ×
        /// 10000 as a ushort. For example, 2.1 gives 21000, and anything above 6.5535 clamps to
        /// 65535.
        /// </summary>
        public static byte[] WheelCircumferenceCommand(double wheelCircumference)
        {
            var rawWheeCircumference = BitConverter.GetBytes(RawWheelCircumference(wheelCircumference));

            return new byte[] {  (byte)BleFtmsControlPoint.RequestOpCode.SetWheelCircumference, rawWheeCircumference[0], rawWheeCircumference[1] };
        }

        /// <summary>
        /// Clears everything learned from or granted by the device, so that permission, start,
        /// wheel and targets are negotiated again after reconnecting. Features and the chosen
        /// control mode are kept. A running calibration is marked failed.
        /// </summary>
        public override void DeviceDisconnected()
        {
            base.DeviceDisconnected();

            ControlPermissionGranted = false;
            runningCPOperation = null;
            targetPowerOnDevice = null;
            wheelCircumferenceOnDevice = null;
            targetSlopeOnDevice = null;
            lastResistanceSetTimestamp = 0;
            lastFeaturesRequestTimestamp = 0;
            lastWheelCircumferenceSetTimestamp = 0;
            lastWeigthSetTimestamp = 0;
            startTrainingCommandConfirmed = false;
            systemWeightOnDevice = 0;
            calibrationSpeed = 0;

            CancelCalibration();
        }

        /// <summary>
        /// Adds trainer commands to the base list only once features are known. Mode commands need
        /// ERG or simulation support. Calibration commands additionally need spin-down support. The
        /// list can grow after the features message arrives.
        /// </summary>
        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var adaptreCmds = new List<dravivioDeviceCommandType>();
            adaptreCmds.AddRange(base.GetSupportedCommands());

            if(SupportErgMode || SupportSimMode)
            {
                adaptreCmds.Add(dravivioDeviceCommandType.GetResistanceControlType);
                adaptreCmds.Add(dravivioDeviceCommandType.SetResistanceControlType);

                if (SupportErgMode) adaptreCmds.Add(dravivioDeviceCommandType.SetPower);
                if (SupportSimMode) adaptreCmds.Add(dravivioDeviceCommandType.SetSlope);

                if(SupportCalibration)
                {
                    adaptreCmds.Add(dravivioDeviceCommandType.StartRollDownCalibration);
                    adaptreCmds.Add(dravivioDeviceCommandType.StopRollDownCalibration);
                    adaptreCmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
                    adaptreCmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
                    adaptreCmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
                    adaptreCmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
                    adaptreCmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
                    adaptreCmds.Add(dravivioDeviceCommandType.GetRollDownCalibrationType);
                }
            }

            return adaptreCmds.ToArray();
        }

        /// <summary>
        /// Entry point for every notification: it decodes the payload, then sends at most one
        /// pending request. Each send branch returns early, so lower-priority writes wait for later
        /// notifications.
        /// </summary>
        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);

            // Features are read from the device rather than waited for. The request repeats at
            // most once per second until a features message sets ftmsFeatures.
            if (ftmsFeatures == null && Clock.ElapsedMilliseconds - lastFeaturesRequestTimestamp > MinimalFeaturesRequestTimeGap)
            {
                Device?.ReadCharacteristicData(BleApi.GUID_CHAR_FITNESS_MACHINE_FEATURE);
                lastFeaturesRequestTimestamp = (long)Clock.ElapsedMilliseconds;
            }

            // Runs before the message is decoded, so an operation older than 3 seconds stops
            // blocking new writes.
            TryInvalidateRunningCPOperation();

            if (characteristic == BleApi.GUID_CHAR_INDOOR_BIKE_DATA)
            {
                ProcessBikeDataMessage(data);
            }
            else if (characteristic == BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT)
            {
                ProcessControlPointMessage(data);
            }
            else if (characteristic == BleApi.GUID_CHAR_FITNESS_MACHINE_STATUS)
            {
                ProcessStatusMessage(data);
            }
            else if (characteristic == BleApi.GUID_CHAR_FITNESS_MACHINE_FEATURE)
            {
                ProcessFeaturesMessage(data);
            }

            // Nothing else may be sent before control is granted. RequestControlPermission itself
            // skips the write while another operation is outstanding.
            if (!ControlPermissionGranted)
            {
                RequestControlPermission();
                return;
            }

            // Applies only to devices with the Elite trainer service. It repeats until a
            // StartOrResume response sets startTrainingCommandConfirmed.
            if (ShouldSendStartTrainingCommand())
            {
                SendStartOrResume();
                return;
            }

            // During calibration only the spin-down request can be sent. Progress and Coast just
            // wait for status notifications.
            if (CalibrationRunning)
            {
                if (ShouldStartSpinDown(lastStartSpindownTimestamp))
                {
                    StartSpinDownCalibration();
                }

                return;
            }

            if (ShouldSetWheelCircumeference(CurrentWheelCircumference, lastWheelCircumferenceSetTimestamp))
            {
                SetWheelCircumference(CurrentWheelCircumference);
                return;
            }

            // Weights are read once so that the check and the write use the same values.
            var userWeight = CurrentUserWeight;
            var bikeWeight = CurrentBikeWeight;

            if (ShouldSetWeight(userWeight, bikeWeight))
            {
                SetWeight(userWeight, bikeWeight);
                return;
            }

            if (SupportErgMode || SupportSimMode)
            {
                SendResistance();
            }
        }

        /// <summary>
        /// Returns false for a null, unsupported or invalid command, leaving it unfinished. Once a
        /// result has been given, including a failure result, it returns true. Set commands only
        /// change the wanted state and clear lastResistanceSetTimestamp, so the next notification
        /// can send right away.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (cmd == null || !GetSupportedCommands().Contains(cmd.CommandType))
            {
                return false;
            }

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                {
                    // Accepted only in PowerControl mode. The parameter must be a boxed int,
                    // because the unboxing casts below throw otherwise.
                    if (cmd.Parameter == null || currentControlMode != dravivioDeviceTrainerControlMode.PowerControl || !SupportErgMode)
                    {
                        return false;
                    }

                    if (cmd.Parameter != null)
                    {
                        var deviceTargetPower = (int?)targetPowerOnDevice;
                        var rawTargetPower = RawPower((int)cmd.Parameter);

                        // When the requested raw power already equals the device's value, the
                        // command succeeds without scheduling a write.
                        if (deviceTargetPower != rawTargetPower)
                        {
                            targetPower = RawPower((int)cmd.Parameter);
                            lastResistanceSetTimestamp = 0;
                        }
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                }

                case dravivioDeviceCommandType.SetSlope:
                {
                    // Accepted only in SlopeControl mode. The parameter must be a boxed float for
                    // the unboxing casts.
                    if (cmd.Parameter == null || currentControlMode != dravivioDeviceTrainerControlMode.SlopeControl || !SupportSimMode)
                    {
                        return false;
                    }

                    if (cmd.Parameter != null)
                    {
                        // Compares in raw units, so slopes that differ by less than 0.01 count as
                        // equal. For example, 5.001 and 5.0 both give 500, and no new write is
                        // scheduled.
                        var deviceTargetSlope = (int?)targetSlopeOnDevice;
                        var rawTargetSlope = RawSlope((float)cmd.Parameter);

                        if (deviceTargetSlope != rawTargetSlope)
                        {
                            targetSlope = (float)cmd.Parameter;
                            lastResistanceSetTimestamp = 0;
                        }
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                }

                case dravivioDeviceCommandType.GetResistanceControlType:
                {
                    if (currentControlMode == null)
                    {
                        return false;
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, currentControlMode.Value));
                    break;
                }

                case dravivioDeviceCommandType.SetResistanceControlType:
                {
                    // Rejects a request for the mode already active. Any mode other than
                    // SlopeControl is treated as ERG and needs power support.
                    if (cmd.Parameter == null || currentControlMode == (dravivioDeviceTrainerControlMode)cmd.Parameter)
                    {
                        return false;
                    }

                    var isSlopeCommand = ((dravivioDeviceTrainerControlMode)cmd.Parameter) == dravivioDeviceTrainerControlMode.SlopeControl;

                    // && binds tighter than ||. The request fails when slope is requested without
                    // simulation support, or another mode without ERG support.
                    if (isSlopeCommand && !SupportSimMode || !isSlopeCommand && !SupportErgMode)
                    {
                        return false;
                    }

                    // Clearing the timestamp lets the new mode's target go out on the next
                    // notification instead of waiting up to the keep-alive gap.
                    lastResistanceSetTimestamp = 0;
                    currentControlMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                }

                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                {
                    // Always reports HitSpeed. The client has to reach calibrationRequiredSpeed
                    // before coasting.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.HitSpeed));
                    break;
                }

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                {
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, calibrationRequiredSpeed));
                    return true;
                }

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                {
                    // No required time or time-to-finish is tracked here, so these two queries
                    // report 0.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 0));
                    return true;
                }

                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                {
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 0));
                    return true;
                }


                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                {
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, GetCalibrationSpeed()));
                    return true;
                }

                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                {
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, calibrationStatus));
                    return true;
                }

                // Only marks the status as Init. The SpinDown write is sent by ReceiveData on a
                // later notification.
                case dravivioDeviceCommandType.StartRollDownCalibration:
                {
                        if(CalibrationRunning)
                        {
                            FinishCommandWithFailResult(cmd, "calibration is in progress already");
                            return true;
                        }

                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                }

                case dravivioDeviceCommandType.StopRollDownCalibration:
                {
                    if(!CalibrationRunning)
                    {
                        FinishCommandWithFailResult(cmd, "calibration is not running");
                        return true;
                    }

                    CancelCalibration();
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                }

                default:
                {
                    base.StartCommand(cmd);
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Clamps to the int16 range of the power field. For example, 40000 becomes 32767.
        /// </summary>
        private static short RawPower(int power)
        {
            return (short)MathHelper.Clamp(power, short.MinValue, short.MaxValue);
        }

        /// <summary>
        /// Scales by 100 and truncates toward zero. For example, 2.345 gives 234 and -1.5 gives
        /// -150.
        /// </summary>
        private static short RawSlope(double slope)
        {
            return (short)MathHelper.Clamp(slope * 100, short.MinValue, short.MaxValue);
        }

        private static ushort RawWheelCircumference(double wheelCircumference)
        {
            return (ushort)MathHelper.Clamp(wheelCircumference * 10000, ushort.MinValue, ushort.MaxValue);
        }
        
        /// <summary>
        /// Does nothing unless a calibration is running. Otherwise it clears the spin-down
        /// timestamp, so the next start is not delayed by the 5-second gap, and restores the
        /// default required speed.
        /// </summary>
        private void CancelCalibration()
        {
            if (!CalibrationRunning)
            {
                return;
            }

            lastStartSpindownTimestamp = 0;
            calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
            calibrationRequiredSpeed = DefaultCalibrationRequiredSpeed;
        }

        /// <summary>
        /// Control-point writes need a connected device exposing the control point characteristic
        /// and no outstanding operation. Most senders also need control permission; only the
        /// permission request passes false.
        /// </summary>
        private bool CanSendCPCommand(bool needControlPermission)
        {
            var canSend = Device != null && Device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected && runningCPOperation == null && Device.SupportCharacterictic(BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT);

            return needControlPermission ? (canSend && ControlPermissionGranted) : canSend;
        }

        private float GetCalibrationSpeed()
        { 
            return (float)calibrationSpeed;
        }

        private int GetEliteSystemWeight(double userWeight, double bikeWeight)
        {
            return EliteBleController.GetSystemWeight(userWeight, bikeWeight);
        }

        /// <summary>
        /// Records each field that is present as its own value, tagged with the FTMS source. Absent
        /// fields are skipped rather than recorded as zero.
        /// </summary>
        private void ProcessBikeDataMessage(byte[] message)
        {
            var indoorBikeData = new BleIndoorBikeData(message);

            if (indoorBikeData.HeartRate.HasValue)
            {
                RecordData(new dravivioAttributeValue[]{ new dravivioAttributeValue(dravivioAttribute.HeartRate, indoorBikeData.HeartRate.Value) }, ReaderSource.FTMS);
            }

            if (indoorBikeData.InstantPower.HasValue)
            {
                RecordData(new dravivioAttributeValue[]{ new dravivioAttributeValue(dravivioAttribute.Power, indoorBikeData.InstantPower.Value) }, ReaderSource.FTMS);
            }

            if (indoorBikeData.InstantCadence.HasValue)
            {
                RecordData(new dravivioAttributeValue[]{ new dravivioAttributeValue(dravivioAttribute.Cadence, indoorBikeData.InstantCadence.Value) }, ReaderSource.FTMS);
            }

            if (indoorBikeData.InstantSpeed.HasValue)
            {
                // Divides the reported speed by 3.6. The same value feeds calibrationSpeed, so the
                // calibration queries see the live speed.
                RecordData(new dravivioAttributeValue[]{ new dravivioAttributeValue(dravivioAttribute.Speed, indoorBikeData.InstantSpeed.Value / 3.6 ) }, ReaderSource.FTMS);

                calibrationSpeed = indoorBikeData.InstantSpeed.Value / 3.6;
            }
        }

        /// <summary>
        /// Handles responses to this controller's requests. Then it clears the outstanding
        /// operation whose request code matches, whatever the result, so the next write can
        /// proceed.
        /// </summary>
        private void ProcessControlPointMessage(byte[] data)
        {
            var controlPoint = new BleFtmsControlPoint(data);

            if (controlPoint.OpCode == BleFtmsControlPoint.ResponseOpCode)
            {
                switch (controlPoint.RequestCode)
                {
                    case BleFtmsControlPoint.RequestOpCode.StartOrResume:
                    {
                        startTrainingCommandConfirmed = true;
                        break;
                    }

                    case BleFtmsControlPoint.RequestOpCode.RequestControl:
                    {
                        // Only a Success result grants control. Any other result leaves it false,
                        // and ReceiveData asks again on a later notification.
                        if (controlPoint.Result == BleFtmsControlPoint.ResultCode.Success)
                        {
                            ControlPermissionGranted = true;
                        }

                        break;
                    }

                    case BleFtmsControlPoint.RequestOpCode.SpinDown:
                    {
                        // A successful spin-down response moves Init to Progress, which stops
                        // further start requests. It needs at least two parameter bytes for the
                        // speed.
                        if (controlPoint.Result == BleFtmsControlPoint.ResultCode.Success && controlPoint.Parameters.Length > 1)
                        {
                            calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;

                            if (CalibrationRunning)
                            {
                                // Reads an unsigned 16-bit value from the first two parameter
                                // bytes and divides it by 360 (that is, by 100 and then by 3.6).
                                // For example, 3000 gives about 8.33, in the same units as
                                // calibrationSpeed.
                                calibrationRequiredSpeed = BitConverterHelper.ToUInt16(controlPoint.Parameters, 0) / 360f;
                            }
                        }
                        break;
                    }
                }
            }

            if (runningCPOperation.HasValue)
            {
                if (runningCPOperation.Value.RequestCode == controlPoint.RequestCode)
                {
                    runningCPOperation = null;
                }
            }
        }

        /// <summary>
        /// Each features message replaces ftmsFeatures and notifies listeners, because
        /// GetSupportedCommands depends on it.
        /// </summary>
        private void ProcessFeaturesMessage(byte[] data)
        {
            ftmsFeatures = new BleFtmsFeature(data);

            var modeMask = BleFtmsFeature.TargetSettings.Power | BleFtmsFeature.TargetSettings.BikeSimulationParams;

            // Picks a starting mode only when none is set. It prefers PowerControl when both ERG
            // and simulation are supported.
            if (currentControlMode == null && (ftmsFeatures.SupportedTargetSettings & modeMask) != 0)
            {
                currentControlMode = ftmsFeatures.SupportedTargetSettings.HasFlag(BleFtmsFeature.TargetSettings.Power) ? dravivioDeviceTrainerControlMode.PowerControl : dravivioDeviceTrainerControlMode.SlopeControl;
            }

            OnSupportedCommandsChanged();
        }

        private void ProcessStatusMessage(byte[] data)
        {
            var status = new BleFtmsStatus(data);

            switch (status.StatusCode)
            {
                // After a reset or lost permission, both flags are cleared. The next notification
                // then requests control and, where needed, sends start again. A running
                // calibration fails.
                case BleFtmsStatus.StatusOpCode.Reset:
                case BleFtmsStatus.StatusOpCode.ControlPermissionLost:
                {
                    ControlPermissionGranted = false;
                    startTrainingCommandConfirmed = false;

                    if (CalibrationRunning)
                    {
                        CancelCalibration();
                    }

                    break;
                }

                case BleFtmsStatus.StatusOpCode.TargetPowerChanged:
                {
                    targetPowerOnDevice = BitConverterHelper.ToInt16(status.Parameters, 0);
                    break;
                }

                case BleFtmsStatus.StatusOpCode.BikeSimulationParametersChanged:
                {
                    // Reads the grade from parameter offset 2, after the two wind-speed bytes,
                    // matching the layout built by BikeSimulationParameterCommnad.
                    targetSlopeOnDevice = BitConverterHelper.ToInt16(status.Parameters, 2);
                    break;
                }

                case BleFtmsStatus.StatusOpCode.WheelCircumferenceChanged:
                {
                    wheelCircumferenceOnDevice = BitConverterHelper.ToUInt16(status.Parameters, 0);
                    break;
                }

                case BleFtmsStatus.StatusOpCode.SpinDownStatus:
                {
                    // Spin-down status is ignored unless a calibration is running, so late
                    // notifications cannot revive a finished or cancelled one.
                    if (CalibrationRunning && status.Parameters.Length != 0)
                    {
                        var statusCode = (BleFtmsStatus.SpinDownStatus)BitConverterHelper.ToUInt8(status.Parameters, 0);

                        switch (statusCode)
                        {
                            case BleFtmsStatus.SpinDownStatus.Requested:
                            {
                                calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;
                                break;
                            }
                            case BleFtmsStatus.SpinDownStatus.Success:
                            {
                                calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                                break;
                            }
                            case BleFtmsStatus.SpinDownStatus.Error:
                            {
                                CancelCalibration();
                                break;
                            }
                            case BleFtmsStatus.SpinDownStatus.StopPedaling:
                            {
                                calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                                break;
                            }
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Checks the send conditions without requiring permission, since this request is the one
        /// that obtains it.
        /// </summary>
        private void RequestControlPermission()
        {
            if (CanSendCPCommand(false))
            {
                var message = new byte[] { (byte)BleFtmsControlPoint.RequestOpCode.RequestControl };

                // The operation is recorded before the write so that the gate is closed during the
                // write. A failed write clears it at once, letting the next notification retry
                // without the 3-second timeout.
                runningCPOperation = new ControlPointOperation(message, Clock.ElapsedMilliseconds);

                if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT, message, true))
                {
                    runningCPOperation = null;
                }
            }
        }

        /// <summary>
        /// Sends when the target differs from the device and more than 1 second has passed, or in
        /// any case after 30 seconds. For example, with target 200, device 150 and a last send 1500
        /// ms ago, it sends; with both at 200 and the last send 20 s ago, it waits.
        /// </summary>
        private void SendResistance()
        {
            var timeGap = Clock.ElapsedMilliseconds - lastResistanceSetTimestamp;

            if (currentControlMode == dravivioDeviceTrainerControlMode.PowerControl)
            {
                if (RawPower(targetPower) != targetPowerOnDevice && timeGap > MinimalResistanceSetTimeGap || timeGap > KeepAliveResistanceSetTimeGap)
                {
                    SetTargetPower(targetPower);
                }
            }
            else if (currentControlMode == dravivioDeviceTrainerControlMode.SlopeControl)
            {
                if (RawSlope(targetSlope) != targetSlopeOnDevice && timeGap > MinimalResistanceSetTimeGap || timeGap > KeepAliveResistanceSetTimeGap)
                {
                    SetTargetSlope(targetSlope);
                }
            }
        }

        /// <summary>
        /// Needs control permission, so ReceiveData only reaches it after control is granted.
        /// </summary>
        private void SendStartOrResume()
        {
            if (CanSendCPCommand(true))
            {
                var message = new byte[] { (byte)BleFtmsControlPoint.RequestOpCode.StartOrResume };

                runningCPOperation = new ControlPointOperation(message, Clock.ElapsedMilliseconds);

                if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT, message, true))
                {
                    runningCPOperation = null;
                }
            }
        }

        /// <summary>
        /// The timestamp is taken before the write. A write that fails or is blocked still waits
        /// out the 1-second gap before the next attempt.
        /// </summary>
        private void SetTargetPower(int targetPower)
        {
            if (CanSendCPCommand(true))
            {
                lastResistanceSetTimestamp = Clock.ElapsedMilliseconds;

                var message = TargetPowerCommand(targetPower);

                runningCPOperation = new ControlPointOperation(message, Clock.ElapsedMilliseconds);

                if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT, message, true))
                {
                    runningCPOperation = null;
                }
            }
        }

        private void SetTargetSlope(double slope)
        {
            if (CanSendCPCommand(true))
            {
                lastResistanceSetTimestamp = Clock.ElapsedMilliseconds;

                // Always sends zero wind with fixed rolling (0.004) and wind (0.52) coefficients,
                // so only the slope varies.
                var message = BikeSimulationParameterCommnad(slope, 0, 0.004, 0.52);

                runningCPOperation = new ControlPointOperation(message, Clock.ElapsedMilliseconds);

                if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT, message, true))
                {
                    runningCPOperation = null;
                }
            }
        }

        /// <summary>
        /// Writes to the Elite weight characteristic, not the control point. Neither control
        /// permission nor the outstanding-operation gate applies. The expected weight is stored
        /// only when the write reports success.
        /// </summary>
        private void SetWeight(double userWeight, double bikeWeight)
        {
            if (Device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected)
            {
                var message = EliteBleController.SystemWeightCommand(userWeight, bikeWeight);

                if (Device.WriteCharacteristicData(BleApi.GUID_CHAR_ELITE_SYSTEM_WEIGHT, message, true, true))
                {
                    systemWeightOnDevice = GetEliteSystemWeight(userWeight, bikeWeight);
                }
            }
        }

        private void SetWheelCircumference(double wheelCircumference)
        {
            if (CanSendCPCommand(true))
            {
                lastWheelCircumferenceSetTimestamp = Clock.ElapsedMilliseconds;

                var message = WheelCircumferenceCommand(wheelCircumference);

                runningCPOperation = new ControlPointOperation(message, Clock.ElapsedMilliseconds);

                if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT, message, true))
                {
                    runningCPOperation = null;
                }
            }
        }

        /// <summary>
        /// Without a device no start is needed. Devices lacking the Elite trainer service never get
        /// the command.
        /// </summary>
        private bool ShouldSendStartTrainingCommand()
        {
            if (Device == null)
            {
                return false;
            }

            return Device.SupportService(BleApi.GUID_ELITE_TRAINER) && startTrainingCommandConfirmed == false;
        }

        /// <summary>
        /// False unless the device exposes the Elite weight characteristic. Otherwise it is true
        /// when the computed weight differs from the last written value and more than 1 second has
        /// passed since lastWeigthSetTimestamp.
        /// </summary>
        private bool ShouldSetWeight(double userWeight, double bikeWeight)
        {
            if (Device?.SupportCharacterictic(BleApi.GUID_CHAR_ELITE_SYSTEM_WEIGHT) ?? false)
            {
                var timeGap = Clock.ElapsedMilliseconds - lastWeigthSetTimestamp;
                var systemWeightOnDevice = (int?)this.systemWeightOnDevice;
                var systemWeight = GetEliteSystemWeight(userWeight, bikeWeight);

                return systemWeightOnDevice != systemWeight && timeGap > MinimalResistanceSetTimeGap;
            }

            return false;
        }

        /// <summary>
        /// Only applies in SlopeControl mode, when the device supports the setting and its reported
        /// raw value differs. It is then retried at most every 10 seconds. For example, 2.1 gives
        /// 21000; with no report yet, the null never equals it and the wheel circumference is sent.
        /// </summary>
        private bool ShouldSetWheelCircumeference(double wheelCircumference, long lastSendTimestamp)
        {
            var timeGap = Clock.ElapsedMilliseconds - lastSendTimestamp;
            var wheelCircumferenceRaw = RawWheelCircumference(wheelCircumference);
            if (currentControlMode == dravivioDeviceTrainerControlMode.SlopeControl)
            {
                if ((int)wheelCircumferenceRaw != (int?)wheelCircumferenceOnDevice && SupportWheelCircumferenceSettings)
                {
                    return timeGap > MinimalWheelCircumferenceSetTimeGap;
                }
            }

            return false;
        }

        /// <summary>
        /// True only in the Init state and more than 5 seconds after the last start attempt, so
        /// unanswered starts repeat no faster than that.
        /// </summary>
        private bool ShouldStartSpinDown(long lastSendTimestamp)
        {
            var timeGap = Clock.ElapsedMilliseconds - lastSendTimestamp;

            return calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init && timeGap > MinimalStartCalibrationtTimeGap;
        }

        private void StartSpinDownCalibration()
        {
            if (CanSendCPCommand(true))
            {
                lastStartSpindownTimestamp = Clock.ElapsedMilliseconds;

                // Sends the SpinDown op code with parameter 1.
                var message = new byte[] { (byte)BleFtmsControlPoint.RequestOpCode.SpinDown, 1 };

                runningCPOperation = new ControlPointOperation(message, Clock.ElapsedMilliseconds);

                if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT, message, true))
                {
                    runningCPOperation = null;
                }
            }
        }
        
        /// <summary>
        /// Drops an operation older than 3 seconds. If the unanswered request was a spin-down, a
        /// running calibration is failed instead of waiting forever.
        /// </summary>
        private void TryInvalidateRunningCPOperation()
        {
            if (runningCPOperation?.IsExpired(Clock.ElapsedMilliseconds) ?? false)
            {
                if (runningCPOperation.Value.RequestCode == BleFtmsControlPoint.RequestOpCode.SpinDown)
                {
                    if (CalibrationRunning)
                    {
                        CancelCalibration();
                    }
                }

                runningCPOperation = null;
            }
        }

        #endregion Methods

        /// <summary>
        /// Records one outstanding control-point request: its bytes, its send time and the op code
        /// used to match the response.
        /// </summary>
        private struct ControlPointOperation
        {
            public static readonly long OperationTimeout = 3000L;

            #region Constructors

            public ControlPointOperation(byte[] message, long timestamp)
            {
                Message = message;
                Timestamp = timestamp;

                // The first byte is the op code. An empty message gets Byte.MaxValue so that
                // RequestCode is always set.
                if (message.Length != 0)
                {
                    RequestCode = (BleFtmsControlPoint.RequestOpCode)BitConverterHelper.ToUInt8(message, 0);
                }
                else
                {
                    RequestCode = (BleFtmsControlPoint.RequestOpCode)Byte.MaxValue;
                }
            }

            #endregion Constructors

            #region Properties

            public byte[] Message { get; }

            public BleFtmsControlPoint.RequestOpCode RequestCode { get; }

            public long Timestamp { get; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Expired only when strictly more than 3000 ms have passed. For example, sent at
            /// 10000, it is not expired at 13000 but is expired at 13001.
            /// </summary>
            public bool IsExpired(long timestemp)
            {
                return (timestemp - Timestamp) > OperationTimeout;
            }

            #endregion Methods
        }
    }
}
