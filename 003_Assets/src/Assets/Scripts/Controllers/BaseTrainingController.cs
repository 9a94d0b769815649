/*
 * Base Unity component that owns the riders of one training session, drives their per-frame
 * updates and writes their activities to disk. Riders are kept in realRiders under IDs generated
 * here; the first rider added becomes MainRider, whose pedaling changes reach subclasses through
 * MainRider_OnPedalingChanged. Update runs each frame. While the app is paused, a
 * System.Timers.Timer calls UpdateOnBackground every 100 ms on a thread-pool thread instead, so
 * rider updates and backups take backgroundLock. SaveActivity builds an Activity via
 * CreateActivity and writes it as UTF-8 JSON, either inline or on a new thread. It runs
 * periodically as a backup and once more from FinishRide.
 */
using Assets.Scripts.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using UnityEngine;
using UnityEngine.Analytics;

public abstract class BaseTrainingController<T> : MonoBehaviourWithLog where T : RealRider {
    public abstract List<int> GetAllRidersIds();

    protected readonly Color MainRiderColor = VTColor.Blue;

    protected const double MinSendSlopeInterval = 1;

    protected const double MinSendPowerInterval = 1;

    protected const double BackgroundTimerIntervalMillis = 100;

    /// <summary>
    /// Once running time passes MinActivityRunningTime, a backup is written each time running time
    /// moves more than this far beyond the last save.
    /// </summary>
    private const double ActivityBackupInterval = 30;

    /// <summary>
    /// Activities are neither backed up nor saved at finish until the training's running time
    /// exceeds this value.
    /// </summary>
    private const double MinActivityRunningTime = 30;

    public Assets.Scripts.Messaging.MessagingController messagingController;

    public SettingsController settingsController;

    public ActivityType activityType;

    //========================================
    [Header("Sensor samples simulator")]
    public bool simulate = false;

    [Range(0, 500)]
    public float[] editorPowers;

    [Range(25, 300)]
    public float editorHeartRate;

    [Range(0, 180)]
    public float editorCadence;

    private DateTime lastEditorUpdateRealRider;
    //========================================

    private Timer backgroundTimer;

    /// <summary>
    /// Keyed by the ID assigned in AddRealRider, not by UserID. Lookups by UserID scan the values.
    /// </summary>
    protected Dictionary<int, T> realRiders = new Dictionary<int, T>();

    protected readonly object backgroundLock = new object();

    /// <summary>
    /// Set by SaveActivity after each save and compared against in BackupActivityIfNeeded.
    /// </summary>
    private double lastSaveActivityRunningTime = 0;

    public Training Training { get; protected set; }

    private T mainRider;
    public T MainRider {
        get { return mainRider; }
        // The handler is detached from the old rider before the new one is stored, so a replaced
        // rider no longer fires pedaling changes and the handler is never attached twice.
        set {
            if (mainRider != null) {
                mainRider.OnPedalingChanged -= MainRider_OnPedalingChanged;
            }
            mainRider = value;
            if (mainRider != null) {
                mainRider.OnPedalingChanged += MainRider_OnPedalingChanged;
            }
        }
    }

    protected virtual void MainRider_OnPedalingChanged(PedalingChange change) { }

    protected virtual void Start() {
        logger.Debug("BaseTrainingController Start()");

        // Start creates the Training that Update reads, so UpdateRiders and BackupActivityIfNeeded
        // depend on Start having run first.
        Training = new Training();
    }

    void OnDestroy() {
        if (backgroundTimer != null) {
            backgroundTimer.Dispose();
        }
    }

    protected virtual void Update() {
        UpdateRiders();
        BackupActivityIfNeeded();
    }

    protected virtual void UpdateOnBackground() {
        UpdateRiders();
        BackupActivityIfNeeded();
    }

    protected virtual void LateUpdate() { }

    //========================================================
    public virtual void Reset() {
        Training = new Training();
        RemoveRealRiders();
        MainRider = null;
    }

