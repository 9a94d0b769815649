/*
 * Simulates a bike trainer or a power meter for testing. A threading timer fires every 250 ms
 * after a 2 s delay. Each tick raises a connection-change event when the status changed,
 * random-walks the value of each supported attribute within fixed bounds and records it, and emits
 * scaled pedal packets for non-trainers. The mock info's Power drives everything: a negative Power
 * reports Disconnected and halts all updates, while zero pins power-related values to rest.
 * Roll-down calibration is a timed state machine: StartCommand enters Init, each tick moves it on
 * through Progress and Coast to a random Success or Failed, and the status commands read it back.
 */
using alroVel.Device.Command;
using alroVel.Device.Controller;
using alroVel.Device.PedalData;
using alroVel.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static alroVel.Device.Controller.dravivioDeviceRollDownCalibrationController;

namespace alroVel.Device.Mock
{
    public class dravivioDeviceMock : dravivioDevice, IPedalDataProvider
    {

        /// <summary>
        /// Kept in a field because a System.Threading.Timer with no live reference can be
        /// garbage-collected and stop firing.
        /// </summary>
        private Timer timer;
        private readonly Random randomGenerator;
        /// <summary>
        /// Starts at -1, so the first tick's increment yields 0; since 0 % 3 is 0, a non-trainer
        /// sends pedal data on its very first update.
        /// </summary>
        private int timerTickCount = -1;
        /// <summary>
        /// Holds the last value per attribute, which each tick walks from. Only the five keys added
        /// in the constructor exist, so every attribute in the device info's SupportedAttributes
        /// must be one of them, or the tick's lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<dravivioAttribute, int> values = new Dictionary<dravivioAttribute, int>();
        /// <summary>
        /// Starts as Disconnected, so the first tick with Power &gt;= 0 raises
        /// ConnectionStatusChanged once.
        /// </summary>
        private dravivioDeviceConnectionStatus lastStatus = dravivioDeviceConnectionStatus.Disconnected;
        /// <summary>
        /// Raw packet bytes; SendPedalData picks among the first nine entries, so the list needs at
        /// least nine.
        /// </summary>
        private List<byte[]> pedalData;

        private const float MOCK_CALIBRATION_REQUIRED_SPEED_KPH = 30;
        private const float MOCK_CALIBRATION_REQUIRED_TIME = 10;

        /// <summary>
        /// DateTime.MinValue marks a phase not yet reached; GetRollDownCalibrationTimeToFinish
        /// tests calibrationInitTime against it.
        /// </summary>
        private DateTime calibrationInitTime = DateTime.MinValue;
        private DateTime calibrationStartTime = DateTime.MinValue;
        private DateTime calibrationStartCoastTime = DateTime.MinValue;
        /// <summary>
        /// Seconds the Init phase lasts; StartRollDownCalibration rerolls it to 5–9.
        /// </summary>
        private int initPhaseLenght = 10;
        /// <summary>
        /// Seconds the Coast phase lasts; it is rerolled to 5–9 when Coast begins.
        /// </summary>
        private int coastTime = 10;
        private dravivioDeviceRollDownCalibrationStatus calibrationStatus;
        private dravivioDeviceTrainerControlMode resistanceMode;

        protected dravivioWeakEvent<EventHandler<dravivioPedalDataPacket>> _PedalDataReceived;

        public dravivioDeviceMock() : base()
        {
            // Seeding with this instance's hash code gives each mock a seed of its own rather than
            // a time-based default.
            this.randomGenerator = new Random(this.GetHashCode());
            this.pedalData = dravivioDeviceMockPedalData.GetData();

            // add all supported atributes
            this.values.Add(dravivioAttribute.Power, 0);
            this.values.Add(dravivioAttribute.Cadence, 0);
            this.values.Add(dravivioAttribute.Speed, 0);
            this.values.Add(dravivioAttribute.HeartRate, 0);
            // Balance starts at 50, the midpoint of its 30–70 range and the value used at zero
            // power.
            this.values.Add(dravivioAttribute.PowerBalance, 50);

            // The first callback comes after 2000 ms and later ones every 250 ms. The callback
            // reads DeviceInfo, which the chaining constructor below assigns before that first
            // callback.
            this.timer = new Timer(new TimerCallbackMonitor(this.TimerCallback), null, 2000, 250);
        }

