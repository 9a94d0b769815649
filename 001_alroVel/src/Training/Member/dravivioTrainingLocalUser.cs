/*
 * Turns a local rider's device values into the ride and its recorded activities. The constructor
 * hooks the training's events and the rider's devices, and every training tick checks pedalling
 * and the resistance device's connection, then moves the rider by speed and time and fills one
 * value per elapsed second into the running activity. Warm-up, ride and cool-down each get their
 * own activity: it starts on its training event and is finished, saved and marked for import on
 * the matching end event. A tick, lap changes, pause bookkeeping and starting or finishing an
 * activity all run under lock(this), so they never overlap. The last value of each attribute is
 * kept under a separate lock and passed on to listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Activity;
using alroVel.Activity.Statistic;
using alroVel.Device;
using alroVel.Device.Command;
using alroVel.Device.Controller;
using alroVel.Device.ValueReader;
using alroVel.Route;
using alroVel.User;

namespace alroVel.Training.Member
{
    public delegate void dravivioLocalUserRemoteControlAction(dravivioTrainingLocalUser member, RemoteControlActionType action);

    /// <summary>
    /// A rider of this computer: his devices' values drive the ride, the trainer gets the resistance of the ride and
    /// the ride is recorded a value a second as activities of the activity manager (the warm-up, the ride and the
    /// cool-down each one).
    /// </summary>
    public abstract class dravivioTrainingLocalUser : dravivioTrainingMember, dravivioITrainingLocalUser
    {
        /// <summary>Seconds of pedalling (or not) before it counts as a change.</summary>
        private const double PEDALING_CHANGE_TIME = 3;

        /// <summary>
        /// A series of one of these attributes is only added to an activity once a last value of it
        /// exists; Distance is added to them by GetRecordedAttributes.
        /// </summary>
        private static readonly dravivioAttribute[] RecordedAttributes =
            { dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.Speed, dravivioAttribute.HeartRate, dravivioAttribute.PowerBalance };

        /// <summary>
        /// mainActivity is only set for the ride itself, while runningActivity is whichever of
        /// warm-up, ride or cool-down started last.
        /// </summary>
        protected readonly dravivioActivityManager activityManager;
        protected dravivioActivity mainActivity;
        private dravivioActivity runningActivity;

        /// <summary>Seconds recorded in the running activity.</summary>
        protected int valuesCount;

        /// <summary>
        /// ElapsedAnyTime of the training at the last tick; the difference to the next tick is the
        /// time ridden, and it is reset when an activity starts so that earlier time is not ridden
        /// into the new one.
        /// </summary>
        private double lastElapsed;
        /// <summary>
        /// Metres ridden in the running activity, set back to 0 whenever an activity starts.
        /// </summary>
        private double activityDistance;
        private DateTime pauseStart;

        /// <summary>
        /// pedalingChangeSent starts true and IsPedaling false, so no Start or Stop event is raised
        /// until the pedalling state first changes; breakSent starts false, so a Break can come
        /// after the auto stop time counted from construction.
        /// </summary>
        private DateTime pedalingSince = DateTime.Now;
        private bool pedalingChangeSent = true;
        private bool breakSent;

        private bool resistanceControlDisconnected;
        /// <summary>
        /// NaN equals no value, so the first power or slope is always sent, and setting one of them
        /// back to NaN forces the other mode to be sent again when it comes back.
        /// </summary>
        private float sentPower = float.NaN;
        private float sentSlope = float.NaN;

        private dravivioDeviceMainManager deviceManager;
        private dravivioDeviceIndoorValuesReader valuesReader;
        private readonly List<dravivioIDeviceRemoteControl> remoteControls = new List<dravivioIDeviceRemoteControl>();
        private readonly dravivioDevicePedalCheck pedalCheck = new dravivioDevicePedalCheck();

        private dravivioWeakEvent<GenericValueAction<dravivioPedalingChange>> _PedalingChanged;
        private dravivioWeakEvent<dravivioLocalUserRemoteControlAction> _RemoteControlAction;

        public event GenericValueAction<dravivioPedalingChange> PedalingChanged { add { _PedalingChanged += value; } remove { _PedalingChanged -= value; } }
        public event dravivioLocalUserRemoteControlAction RemoteControlAction { add { _RemoteControlAction += value; } remove { _RemoteControlAction -= value; } }

        /// <summary>A revolution of advanced pedal data of the rider's left or right pedal.</summary>
        public event dravivioDevicePedalCheck.PedalAdvanceDataAction OnAdvanceDataReceived { add { pedalCheck.OnAdvanceDataReceived += value; } remove { pedalCheck.OnAdvanceDataReceived -= value; } }

        /// <summary>
        /// Without a device manager no values reader exists and no device is watched, so the rider
        /// only gets values that SetValue is given directly, such as distance and work.
        /// </summary>
        protected dravivioTrainingLocalUser(dravivioTraining training, dravivioUser user, dravivioActivityManager activityManager) : base(training)
        {
            User = user;
            this.activityManager = activityManager;

            training.WarmUpStarted += Training_WarmUpStarted;
            training.WarmUpFinished += Training_PartFinished;
            training.TrainingStarted += training_TrainingStarted;
            training.TrainingFinished += training_TrainingFinished;
            training.CoolDownStarted += Training_CoolDownStarted;
            training.CoolDownFinished += Training_PartFinished;
            training.TrainingPaused += Training_TrainingPaused;
            training.TrainingResume += Training_TrainingResume;
            training.TrainingTimeChanged += Training_TrainingTimeChanged;

            deviceManager = user.DeviceManager;
            if (deviceManager != null)
            {
                valuesReader = new dravivioDeviceIndoorValuesReader(deviceManager, deviceManager.Trainer ?? new dravivioDeviceTrainer());
                valuesReader.ValueChanged += ValuesReader_ValueChanged;
                deviceManager.DeviceAdded += DeviceManager_DeviceAdded;
                // Devices present before construction go through the same handler as later ones,
                // so the pedal check and remote controls cover them too.
                foreach (var device in deviceManager.Devices)
                {
                    DeviceManager_DeviceAdded(device);
                }
            }
        }

        public dravivioUser User { get; private set; }

        /// <summary>
        /// The activity of the ride (null before the ride starts).
        /// </summary>
        public dravivioActivity Activity
        {
            get { return mainActivity; }
        }

        /// <summary>
        /// The activity being recorded now: the warm-up, the ride or the cool-down (null before the first starts).
        /// </summary>
        public dravivioActivity RunningActivity
        {
            get { return runningActivity; }
        }

        public bool IsPedaling { get; protected set; }

        /// <summary>
        /// The trainer's resistance is controlled by a device that is not connected now.
        /// </summary>
        public bool ResistanceControlDisconnected
        {
            get { return resistanceControlDisconnected; }
            private set { Set(ref resistanceControlDisconnected, value); }
        }

        /// <summary>The lap being ridden (of the running activity).</summary>
        public dravivioActivityLap CurrentLap
        {
            get { return runningActivity?.Laps.LastOrDefault(); }
        }

        /// <summary>The last lap finished (of the running activity), or null.</summary>
        public dravivioActivityLap PreviousLap
        {
            get
            {
                var laps = runningActivity?.Laps.ToArray();
                // Second to last lap; null while fewer than two laps exist.
                return laps != null && laps.Length > 1 ? laps[laps.Length - 2] : null;
            }
        }

        public override string MemberName
        {
            get { return User.UserName; }
        }

        public override string MemberAvatarUrl
        {
            get { return User.AvatarURL; }
        }

        public override string MemberCountryCode
        {
            get { return User.CountryCode; }
        }

        public override float MemberWeight
        {
            get { return User.Weight; }
        }

        protected dravivioDeviceTrainer Trainer
        {
            get { return deviceManager?.Trainer; }
        }

        /// <summary>
        /// Uploads the activity of the ride to the server.
        /// </summary>
        public void ImportRunningActivity()
        {
            // Only the ride's activity; warm-up and cool-down activities are marked for import
            // when their part finishes.
            if (mainActivity != null)
                activityManager.ImportActivity(mainActivity);
        }

        /// <summary>
        /// Deletes the activity of the ride from this computer.
        /// </summary>
        public void DeleteRunningActivity()
        {
            if (mainActivity != null)
                activityManager.DeleteActivityLocal(mainActivity);
        }

        /// <summary>
        /// Ends the lap being ridden and starts the next; false before the ride records.
        /// </summary>
        public bool CreateLap()
        {
            // The same lock as the tick, so a lap is never closed while seconds are being recorded
            // into it.
            lock (this)
            {
                var lap = CurrentLap;
                if (lap == null)
                    return false;
                // The closed lap's end (seconds recorded and metres) becomes the next lap's start,
                // so laps follow each other without a gap.
                UpdateLap(lap, true);
                StartLap(lap.EndTime, lap.EndDistance);
                return true;
            }
        }

        /// <summary>
        /// The power the trainer should hold after a hot calibration: the last power ridden.
        /// </summary>
        public virtual float GetHotCalibrationResumePower()
        {
            var power = GetLastActivityValueByAttribute(dravivioAttribute.Power);
            // Without a valid positive last power the trainer gets the recovery power.
            return power != null && power.IsValid && power.Value > 0 ? (float)power.Value : dravivioTraining.RECOVERY_WAT;
        }

        /// <summary>
        /// The user's power or heart rate zone of the value (null for other attributes).
        /// </summary>
        public dravivioUserZone GetCurrentZone(dravivioAttributeValue value)
        {
            dravivioUserZonesSettings zones;
            if (value.Attribute == dravivioAttribute.Power)
                zones = User.GetPowerZones();
            else if (value.Attribute == dravivioAttribute.HeartRate)
                zones = User.GetHeartRateZones();
            else
                return null;
            // An invalid value or a settings with no zones gives no zone.
            if (!value.IsValid || zones.Zones.Count == 0)
                return null;
            // The first zone whose threshold is not below the value, or the last zone when the
            // value is above every threshold: with thresholds 150, 200 and 250 in that order, 180
            // W gives the 200 zone and 270 W the last one.
            return zones.Zones.FirstOrDefault(z => value.Value <= z.ThresholdValue) ?? zones.Zones.Last();
        }

        /// <summary>The distance ridden in the running activity in m.</summary>
        protected double ActivityDistance
        {
            get { return activityDistance; }
        }

        protected virtual dravivioTrainingType ActivityTrainingType
        {
            get { return training.TrainingType; }
        }

        protected virtual string GetActivityName()
        {
            return training.TrainingType.ToString();
        }

        protected virtual string GetWarmUpActivityName()
        {
            return dravivioActivity.WarmUpActivityName;
        }

        protected virtual string GetCoolDownActivityName()
        {
            return dravivioActivity.CoolDownActivityName;
        }

        /// <summary>
        /// Fills what the kind of ride knows about a new activity (route, workout).
        /// </summary>
        protected virtual void InitActivity(dravivioActivity activity)
        {
        }

        protected virtual void training_TrainingStarted(dravivioTraining training)
        {
            // Starting the ride's activity also tells a training controller to start training.
            mainActivity = StartActivity(GetActivityName(), dravivioActivity.dravivioActivityType.normal);
        }

        protected virtual void training_TrainingFinished(dravivioTraining training)
        {
            lock (this)
                TrainingChanged();      // the tick that ended the training (a workout's last) is ridden too
            // A cancelled training leaves the activity Active instead of marking it for import.
            FinishActivity(training.IsCancelled ? dravivioActivityState.Active : dravivioActivityState.Import);
        }

        private void Training_WarmUpStarted(dravivioTraining training)
        {
            StartActivity(GetWarmUpActivityName(), dravivioActivity.dravivioActivityType.warmUp);
        }

        private void Training_CoolDownStarted(dravivioTraining training)
        {
            StartActivity(GetCoolDownActivityName(), dravivioActivity.dravivioActivityType.coolDown);
        }

        /// <summary>
        /// Handles the end of both the warm-up and the cool-down.
        /// </summary>
        private void Training_PartFinished(dravivioTraining training)
        {
            FinishActivity(dravivioActivityState.Import);
        }

        private void Training_TrainingPaused(dravivioTraining training)
        {
            // The pause's start is noted for its duration on resume, and the activity is saved so
            // that what was recorded so far is on disk during the pause.
            pauseStart = DateTime.Now;
            SetTrainingControllerState(c => c.PauseTraining());
            runningActivity?.Save();
        }

        private void Training_TrainingResume(dravivioTraining training)
        {
            lock (this)
            {
                // Only pauses of the ride's activity are kept: Start is the seconds recorded so
                // far and Duration the wall-clock seconds, so a 45 s pause after 600 s gives Start
                // 600, Duration 45.
                if (runningActivity != null && runningActivity == mainActivity)
                    mainActivity.Pauses.Add(new dravivioActivityPause { Start = valuesCount, Duration = DateTime.Now.Subtract(pauseStart).TotalSeconds });
            }
            SetTrainingControllerState(c => c.ResumeTraining());
        }

        private dravivioActivity StartActivity(string name, dravivioActivity.dravivioActivityType type)
        {
            lock (this)
            {
                var activity = activityManager.CreateNewActivity();
                activity.ActivityName = name;
                activity.ActivityType = type;
                activity.TrainingType = ActivityTrainingType;
                activity.StartTime = DateTime.Now;
                activity.UserWeight = User.Weight;
                activity.UserFtp = User.FTP;
                activity.DeviceType = Trainer?.TrainerType?.Name;
                activity.OldFormula = Trainer != null && !Trainer.ControlTypeCurrentFormula;
                activity.ActivityStatistic = CreateDevicesStatistic();
                InitActivity(activity);
                activity.State = dravivioActivityState.Started;

                // The counters start over for each activity, and lastElapsed takes the training's
                // current time so the next tick only rides the time since this start.
                runningActivity = activity;
                valuesCount = 0;
                activityDistance = 0;
                lastElapsed = training.ElapsedAnyTime;
                StartLap(0, 0);
                activity.Save();
                // Only the ride itself starts a training controller, not warm-up or cool-down.
                if (type == dravivioActivity.dravivioActivityType.normal)
                    SetTrainingControllerState(c => c.StartTraining());
                return activity;
            }
        }

        private void FinishActivity(dravivioActivityState state)
        {
            lock (this)
            {
                var activity = runningActivity;
                // Nothing runs or it is already finished: a second finish of the same activity
                // does nothing, as its state is no longer Started.
                if (activity == null || activity.State != dravivioActivityState.Started)
                    return;
                if (CurrentLap != null)
                    UpdateLap(CurrentLap, true);
                activity.Statistic.Refresh(activity, true);
                activity.Distance = (float)activityDistance;
                activity.ComputeDurationPrecise();
                // A warm-up or cool-down shorter than the minimum is deleted from this computer
                // instead of saved; the ride's activity is kept at any length.
                if (activity != mainActivity && activity.IsDurationBellowMin())
                {
                    activityManager.DeleteActivityLocal(activity);
                    return;
                }
                activity.State = state;
                activity.Save();
                if (activity == mainActivity)
                    SetTrainingControllerState(c => c.EndTraining());
            }
        }

        private void StartLap(double time, double distance)
        {
            // Laps are named by their 1-based position, and a new lap starts and ends at the same
            // point until it is updated.
            runningActivity.Laps.Add(new dravivioActivityLap
            {
                Name = (runningActivity.Laps.Count + 1).ToString(),
                StartTime = time,
                EndTime = time,
                StartDistance = distance,
                EndDistance = distance,
                Statistic = new dravivioActivityStatistic(User)
            });
        }

        private void UpdateLap(dravivioActivityLap lap, bool final)
        {
            // Lap times count recorded seconds, not wall-clock time, so pauses are not in them.
            lap.EndTime = valuesCount;
            lap.EndDistance = activityDistance;
            lap.Statistic.Refresh(runningActivity, lap, final);
        }

        private dravivioActivity.dravivioStatistic CreateDevicesStatistic()
        {
            // One entry per device of the manager, with no entries when the user has no device
            // manager.
            return new dravivioActivity.dravivioStatistic
            {
                TrainerType = Trainer?.TrainerType?.Id,
                Sensors = (deviceManager?.Devices ?? new dravivioDevice[0]).Select(d => new dravivioActivity.dravivioActivityStatisticDevice
                {
                    Id = d.DeviceInfo.GetActivityStatisticID(),
                    DeviceName = d.Name,
                    Attributes = d.DeviceInfo.SupportedAttributes.Select(a => (int)a).ToArray(),
                    Protocol = d.DeviceInfo.GetActivityStatisticProtocol(),
                    IsTrainer = d.DeviceInfo.IsTrainer
                }).ToList()
            };
        }

        private void SetTrainingControllerState(Action<dravivioIDeviceTrainingController> action)
        {
            // Only a resistance device that is a training controller gets these calls; otherwise
            // they are dropped.
            if (Trainer?.ResistanceControllerDevice is dravivioIDeviceTrainingController controller)
                action(controller);
        }

        private void Training_TrainingTimeChanged(dravivioTraining training)
        {
            lock (this)
            {
                CheckPedaling();
                CheckResistanceControl();
                pedalCheck.InvalidationCheck();
                TrainingChanged();
            }
        }

        /// <summary>
        /// A tick of the training: the time ridden since the last one moves the rider, the new seconds are recorded
        /// and the trainer gets the resistance.
        /// </summary>
        protected virtual void TrainingChanged()
        {
            // Example: ticks at 12.0 and 12.4 s ride 0.4 s, and Record(13) fills seconds up to 13
            // values, so the second just begun is recorded already.
            double elapsed = training.ElapsedAnyTime;
            double seconds = elapsed - lastElapsed;
            lastElapsed = elapsed;
            // Nothing is ridden or recorded before an activity runs, after it is finished, or when
            // time did not move on.
            if (runningActivity != null && runningActivity.State == dravivioActivityState.Started && seconds > 0)
            {
                Ride(seconds);
                Record((int)elapsed + 1);
            }
            // During a hot calibration the trainer gets no resistance from the ride.
            if (!training.HotCalibrationInProgress)
                ControlResistance();
        }

        /// <summary>
        /// Moves the rider by the seconds ridden at his speed.
        /// </summary>
        protected virtual void Ride(double seconds)
        {
            // A negative speed adds nothing; 8 m/s for 0.5 s adds 4 m, and the total is set as the
            // Distance value so it is recorded and listeners get it.
            activityDistance += Math.Max(0, GetSpeed()) * seconds;
            SetValue(new dravivioDeviceAttributeValue(null, dravivioAttribute.Distance, activityDistance));
        }

        /// <summary>
        /// The rider's speed in m/s: the devices' speed, or from their power on the slope ridden.
        /// </summary>
        protected double GetSpeed()
        {
            var speed = GetLastActivityValueByAttribute(dravivioAttribute.Speed);
            if (speed != null && speed.IsValid)
                return speed.Value;
            var power = GetLastActivityValueByAttribute(dravivioAttribute.Power);
            if (power != null && power.IsValid && power.Value > 0)
                return dravivioRouteMath.GetSpeedFromWat(power.Value, User.Weight, GetCurrentSlope() / 100);
            return 0;
        }

        /// <summary>The slope ridden in %.</summary>
        protected virtual double GetCurrentSlope()
        {
            return 0;
        }

        /// <summary>
        /// The attributes recorded a second besides the devices' ones.
        /// </summary>
        protected virtual IEnumerable<dravivioAttribute> GetRecordedAttributes()
        {
            return RecordedAttributes.Concat(new[] { dravivioAttribute.Distance });
        }

        private void Record(int elapsedSeconds)
        {
            // Seconds already recorded are never written again.
            if (valuesCount >= elapsedSeconds)
                return;
            // When a tick spans several seconds, each missing second gets the same last values.
            while (valuesCount < elapsedSeconds)
            {
                foreach (var attribute in GetRecordedAttributes())
                {
                    var value = GetLastActivityValueByAttribute(attribute);
                    var timeseries = runningActivity.GetTimeseries(attribute);
                    // A series appears only once its attribute has a last value, so an attribute
                    // never seen leaves no series in the activity.
                    if (timeseries == null)
                    {
                        if (value == null)
                            continue;
                        timeseries = new dravivioActivityTimeseries(attribute);
                        runningActivity.Timeseries.Add(timeseries);
                    }
                    // A series added late is padded with NaN so its index stays the recorded
                    // second: heart rate first seen at second 30 gets 30 NaN, then its value.
                    while (timeseries.Values.Count < valuesCount)
                        timeseries.AddValue(float.NaN);
                    timeseries.AddValue(value != null && value.IsValid ? (float)value.Value : float.NaN);
                }
                valuesCount++;
            }
            // The statistic, the running lap and the Work value are refreshed once per tick, not
            // once per second filled.
            runningActivity.Statistic.Refresh(runningActivity);
            UpdateLap(CurrentLap, false);
            SetValue(new dravivioDeviceAttributeValue(null, dravivioAttribute.Work, runningActivity.Statistic.Work));
        }

        /// <summary>
        /// Gives the trainer the resistance of the ride: the warm-up's and cool-down's power; the kinds of ride add theirs.
        /// </summary>
        protected virtual void ControlResistance()
        {
            // The base class sets power only in warm-up and cool-down; at other times the trainer
            // keeps what it has unless a subclass sets it.
            if (training.WarmUpActive)
                SetTrainerPower(training.WarmpUpResistance);
            else if (training.CoolDownActive)
                SetTrainerPower(training.CoolDownResistance);
        }

        protected void SetTrainerPower(float power)
        {
            // A power equal to the last one sent is not sent again, and it only counts as sent
            // when the trainer accepted it.
            if (power == sentPower || Trainer == null)
                return;
            if (Trainer.SetPower((int)Math.Round(power)))
            {
                sentPower = power;
                sentSlope = float.NaN;
            }
        }

        protected void SetTrainerSlope(float slope)
        {
            // An unchanged slope is skipped only when the controller supports a SetSlope command;
            // otherwise it is sent again on every call.
            if (Trainer == null || slope == sentSlope && Trainer.ResistanceControllerDevice?.SupportCommandType(dravivioDeviceCommandType.SetSlope) == true)
                return;
            var values = LastActivityValues;
            // The last valid speed and cadence go with the slope; the as cast gives null when such
            // a value is not a device value.
            if (Trainer.SetSlope(slope, values.FirstOrDefault(v => v.Attribute == dravivioAttribute.Speed && v.IsValid) as dravivioDeviceAttributeValue,
                values.FirstOrDefault(v => v.Attribute == dravivioAttribute.Cadence && v.IsValid) as dravivioDeviceAttributeValue))
            {
                sentSlope = slope;
                sentPower = float.NaN;
            }
        }

        /// <summary>
        /// Keeps the value as the last of its attribute and tells the listeners.
        /// </summary>
        protected void SetValue(dravivioAttributeValue value)
        {
            lock (lastActivityValuesLock)
            {
                // A new array replaces the old one, holding one value per attribute, so a reader
                // of the previous array sees it unchanged.
                lastActivityValues = lastActivityValues.Where(v => v.Attribute != value.Attribute).Concat(new[] { value }).ToArray();
            }
            // The event is raised outside the lock, so listeners cannot hold it.
            CallEvent(_ValueChanged, this, value);
        }

        private readonly object lastActivityValuesLock = new object();

        private void ValuesReader_ValueChanged(dravivioAttributeValue value)
        {
            SetValue(value);
        }

        private void DeviceManager_DeviceAdded(dravivioDevice device)
        {
            pedalCheck.CheckDevice(device);
            // The list keeps a remote control that is added again from getting a second handler.
            if (device is dravivioIDeviceRemoteControl remoteControl && !remoteControls.Contains(remoteControl))
            {
                remoteControls.Add(remoteControl);
                remoteControl.OnRemoteControlAction += RemoteControl_OnRemoteControlAction;
            }
        }

        private void RemoteControl_OnRemoteControlAction(object sender, RemoteControlActionType action)
        {
            CallEvent(_RemoteControlAction, this, action);
        }

        private bool GetPedalingNow()
        {
            // Any valid positive cadence, power or speed counts as pedalling.
            return LastActivityValues.Any(v => (v.Attribute == dravivioAttribute.Cadence || v.Attribute == dravivioAttribute.Power || v.Attribute == dravivioAttribute.Speed)
                && v.IsValid && v.Value > 0);
        }

        /// <summary>
        /// Pedalling counts at once; that it started or stopped is told after some seconds of it, that the rider
        /// has not pedalled for the auto stop time (in minutes) of a running training once.
        /// </summary>
        private void CheckPedaling()
        {
            bool pedaling = GetPedalingNow();
            if (pedaling != IsPedaling)
            {
                // Each change restarts the timer and re-arms both the change and the break event.
                IsPedaling = pedaling;
                pedalingSince = DateTime.Now;
                pedalingChangeSent = false;
                breakSent = false;
            }
            double seconds = DateTime.Now.Subtract(pedalingSince).TotalSeconds;
            // Example: the rider stops at a tick, and a tick at least 3 s later raises Stop once;
            // resuming before that skips the Stop.
            if (!pedalingChangeSent && seconds >= PEDALING_CHANGE_TIME)
            {
                pedalingChangeSent = true;
                CallEvent(_PedalingChanged, new dravivioPedalingChange(pedaling ? dravivioPedalingChangeType.Start : dravivioPedalingChangeType.Stop, pedaling));
            }
            // An auto stop time of 0 or less disables the Break; with 5 minutes it is raised once,
            // 300 s after pedalling stopped in a started training.
            int autoStopMinutes = dravivioApplicationBackendConfig.TrainingAutoStopTime;
            if (!pedaling && !breakSent && autoStopMinutes > 0 && training.IsStarted && seconds >= autoStopMinutes * 60)
            {
                breakSent = true;
                CallEvent(_PedalingChanged, new dravivioPedalingChange(dravivioPedalingChangeType.Break, false));
            }
        }

        private void CheckResistanceControl()
        {
            var trainer = Trainer;
            var device = trainer?.ResistanceControllerDevice;
            // False without a trainer or without a resistance controlling device; true only when
            // such a device exists and is not connected.
            ResistanceControlDisconnected = device != null && device.ConnectionStatus != dravivioDeviceConnectionStatus.Connected;
        }

        public override void Dispose()
        {
            // The values reader exists only when a device manager was present at construction, so
            // both are released together.
            if (deviceManager != null)
            {
                valuesReader.Dispose();
                deviceManager.DeviceAdded -= DeviceManager_DeviceAdded;
            }
            foreach (var remoteControl in remoteControls)
            {
                remoteControl.OnRemoteControlAction -= RemoteControl_OnRemoteControlAction;
            }
            remoteControls.Clear();
            pedalCheck.Dispose();
            base.Dispose();
        }
    }
}