    //========================================================
    public virtual bool AddRealRider(T rider) {
        if (GetRealRiderByUserID(rider.UserID) != null) {
            return false;
        }
        rider.ID = GenerateRiderId();
        logger.Info(String.Format("AddRealRider, riderId={0}", rider.ID));
        realRiders.Add(rider.ID, rider);
        if (MainRider == null) {
            MainRider = rider;
            Analytics.SetUserId(rider.Name);
        }
        return true;
    }

    public virtual void RemoveRealRider(int ID) {
        T rider = GetRealRider(ID);
        logger.Info(String.Format("RemoveRealRider, riderId={0}", ID));
        if (rider != null) {
            // The rider is disposed before it is dropped from the dictionary.
            rider.Dispose();
            realRiders.Remove(ID);
        }
        // When the main rider is removed, MainRider becomes null and no other rider is promoted in
        // its place.
        if (MainRider != null) {
            if (MainRider.ID == ID) {
                MainRider = null;
            }
        }
    }

    public void RemoveRealRiderByUserID(int userID) {
        T rider = GetRealRiderByUserID(userID);
        if (rider != null) {
            RemoveRealRider(rider.ID);
        }
    }

    public virtual void RemoveRealRiders() {
        // The keys are copied first because RemoveRealRider removes from realRiders. Removing
        // while enumerating the dictionary itself would throw.
        List<int> ids = new List<int>(realRiders.Keys);
        foreach (int ID in ids) {
            RemoveRealRider(ID);
        }
    }

    /// <summary>
    /// Unknown IDs are ignored. Speed samples are dropped. Power samples feed pedaling detection in
    /// every training state, which lets a prepared training notice pedaling before it starts.
    /// Samples are stored on the rider only while the training is running or paused.
    /// </summary>
    public virtual void UpdateRealRider(int ID, Sample[] samples) {
        T rider = GetRealRider(ID);
        if (rider == null) {
            return;
        }
        foreach (Sample sample in samples) {
            if (sample.type == SampleType.Speed) {
                //Ignore speed samples ect. should be calculated based on real speed from power
                continue;
            }
            if (sample.type == SampleType.Power) {
                rider.CheckPedaling(sample.value);
            }
            if (Training.IsRunning || Training.IsPaused) {
                rider.AddSample(sample);
            }
        }
    }

    public void UpdateRealRiderByUserID(int userID, Sample[] samples) {
        T rider = GetRealRiderByUserID(userID);
        if (rider != null) {
            UpdateRealRider(rider.ID, samples);
        }
    }

    public bool ContainsRealRider(int ID) {
        return realRiders.ContainsKey(ID);
    }

    public T GetRealRider(int ID) {
        T rider;
        realRiders.TryGetValue(ID, out rider);
        return rider;
    }

    public T GetRealRiderByUserID(int userID) {
        foreach (T rider in realRiders.Values) {
            if (rider.UserID == userID) {
                return rider;
            }
        }
        return null;
    }

    public Dictionary<int, T> RealRiders {
        get { return realRiders; }
    }

    /// <summary>
    /// Does nothing while the training is prepared or finished. Each rider's Update and LateUpdate
    /// run under backgroundLock because this code can also run on the background timer thread.
    /// </summary>
    protected virtual void UpdateRiders() {
        if (Training.IsPrepared || Training.IsFinished) {
            return;
        }
        foreach (T rider in realRiders.Values) {
            lock (backgroundLock) {
                rider.Update();
                rider.LateUpdate();
            }
        }
        if (MainRider != null) {
            bool ok;
            double power = MainRider.GetCurrentValue(SampleType.Power, out ok);
            // A missing current power value counts as 0, so a main rider with no power data is
            // seen as not pedaling.
            if (!ok) {
                power = 0;
            }
            MainRider.CheckPedaling(power);
        }
    }

    public int GenerateRiderId() {
        return IdGenerator.GenerateId(this.GetAllRidersIds(), 1);
    }