        public dravivioDeviceMock(dravivioDeviceMockInfo info) : this()
        {
            // Must be a dravivioDeviceMockInfo: DeviceMockInfo reads it with as, and both
            // ConnectionStatus and the timer callback dereference the result.
            this.DeviceInfo = info;
        }

        public override void Disconnect()
        {
        }

        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            // Power is read from the info on every call, so changing it at runtime takes effect on
            // the next tick. For example, Power -1 gives Disconnected, while 0 gives Connected
            // with zero power.
            get => this.DeviceMockInfo.Power >= 0 ? dravivioDeviceConnectionStatus.Connected : dravivioDeviceConnectionStatus.Disconnected;
        }

        public override dravivioDeviceMainType MainType => dravivioDeviceMainType.Mock;

        private dravivioDeviceMockInfo DeviceMockInfo
        {
            get => this.DeviceInfo as dravivioDeviceMockInfo;
        }

        public event EventHandler<dravivioPedalDataPacket> PedalDataReceived
        {
            add { _PedalDataReceived += value; }
            remove { _PedalDataReceived -= value; }
        }

        public bool SupportPedalData
        {
            // Only non-trainer mocks offer pedal packets, matching the isTrainer gate on
            // SendPedalData in the tick.
            get => !this.devInfo.IsTrainer;
        }

