/*
 * Runs one training session's view model. The constructor takes a local training member, resolves
 * the backend and activity manager from the IoC container, and subscribes to the training's state
 * and time events and to the member's pedaling, value and remote-control events. Start, Stop,
 * AutoStop and the start/stop messages all lead to DoStart, DoStop or DoCancel, and flags make
 * each run at most once. Stopping unregisters the training, unsubscribes every handler and resumes
 * any paused video downloads. Loading the view installs window hotkeys and turns the screen saver
 * off, and unloading reverses both. Hot calibration pauses the training while its dialog is open.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using log4net;
using alroVel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Route.RouteVideo;
using alroVel.Training;
using alroVel.Training.FTPTest;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Properties;
using EvriNia.Training.PedalData;
using EvriNia.Activities.Detail;
using EvriNia.Main;
using EvriNia.Settings.Bike;
using EvriNia.Training;
using Keys = System.Windows.Forms.Keys;

namespace EvriNia.Training {
/// <summary>
/// Carries no data; handling it calls Stop, which closes the window or stops the training.
/// </summary>
public class StopTrainingMessage {
    public StopTrainingMessage() {
    }
}

/// <summary>
/// The base Handle calls Start without reading WarmUp; only an override can act on it.
/// </summary>
public class StartTrainingMessage {
    public StartTrainingMessage(bool warmup = false) {
        WarmUp = warmup;
    }

    public bool WarmUp { get; private set; }
}

/// <summary>
/// Remote-control actions from hotkeys or from the member go to a registered external handler if
/// one exists, otherwise to the virtual OnRemoteControlAction here.
/// </summary>
public abstract class TrainingViewModelBase<TLocalTraining> : TrainingViewModelBase, IHandle<StartTrainingMessage>, IHandle<StopTrainingMessage>, IHandle<RegisterRemoteControlActionHandlerMessage>
    where TLocalTraining : dravivioTrainingLocalUser {
    /// <summary>
    /// Together with the visibility duration this gives a cycle: the promo is visible for the first
    /// 30 of every 300 elapsed seconds. For example, 610 % 300 = 10 is under 30, so it shows; 650 %
    /// 300 = 50 is not, so it hides.
    /// </summary>
    private const int PROMO_PICTRURE_REPEATING_INTERVAL_SEC = 300;
    private const int PROMO_PICTRURE_VISIBILITY_DURATION = 30;
    protected readonly dravivioApplicationBackend _appBackend;
    protected readonly dravivioActivityManager _activityManager;
    protected readonly TLocalTraining _localTraining;
    protected readonly dravivioTraining _training;

    /// <summary>
    /// Read once from the trainer in the constructor; a later change of trainer is not reflected.
    /// </summary>
    protected bool supportGearing;
    /// <summary>
    /// Set and cleared only through RegisterRemoteControlActionHandlerMessage; while set, it
    /// receives every routed action instead of this class.
    /// </summary>
    IRemoteControlActionHandler currentRemoteControlHandler;
    /// <summary>
    /// Videos paused by PauseDownloading. It is null when nothing was paused, so ResumeDownloading
    /// has nothing to do.
    /// </summary>
    dravivioRouteVideo[] _downloading;
     

    /// <summary>
    /// Once-only guards. Stop and cancel share _isStopped, so whichever runs first wins and the
    /// other becomes a no-op.
    /// </summary>
    bool _isStarted;
    bool _isStopped;

    bool _showVideo = true;
    bool _promoPictureEnabled;
    bool _realPartnerRide;
    StatisticsDetailViewModel _statisticsDetail;
    AutoStopDialogViewModel _autoStopDialog;
    PedalDataViewModel _pedalData;
    bool _hotCalibrationEnabled;
    HotCalibrationViewModel _hotCalibration;
    ResistanceControlDisconnectControlViewModel _resistanceControlDisconnectPanel;
    WindowHotkeys _hotkeys;

    static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

    /// <summary>
    /// Subscribes to events here rather than in Start, so time and value updates reach the view
    /// model before the training starts.
    /// </summary>
    public TrainingViewModelBase(TLocalTraining localTraining) {
        if(localTraining == null) {
            throw new ArgumentNullException("localTraining");
        }

        _appBackend = IoC.Get<dravivioApplicationBackend>();
        _activityManager = IoC.Get<dravivioActivityManager>();
        _localTraining = localTraining;
        _training = ((dravivioTrainingMember)_localTraining).Training;

        User = ((dravivioTrainingLocalUser)_localTraining).User;
        supportGearing = User.DeviceManager.Trainer.SupportGearing;

        // The calibration panel exists only when the trainer and training type allow it; otherwise
        // HotCalibration stays null.
        if(IsHotCalibrationSupported)
            HotCalibration = new HotCalibrationViewModel(_training, StartHotCalibration);

        LapFinished = new LapFinishedViewModel((dravivioTrainingLocalUser)_localTraining);

        SubscribeMemberEvents();
        SubscribeTrainingEvents(_training);

    }

    void training_TrainingStateChanged(dravivioTraining training) {
        OnStateChanged(training);
    }

    void training_TrainingTimeChanged(dravivioTraining training) {
        OnTimeChanged(training);
    }

    /// <summary>
    /// Pedaling updates are dropped while calibration runs, because StartHotCalibration pauses the
    /// training and the calibration takes over the device.
    /// </summary>
    void localTraining_PedalingChanged(dravivioPedalingChange change) {
        if(_training.HotCalibrationInProgress)
            return;
        OnPedalingChanged(change);
    }

    void localTraining_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val) {
        OnValueChanged(val);
    }

    void localTraining_RemoteControlAction(dravivioITrainingMember member, RemoteControlActionType action) {
        RouteRemoteControlAction(action);		
    }

    /// <summary>
    /// Runs only for trainings with video. An empty result is stored as null, so ResumeDownloading
    /// skips it.
    /// </summary>
    void PauseDownloading() {
        if(HasVideo) {
            _downloading = IoC.Get<dravivioRouteVideoManager>().Videos.Where(a => a.DownloadInProgress).ToArray();
            if(_downloading.Length == 0) {
                _downloading = null;
                return;
            }
            _downloading.Apply(a => a.PauseDownload());
        }
    }

    void ResumeDownloading() {
        if(_downloading != null) {
            _downloading.Apply(a => a.ResumeDownload());
            _downloading = null;
        }
    }

    protected TrainingWindow FindWindow() {
        return UIHelper.GetWindow(GetView() as DependencyObject) as TrainingWindow;
    }

    /// <summary>
    /// Returns false if the subclass does not allow closing (the default), if no loaded window is
    /// found, or if Close throws InvalidOperationException. Stop then stops the training directly.
    /// </summary>
    protected bool TryCloseWindow() {
        if(CanCloseWindow) {
            var window = FindWindow();
            if(window != null && window.IsLoaded)
                try {
                    window.Close();
                    return true;
                } catch(InvalidOperationException) {
                    return false;
                }
        }

        return false;
    }

    /// <summary>
    /// Several keys map to the same action. Return and R shift gears, which by default changes the
    /// view mode. Multiply and C call StartHotCalibration directly and bypass remote-control
    /// routing.
    /// </summary>
    protected virtual void DoRegisterHotkeys(WindowHotkeys hotKeys) {
        Preconditions.CheckArgumentNotNull(hotKeys, "hotKeys");

        hotKeys.Register(Keys.Return, CreateRemoteControlAction(RemoteControlActionType.SHIFT_GEARS));
        hotKeys.Register(Keys.R, CreateRemoteControlAction(RemoteControlActionType.SHIFT_GEARS));

        hotKeys.Register(Keys.NumPad4, CreateRemoteControlAction(RemoteControlActionType.GEAR_UP));
        hotKeys.Register(Keys.A, CreateRemoteControlAction(RemoteControlActionType.GEAR_UP));
        hotKeys.Register(Keys.Next, CreateRemoteControlAction(RemoteControlActionType.GEAR_UP));

        hotKeys.Register(Keys.NumPad6, CreateRemoteControlAction(RemoteControlActionType.GEAR_DOWN));
        hotKeys.Register(Keys.D, CreateRemoteControlAction(RemoteControlActionType.GEAR_DOWN));
        hotKeys.Register(Keys.Prior, CreateRemoteControlAction(RemoteControlActionType.GEAR_DOWN));

        hotKeys.Register(Keys.NumPad7, CreateRemoteControlAction(RemoteControlActionType.BRAKE_UP));
        hotKeys.Register(Keys.Q, CreateRemoteControlAction(RemoteControlActionType.BRAKE_UP));

        hotKeys.Register(Keys.NumPad9, CreateRemoteControlAction(RemoteControlActionType.BRAKE_DOWN));
        hotKeys.Register(Keys.E, CreateRemoteControlAction(RemoteControlActionType.BRAKE_DOWN));

        hotKeys.Register(Keys.Space, CreateRemoteControlAction(RemoteControlActionType.PAUSE_RESUME));

        hotKeys.Register(Keys.Multiply, StartHotCalibration);
        hotKeys.Register(Keys.C, StartHotCalibration);
    }

    protected virtual void DoBeforeStart(dravivioTraining training) { }

    /// <summary>
    /// Downloads are paused and the subclass hook runs before training.Start, so both happen before
    /// any start events fire.
    /// </summary>
    protected virtual void DoStart(dravivioTraining training) {
        if(training == null) {
            throw new ArgumentNullException("training");
        }
        if(training.IsStarted) {
            throw new InvalidOperationException("Training is already started.");
        }

        PauseDownloading();
        DoBeforeStart(training);
        training.Start();
    }

    /// <summary>
    /// End is called before DoAfterStop, which disposes the training, so the ended state is set
    /// first.
    /// </summary>
    protected virtual void DoStop(dravivioTraining training) {
        Preconditions.CheckNotNull(training, "training");

        training.End();
        DoAfterStop(training);
    }

    /// <summary>
    /// A training that never finished has its running activity deleted rather than kept.
    /// UnsubscribeTrainingEvents also disposes the training, so the training must not be used after
    /// this call.
    /// </summary>
    protected virtual void DoAfterStop(dravivioTraining training) {
        _appBackend.UnsetTraining(training);
        if(!training.IsFinished) {
            training.DeleteRunningActivity();
        }
        UnsubscribeTrainingEvents(training);
        UnsubscribeMemberEvents();

        ResumeDownloading();
    }

    /// <summary>
    /// Navigates to the ride's detail view only if the activity manager still holds the activity,
    /// for example when it was not deleted.
    /// </summary>
    protected virtual void DoAfterUnload() {
        if(_activityManager.HasActivity(_localTraining.Activity))
            EventAggregatorExtensions.PublishOnUIThread(_messenger, new MainNavigateMessage(new ActivityDetailView(_localTraining.Activity, false)));
    }

    protected virtual void DoCancel(dravivioTraining training) {
        Preconditions.CheckNotNull(training, "training");

        training.Cancel();
        DoAfterStop(training);
    }

    /// <summary>
    /// Besides detaching handlers, this disposes the training.
    /// </summary>
    protected void UnsubscribeTrainingEvents(dravivioTraining training) {
        training.TrainingPaused -= training_TrainingStateChanged;
        training.TrainingResume -= training_TrainingStateChanged;
        training.TrainingStarted -= training_TrainingStateChanged;
        training.TrainingFinished -= training_TrainingStateChanged;

        training.TrainingTimeChanged -= training_TrainingTimeChanged;
        training.Dispose();
    }

    protected void UnsubscribeMemberEvents() {
        _localTraining.PedalingChanged -= localTraining_PedalingChanged;
        _localTraining.ValueChanged -= localTraining_ValueChanged;
        _localTraining.RemoteControlAction -= localTraining_RemoteControlAction;
    }

    protected void SubscribeTrainingEvents(dravivioTraining training) {
        training.TrainingTimeChanged += training_TrainingTimeChanged;
        training.TrainingPaused += training_TrainingStateChanged;
        training.TrainingResume += training_TrainingStateChanged;
        training.TrainingStarted += training_TrainingStateChanged;
        training.TrainingFinished += training_TrainingStateChanged;
    }

    protected void SubscribeMemberEvents() 
    {
        _localTraining.PedalingChanged += localTraining_PedalingChanged;
        _localTraining.ValueChanged += localTraining_ValueChanged;
        _localTraining.RemoteControlAction += localTraining_RemoteControlAction;
    }

    protected virtual void OnStateChanged(dravivioTraining training) { }

    /// <summary>
    /// Does nothing unless a subclass supplies a promo URL, because the base PromoPictureURL
    /// returns null.
    /// </summary>
    protected virtual void OnTimeChanged(dravivioTraining training) {
        if(!string.IsNullOrEmpty(PromoPictureURL))
            PromoPictureEnabled = training.ElapsedTime % PROMO_PICTRURE_REPEATING_INTERVAL_SEC < PROMO_PICTRURE_VISIBILITY_DURATION;
    }

    protected virtual void OnPedalingChanged(dravivioPedalingChange change) { }

    protected virtual void OnValueChanged(dravivioAttributeValue attributeValue) { }

    /// <summary>
    /// BRAKE_UP and PAUSE_RESUME both call Pause, which is empty here. Actions not listed are
    /// ignored unless a subclass overrides this method.
    /// </summary>
    protected virtual void OnRemoteControlAction(RemoteControlActionType action) {
        switch(action) {
            case RemoteControlActionType.SHIFT_GEARS:
                ChangeViewMode();
                break;
            case RemoteControlActionType.BRAKE_UP:
            case RemoteControlActionType.PAUSE_RESUME:
                Pause();
                break;
        }
    }

    /// <summary>
    /// The returned delegate looks up the routing target each time it runs, so a handler registered
    /// after the hotkeys were set up still receives the key presses.
    /// </summary>
    protected System.Action CreateRemoteControlAction(RemoteControlActionType action) {
        return () => RouteRemoteControlAction(action);
    }

    protected virtual void ChangeViewMode() { }
    public virtual void Pause() { }

    /// <summary>
    /// Does nothing until the calibration panel reports it is initialized. Binding failures are
    /// only logged, and the dialog is still shown. The training is paused only outside warm-up, and
    /// the in-progress flag suppresses pedaling updates until the dialog closes.
    /// </summary>
    public void StartHotCalibration() {
        if(!HotCalibrationEnabled)
            return;

        var dlg = new CalibrationDialogView(FindWindow());
        try {
            ((CalibrationDialogViewModel)dlg.GetBindModel()).WithTrainingUser(_localTraining);
        } catch(ArgumentException exc) {
            log.Warn("Not valid/prepared device for hot calibration used", exc);
        } catch(Exception exc) {
            log.Error("Hot calibration start error", exc);
        }

        _training.HotCalibrationInProgress = true;
        if(!_training.WarmUpActive)
            _training.Pause();

        var res = dlg.ShowDialogWithResult();
        // A null or false result leaves calibration enabled so it can be retried. A true result
        // removes the panel and disables calibration for the rest of the session.
        if(res != null && (bool)res) {
            HotCalibration = null;
            HotCalibrationEnabled = false;
        }

        _training.HotCalibrationInProgress = false;
        if(!_training.WarmUpActive)
            _training.Resume();

    }

    /// <summary>
    /// Pedal data is shown only when the ride is not a real partner ride. Hotkeys need a window, so
    /// none are registered if the view has no TrainingWindow yet.
    /// </summary>
    protected override void DoLoad() {
        base.DoLoad();

        SetPedalData(!RealPartnerRide);

        if(_resistanceControlDisconnectPanel != null) {
            _resistanceControlDisconnectPanel.SetMember(_localTraining);
        }
        
        var window = FindWindow();
        
        if(window != null) {
            _hotkeys = new WindowHotkeys(window);
            DoRegisterHotkeys(_hotkeys);
        }

        DisplayHelper.ScreenSaverEnable(false);
    }

    /// <summary>
    /// Stops the training if it is still running, then offers the activity detail, then releases
    /// the hotkeys that DoLoad installed.
    /// </summary>
    protected override void DoUnload() {
        DisplayHelper.ScreenSaverEnable(true);
        StopOnly();
        DoAfterUnload();

        if(_hotkeys != null) {
            _hotkeys.Dispose();
            _hotkeys = null;
        }

        base.DoUnload();
    }

    /// <summary>
    /// Has no effect after a previous stop or cancel.
    /// </summary>
    protected void StopOnly() {
        if(!this._isStopped) {
            DoStop(_training);
            _isStopped = true;
        }
    }

    /// <summary>
    /// Cancel rather than End is used, so DoAfterStop removes the running activity unless the
    /// training reports it finished.
    /// </summary>
    protected void CancelOnly() {
        if(!this._isStopped) {
            DoCancel(_training);
            _isStopped = true;
        }
    }

    /// <summary>
    /// A second call is ignored. DoStart itself throws if the training object already reports that
    /// it has started.
    /// </summary>
    public void Start() {
        if(!this._isStarted) {
            DoStart(_training);
            _isStarted = true;
        }
    }

    /// <summary>
    /// Prefers closing the window, which lets the view's unload path stop the training. It falls
    /// back to stopping directly when closing is not possible.
    /// </summary>
    public void Stop() {
        if(!TryCloseWindow()) {
            StopOnly();
        }
    }

    /// <summary>
    /// Cancels immediately, then shows a dialog. Saving imports the running activity and deleting
    /// removes it; both hide the dialog and try to close the window.
    /// </summary>
    public void AutoStop() {
        CancelOnly();

        AutoStopDialog = new AutoStopDialogViewModel();
        AutoStopDialog.SaveRideAction = () => {
            _training.ImportRunningActivity();
            AutoStopDialog = null;
            TryCloseWindow();
        };
        AutoStopDialog.DeleteRideAction = () => {
            _training.DeleteRunningActivity();
            AutoStopDialog = null;
            TryCloseWindow();
        };
    }

    /// <summary>
    /// Throws on a null message.
    /// </summary>
    public virtual void Handle(StartTrainingMessage message) {
        if(message == null) {
            throw new ArgumentNullException("message");
        }
        this.Start();
    }

    public void Handle(StopTrainingMessage message) {
        if(message == null) {
            throw new ArgumentNullException("message");
        }
        this.Stop();
    }


    /// <summary>
    /// Unregistering clears the handler only if it is the one currently registered, so a late
    /// unregister from an older handler does not remove a newer one.
    /// </summary>
    public void Handle(RegisterRemoteControlActionHandlerMessage message) {
        if(message.Register) {
            currentRemoteControlHandler = message.Handler;
        } else {
            if(currentRemoteControlHandler == message.Handler) {
                currentRemoteControlHandler = null;
            }
        }
    }

    /// <summary>
    /// Closing the statistics panel sets ShowStatisticsDetail to false, which drops the view model.
    /// </summary>
    protected virtual void StatisticsDetail_OnClose(object sender, EventArgs e) {
        ShowStatisticsDetail = false;
    }

    /// <summary>
    /// Creates a pedal data view model from the container on each call, or clears it when set is
    /// false.
    /// </summary>
    void SetPedalData(bool set)
    {
        if(set) {
            PedalData = IoC.Get<PedalDataViewModel>();
            PedalData.SetData(_localTraining, _training.HasAdvancedPedalDataAccess, ShowPedalData);
        }
        else
            PedalData = null;
    }

    /// <summary>
    /// False for trainers without hot calibration, when the debug setting reads "off", for FTP
    /// tests and for profile trainings in race mode; true otherwise.
    /// </summary>
    public bool IsHotCalibrationSupported {
        get {
            if(!User.DeviceManager.Trainer.TrainerType.IsHotCalibrationSupported) return false;
            if(SydenorIni.DebugHotCalibration == "off") return false;
            if(_training is dravivioTrainingFTPTest)
                return false;

            dravivioTrainingProfile profile = _training as dravivioTrainingProfile;
            if(profile != null && profile.RaceMode) return false;

            return true;
        }
    }

    /// <summary>
    /// An external handler takes precedence; the virtual method runs only when none is registered.
    /// </summary>
    void RouteRemoteControlAction(RemoteControlActionType action) {
        if(currentRemoteControlHandler != null) {
            currentRemoteControlHandler?.OnRemoteControlAction(action);
        } else {
            OnRemoteControlAction(action);
        }
    }

    public bool ShowCurrentValuesPanel { get { return RideSettings.Default.ShowCurrentValuesPanel; } }

    public dravivioUser User { get; private set; }

    public abstract bool HasVideo { get; }
    public virtual bool CanCloseWindow { get { return false; } }
    /// <summary>
    /// Raises a change notification only when the value actually changes, so each time tick does
    /// not flood the view.
    /// </summary>
    public bool PromoPictureEnabled {
        get { return _promoPictureEnabled; }
        private set {
            if(_promoPictureEnabled == value) return;
            _promoPictureEnabled = value;
            NotifyOfPropertyChange(() => PromoPictureEnabled);
        }
    }
    public virtual string PromoPictureURL { get { return null; } }
    public bool RealPartnerRide { get { return _realPartnerRide; } set { _realPartnerRide = value; NotifyOfPropertyChange("RealPartnerRide"); } }


    public virtual bool ShowVideo {
        get { return _showVideo; }
        set {
            if(value == _showVideo) return;
            _showVideo = value;
            NotifyOfPropertyChange("ShowVideo");
        }
    }
    /// <summary>
    /// Persisted in RideSettings rather than in a field, so the choice carries over to later rides.
    /// It is pushed to the current pedal data view model.
    /// </summary>
    public bool ShowPedalData { 
        get { return RideSettings.Default.ShowPedalData; } 
        set {
            if(RideSettings.Default.ShowPedalData == value) return;
            RideSettings.Default.ShowPedalData = value;
            if(PedalData != null)
                PedalData.ShowPedalData = value;
            NotifyOfPropertyChange("ShowPedalData");
        }
    }
    
    public AutoStopDialogViewModel AutoStopDialog { get { return _autoStopDialog; } set { if(_autoStopDialog == value) return; _autoStopDialog = value; NotifyOfPropertyChange("AutoStopDialog"); } }

    public LapFinishedViewModel LapFinished { get; protected set; }

    /// <summary>
    /// Also notifies ShowStatisticsDetail, because that property is derived from this field being
    /// non-null.
    /// </summary>
    public StatisticsDetailViewModel StatisticsDetail {
        get { return _statisticsDetail; }
        set {
            if(_statisticsDetail == value) return;
            _statisticsDetail = value;
            NotifyOfPropertyChange("StatisticsDetail");
            NotifyOfPropertyChange("ShowStatisticsDetail");
        }
    }

    /// <summary>
    /// Setting true creates a fresh view model and subscribes to its OnClose; setting false
    /// discards it. Repeating the current value does nothing.
    /// </summary>
    public bool ShowStatisticsDetail {
        get { return _statisticsDetail != null; }
        set {
            if(ShowStatisticsDetail == value) return;
            if(value) {
                StatisticsDetail = new StatisticsDetailViewModel(_localTraining);
                StatisticsDetail.OnClose += StatisticsDetail_OnClose;
            }
            else
                StatisticsDetail = null;
        }
    }

    public PedalDataViewModel PedalData { get { return _pedalData; } set { if(_pedalData == value) return; _pedalData = value; NotifyOfPropertyChange("PedalData"); } }

    public bool HotCalibrationEnabled {
        get { return _hotCalibrationEnabled; }
        set {
            if(_hotCalibrationEnabled == value) return;
            _hotCalibrationEnabled = value;
            NotifyOfPropertyChange("HotCalibrationEnabled");
        }
    }

    /// <summary>
    /// Moves the PropertyChanged subscription from the old panel to the new one, so only the
    /// current panel can toggle HotCalibrationEnabled. It notifies even when the same value is set
    /// again.
    /// </summary>
    public HotCalibrationViewModel HotCalibration {
        get { return _hotCalibration; }
        set {
            if(_hotCalibration != null)
                _hotCalibration.PropertyChanged -= HotCalibration_PropertyChanged;
            _hotCalibration = value;
            if(_hotCalibration != null)
                _hotCalibration.PropertyChanged += HotCalibration_PropertyChanged;
            NotifyOfPropertyChange("HotCalibration");
        }
    }
   
    /// <summary>
    /// HotCalibrationEnabled follows the panel's IsAfterInit, so the C and Multiply hotkeys do
    /// nothing until the panel has initialized.
    /// </summary>
    void HotCalibration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        if(e.PropertyName == "IsAfterInit") {
            HotCalibrationEnabled = HotCalibration.IsAfterInit;
        }
    }

    /// <summary>
    /// A newly assigned panel is bound to the local member at once. DoLoad binds it again if it was
    /// assigned before loading.
    /// </summary>
    public ResistanceControlDisconnectControlViewModel ResistanceControlDisconnectPanel {
        get { return _resistanceControlDisconnectPanel; }
        set {
            if(_resistanceControlDisconnectPanel != value) {
                _resistanceControlDisconnectPanel = value;
                _resistanceControlDisconnectPanel.SetMember(_localTraining);
                NotifyOfPropertyChange("ResistanceControlDisconnectPanel");
            }
        }
    }
}
}