    /// <summary>
    /// With lastSaveActivityRunningTime at 0, the first backup happens once running time passes 30.
    /// If that save is recorded at 30.1, the next one happens after 60.1. Backups are asynchronous
    /// and do not append invalid samples.
    /// </summary>
    private void BackupActivityIfNeeded() {
        if (Training.RunningTime < MinActivityRunningTime) {
            return;
        }
        if (Training.RunningTime > lastSaveActivityRunningTime + ActivityBackupInterval) {
            foreach (T rider in realRiders.Values) {
                lock (backgroundLock) {
                    SaveActivity(rider.ID, false, true);
                }
            }
        }
    }

    /// <summary>
    /// Unity calls this with true when the application is paused and false when it resumes. The
    /// timer is created once, then started on pause so updates continue in the background, and
    /// stopped on resume when Update takes over again.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (backgroundTimer == null) {
            backgroundTimer = new Timer(BackgroundTimerIntervalMillis);
            backgroundTimer.Elapsed += OnBackgroundTimer;
        }
        if (pauseStatus) {
            backgroundTimer.Start();
        } else {
            backgroundTimer.Stop();
        }
    }

    void OnBackgroundTimer(System.Object source, ElapsedEventArgs e) {
        UpdateOnBackground();
    }

    public virtual void StartRide() {
        logger.Info("StartRide");
        Training.Start();
    }

    public virtual void PauseRide() {
        logger.Info("PauseRide");
        Training.Pause();
    }

    public virtual void ResumeRide() {
        logger.Info("ResumeRide");
        Training.Resume();
    }

    /// <summary>
    /// After Training.Finish, each rider's activity is saved synchronously with invalid samples
    /// appended, but only if running time exceeds MinActivityRunningTime.
    /// </summary>
    public virtual void FinishRide() {
        logger.Info("FinishRide");
        Training.Finish();
        foreach (T rider in realRiders.Values) {
            if (rider != null && Training.RunningTime > MinActivityRunningTime) {
                SaveActivity(rider.ID, true, false);
            }
        }
    }

    /// <summary>
    /// Returns early when saving is turned off in settings. The target file is chosen by
    /// activityType, and nothing is saved when that path is null or empty. The rider's samples are
    /// updated and the Activity is built on the calling thread; only the file write moves to a new
    /// thread when async is true. The backup clock is reset as soon as the write is started, not
    /// when it completes.
    /// </summary>
    public void SaveActivity(int riderId, bool appendInvalid, bool async) {
        if (! settingsController.Settings.saveActivity) {
            return;
        }
        T rider = GetRealRider(riderId);
        string filePath = null;
        switch (activityType) {
        case ActivityType.Normal:
            filePath = rider.MainTrainingFilePath;
            break;
        case ActivityType.Warmup:
            filePath = rider.WarmupFilePath;
            break;
        case ActivityType.Cooldown:
            filePath = rider.CooldownFilePath;
            break;
        }
        if (!String.IsNullOrEmpty(filePath)) {
            logger.Info(String.Format("SaveActivity, riderId={0}, filePath={1}", riderId, filePath));
            rider.UpdateActivitySamples(appendInvalid);
            Activity activity = CreateActivity(riderId);
            if (async) {
                new System.Threading.Thread(() => {
                    WriteActivity(activity, filePath);
                }).Start();
            } else {
                WriteActivity(activity, filePath);
            }
            lastSaveActivityRunningTime = Training.RunningTime;
        }
    }

    protected void WriteActivity(Activity activity, String path) {
        if (activity == null) {
            return;
        }
        if (String.IsNullOrEmpty(path)) {
            return;
        }
        var activityJson = fastJSON.JSON.ToJSON(activity.SerializeToJsonObject());
        byte[] buffer = Encoding.UTF8.GetBytes(activityJson);
        // FileMode.Create truncates an existing file, so each backup replaces the previous one at
        // the same path.
        using (var output = System.IO.File.Open(path, System.IO.FileMode.Create)) {
            output.Write(buffer, 0, buffer.Length);
        }
    }

    /// <summary>
    /// Collects the training-wide values from Training and the per-rider values from the rider.
    /// Subclasses extend the result with the training type and name.
    /// </summary>
    protected virtual Activity CreateActivity(int riderId) {
        T rider = GetRealRider(riderId);
        return new Activity() {
            userID = rider.UserID,
            startTimeUTC = Training.StartTimeUTC,
            totalTime = Training.TotalTime,
            movingTime = Training.RunningTime,
            distance = rider.Distance,
            powerZones = rider.PowerZones,
            heartRateZones = rider.HeartRateZones,
            laps = rider.Laps,
            pauses = Training.Pauses,
            activityType = this.activityType,
            work = rider.Work,
            normalizedPower = rider.NormalizedPower,
            TSS = rider.TrainingStressScore,
            IF = rider.IntesityFactor,
            allActivitySamples = rider.GetAllActivitySamples()
        };
    }

    public virtual void Lap() {
        foreach (T rider in realRiders.Values) {
            rider.Lap();
        }
    }
}