        private void TimerCallback(object state)
        {
            // Comparing against the status stored on the previous tick makes the event fire once
            // per change rather than every 250 ms.
            if (this.lastStatus != this.ConnectionStatus)
            {
                this.lastStatus = this.ConnectionStatus;
                CallEvent(_ConnectionStatusChanged, this);
            }

            int power = this.DeviceMockInfo.Power;
            bool isTrainer = this.devInfo.IsTrainer;
            // A negative Power skips everything below, including the tick counter and the
            // calibration phases, so a running calibration stalls while the mock is disconnected.
            if (power < 0)
            {
                return;
            }

            ++timerTickCount;
            foreach (dravivioAttribute attribute in this.devInfo.SupportedAttributes)
            {
                int currValue = this.values[attribute];

                switch (attribute)
                {
                    case dravivioAttribute.Power:
                        // For a non-trainer the stored value is half the target power, so it is
                        // doubled before the walk and halved after. For example, with Power 150
                        // and stored 75: 75 doubles to 150, a step of +5 gives 155, which stays in
                        // 120–180, and 155 / 2 stores and records 77 (integer division).
                        if (!isTrainer)
                        {
                            currValue *= 2; // powermeter sends average power
                        }
                        if (power <= 0)
                        {
                            currValue = 0;
                        }
                        else
                        {
                            // The bounds are Power ±30, with the lower bound floored at 0.
                            // Next(-10, 9) excludes 9, so steps run from −10 to 8. Starting from
                            // the initial 0 with Power 150, the first tick clamps to 120, and
                            // later ticks wander inside the band.
                            currValue = this.InBounds(Math.Max(0, power - 30), power + 30, currValue + this.randomGenerator.Next(-10, 9));
                        }

                        if (!isTrainer)
                        {
                            currValue /= 2; // powermeter sends average power
                        }

                        // At 250 ms per tick, every third tick sends a pedal packet, about every
                        // 750 ms, scaled from the halved power value.
                        if (!isTrainer && (timerTickCount % 3) == 0)
                        {
                            SendPedalData(currValue);
                        }
                        break;
                    case dravivioAttribute.Cadence:
                        if (power <= 0)
                        {
                            currValue = 0;
                        }
                        else
                        {
                            // Cadence stays between 100 and 150 with steps of −3 to 3; the initial
                            // 0 jumps to 100 on the first powered tick.
                            currValue = this.InBounds(100, 150, currValue + this.randomGenerator.Next(-3, 4));
                        }
                        break;
                    case dravivioAttribute.Speed:
                        if (power <= 0)
                        {
                            currValue = 0;
                        }
                        else
                        {
                            // Speed stays between 3 and 15 with steps of −2 to 2, starting at 3
                            // from the initial 0.
                            currValue = this.InBounds(3, 15, currValue + this.randomGenerator.Next(-2, 3));
                        }
                        break;
                    case dravivioAttribute.HeartRate:
                        // Heart rate walks even at zero power; the initial 0 is clamped up to 70
                        // on the first tick.
                        currValue = this.InBounds(70, 210, currValue + this.randomGenerator.Next(-3, 4));
                        break;
                    case dravivioAttribute.PowerBalance:
                        if (power <= 0)
                        {
                            // At zero power, balance resets to the even split of 50.
                            currValue = 50;
                        }
                        else
                        {
                            currValue = this.InBounds(30, 70, currValue + this.randomGenerator.Next(-3, 4));
                        }
                        break;
                }

                this.values[attribute] = currValue;

                int priority = dravivioDevicePriorities.GetPriorityForReader(ReaderSource.Simulator, attribute);
                if (isTrainer)
                {
                    RecordValue(attribute, currValue, priority);
                }
                else
                {
                    // all values from the PowerMeter have less priority that values from the Trainer or column Calculator
                    // because we want to use value for the GPx and we don't want to wait for pedal data packet all time
                    RecordValue(attribute, currValue, priority + 1);
                }
            }

            // Phases advance only on powered ticks. Init lasts more than initPhaseLenght seconds
            // from calibrationStartTime, Progress more than 15 s from calibrationInitTime, and
            // Coast more than coastTime seconds from calibrationStartCoastTime. For example, Init
            // 7 and Coast 6 end the run about 28 s after the start, detected with 250 ms
            // granularity.
            if (this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Init)
            {
                if (DateTime.Now.Subtract(this.calibrationStartTime).TotalSeconds > this.initPhaseLenght)
                {
                    this.calibrationStatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;
                    // Marks the start of Progress, which GetRollDownCalibrationTimeToFinish counts
                    // down from.
                    this.calibrationInitTime = DateTime.Now;
                }
            }
            else if (this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
            {
                if (DateTime.Now.Subtract(this.calibrationInitTime).TotalSeconds > 15)
                {
                    this.calibrationStatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                    this.calibrationStartCoastTime = DateTime.Now;
                    this.coastTime = this.randomGenerator.Next(5, 10);
                }
            }
            else if (this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
            {
                if (DateTime.Now.Subtract(this.calibrationStartCoastTime).TotalSeconds > this.coastTime)
                {
                    // Next(1, 5) yields 1 to 4 with equal odds, and only 1 leads to Failed, so a
                    // run succeeds three times in four.
                    if (this.randomGenerator.Next(1, 5) != 1)
                    {
                        this.calibrationStatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                    }
                    else
                    {
                        this.calibrationStatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                    }
                }
            }
        }

        private int InBounds(int min, int max, int val)
        {
            // Clamps val into [min, max]; for example, InBounds(120, 180, 195) gives 180 and
            // InBounds(100, 150, 3) gives 100. If min exceeds max, min is returned.
            return Math.Max(min, Math.Min(max, val));
        }

        private void SendPedalData(double infoPower)
        {
            // Next(0, 9) returns 0 to 8, so only the first nine stored packets are ever used.
            int index = this.randomGenerator.Next(0, 9);
            dravivioPedalDataPacket packet = dravivioPedalDataPacket.Parse(this.pedalData[index]);
            // Scales packet forces relative to 300: an input of 150 gives 0.5, and 300 gives 1.0.
            double PowerCoef = infoPower / 300.0; // in percentage scale
            packet.TangentialForce = new dravivioPedalDataCoefficientsPacketScaled(packet.TangentialForce, PowerCoef);
            packet.RadialForce = new dravivioPedalDataCoefficientsPacketScaled(packet.RadialForce, PowerCoef);
            CallEvent(_PedalDataReceived, this, packet);
        }

        /// <summary>
        /// The final assignment replaces supportedCommands outright, so any command the mock should
        /// accept has to be in this list.
        /// </summary>
        protected override void SetSupportedCommands()
        {
            base.SetSupportedCommands();

            List<dravivioDeviceCommandType> typesList = new List<dravivioDeviceCommandType>();
            typesList.Add(dravivioDeviceCommandType.StartRollDownCalibration);
            typesList.Add(dravivioDeviceCommandType.StopRollDownCalibration);

            typesList.Add(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
            typesList.Add(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
            typesList.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
            typesList.Add(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
            typesList.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
            typesList.Add(dravivioDeviceCommandType.GetRollDownCalibrationType);
            typesList.Add(dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime);
            typesList.Add(dravivioDeviceCommandType.SetPower);
            typesList.Add(dravivioDeviceCommandType.SetSlope);
            typesList.Add(dravivioDeviceCommandType.GetResistanceControlType);
            typesList.Add(dravivioDeviceCommandType.SetResistanceControlType);
            typesList.Add(dravivioDeviceCommandType.SupportGearing);


            this.supportedCommands = typesList.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            // The base call must accept the command first; if it refuses, this returns false
            // without touching the mock's state.
            if (!base.StartCommand(cmd))
            {
                return false;
            }

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    // A missing parameter returns false without finishing the command. With a
                    // parameter, the request is acknowledged but does not change the simulated
                    // values, which follow only the info's Power.
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;

                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;


                case dravivioDeviceCommandType.GetResistanceControlType:
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, this.resistanceMode));
                    break;

                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    // The parameter must be a boxed dravivioDeviceTrainerControlMode, or the cast
                    // throws InvalidCastException; the mode is only stored and echoed back by
                    // GetResistanceControlType.
                    this.resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;


                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                    // Returns 30 km/h divided by 3.6, about 8.33 m/s.
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, MOCK_CALIBRATION_REQUIRED_SPEED_KPH / 3.6f));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                    // Reports 10 s until the Progress phase starts. After that it reports 10 minus
                    // the seconds since calibrationInitTime, floored at 0; for example, 4 s into
                    // Progress gives 6.
                    double secondsToFinish = 10;
                    if (this.calibrationInitTime != DateTime.MinValue)
                    {
                        secondsToFinish = Math.Max(0, 10 - DateTime.Now.Subtract(this.calibrationInitTime).TotalSeconds);
                    }

                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)secondsToFinish));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationStatus>(true, this.calibrationStatus));
                    break;

                case dravivioDeviceCommandType.StartRollDownCalibration:
                    // A start is refused while a run is in Init, Progress or Coast; from any other
                    // status the run restarts at Init.
                    if(this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Coast ||
                        this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                        this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                    {
                        this.FinishCommandWithFailResult(cmd, "calibration is in progress already");
                        break;
                    }

                    // Resets the Progress and Coast timestamps so TimeToFinish reports 10 again
                    // until the new Progress phase begins, then rerolls the Init length to 5–9 s.
                    this.calibrationInitTime = DateTime.MinValue;
                    this.calibrationStartTime = DateTime.Now;
                    this.calibrationStartCoastTime = DateTime.MinValue;
                    this.initPhaseLenght = this.randomGenerator.Next(5, 10);
                    this.calibrationStatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Init;

                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.StopRollDownCalibration:
                    if (this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Coast ||
                        this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                        this.calibrationStatus == dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                    {
                        // Stopping an active run answers success to the caller but leaves the
                        // calibration status as Failed.
                        this.calibrationStatus = dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    else
                    {
                        this.FinishCommandWithFailResult(cmd, "calibration is not running");
                    }
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, MOCK_CALIBRATION_REQUIRED_TIME));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                    // Reads the latest recorded speed; if nothing is recorded yet, the command
                    // reports 0 rather than failing.
                    dravivioDeviceAttributeValue speed = this.GetCurrectValueByAttribute(dravivioAttribute.Speed);
                    if (speed == null)
                    {
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 0));
                    }
                    else
                    {
                        this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)speed.Value));
                    }
                    break;

                case dravivioDeviceCommandType.SupportGearing:
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationType.KeepSpeed));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime:
                    this.FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 11.1f));
                    break;
            }

            return true;
        }

    }
}