/// <summary>
/// Free-ride variant that initializes each added rider with the shared Training, resends each
/// rider's resistance while running, and switches between warm-up, route and cool-down trainings
/// based on the main rider's pedaling.
/// </summary>
public class FreeRideTrainingController : BaseTrainingController<FreeRideRealRider> {
    public string RouteName { get; set; }

    public override bool AddRealRider(FreeRideRealRider rider) {
        bool ret = base.AddRealRider(rider);
        if (ret) {
            rider.Initialize(Training);
        }
        return ret;
    }

    public override List<int> GetAllRidersIds() {
        return new List<int>(this.RealRiders.Keys);
    }

    protected override void Update() {
        base.Update();
        UpdateResistance();
    }

    protected override void UpdateOnBackground() {
        base.UpdateOnBackground();
        UpdateResistance();
    }

    /// <summary>
    /// Sends set_power only while running, and at most once per MinSendPowerInterval measured from
    /// the last set_power message sent.
    /// </summary>
    private void UpdateResistance() {
        if (Training.IsRunning) {
            double now = messagingController.IntervalFromLastMessageSend("set_power");
            if (now >= MinSendPowerInterval) {
                SendPower();
            }
        }
    }

    /// <summary>
    /// While the warm-up is running, stopping pedaling finishes it and starts the route training.
    /// While the cool-down is running, stopping pedaling finishes it, clears the cool-down UI and
    /// quits. Otherwise, starting to pedal while the route training is prepared starts it as if the
    /// start button had been clicked.
    /// </summary>
    protected override void MainRider_OnPedalingChanged(PedalingChange change) {
        if (messagingController.warmUpTrainingContoller.Training.IsRunning) {
            if (!change.IsPedaling) {
                messagingController.warmUpTrainingContoller.FinishRide();
                messagingController.routeTrainingController.StartRide();
            }
        } else if (messagingController.coolDownTrainingController.Training.IsRunning) {
            if (!change.IsPedaling) {
                messagingController.coolDownTrainingController.FinishRide();
                messagingController.routeTrainingController.uiContainer.SetCooldown(false);
                messagingController.Quit();
            }
        } else if (messagingController.routeTrainingController.Training.IsPrepared && change.IsPedaling) {
            messagingController.routeTrainingController.uiContainer.OnStartTrainingClicked();
        }
    }

    protected override Activity CreateActivity(int riderId) {
        Activity activity = base.CreateActivity(riderId);
        activity.trainingType = TrainingType.FreeRide;
        activity.name = GetActivityName();

        return activity;
    }

    private void SendPower() {
        // One set_power message is sent per rider, identified by UserID.
        foreach (FreeRideRealRider rider in realRiders.Values) {
            Assets.Scripts.Messaging.Data.SetPowerData data = new Assets.Scripts.Messaging.Data.SetPowerData {
                ID = rider.UserID,
                power = rider.PowerResistance
            };
            messagingController.Send("set_power", JsonUtility.ToJson(data));
        }
    }

    /// <summary>
    /// Any activity type other than the three listed gives a null name.
    /// </summary>
    private string GetActivityName() {
        switch (this.activityType) {
        case ActivityType.Normal:
            return "Free Ride";
        case ActivityType.Warmup:
            return String.Format("Warm Up - {0}", RouteName);
        case ActivityType.Cooldown:
            return String.Format("Cool Down - {0}", RouteName);
        }
        return null;
    }
}
