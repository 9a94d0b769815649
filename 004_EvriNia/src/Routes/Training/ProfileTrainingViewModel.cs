/*
 * Drives the screen for riding a route profile: it wraps the local rider's profile training and
 * exposes bindable flags and child view models for the map, graphs, results, current-data panel
 * and settings. Control arrives through event-aggregator messages (start, pause, resume, restart,
 * cool-down, resistance), pedaling and remote-control callbacks from the base class, hotkeys, and
 * member finish events. Several actions, such as pausing and zooming, publish a message on the UI
 * thread instead of acting directly, so the Handle methods carry out the state change. The
 * PrimaryWindow flag splits duties: only the primary window registers hotkeys, subscribes to every
 * member's finish, starts or restarts the training and reacts to pedaling. A ride moves through
 * warm-up, riding, finish (results, loop restart or pause), cool-down, and an end message once
 * cool-down is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Logging.GA;
using alroVel.Route;
using alroVel.Threading;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using log4net;
using EvriNia.Controls.Video;
using EvriNia.Properties;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;
using EvriNia.Training;
using EvriNia.Training.CurrentDataPanel;
using System.Windows.Forms;
using alroVel.Logging;

namespace EvriNia.Routes.Training
{
  public class ProfileTrainingViewModel : TrainingViewModelBase<dravivioTrainingProfileLocalUser>, IHandle<TrainingMessage>,
    IHandle<CurrentRouteResponseMessage>, IHandle<UpdateResistanceMessage>, IHandle<WarmUpFinishedMessage>,
    IHandle<CoolDownFinishedMessage>
  {
    private GraphDetailViewModel _graphDetail;
    public GraphMiniViewModel _graphMini;
    private DetailType _detail;
    private CurrentDataPanelViewModel _currentDataPanel;
    private RouteResultsViewModel _results;
    private RouteResultsViewModel _resultsDetail;
    private dravivioRouteOverview _route;
    private GoogleMaps _map;
    private SettingsViewModel _settings;
    private TrainingVideoElement _videoPlayer;
    private bool _hasGps;
    private bool _hasVideo;
    private bool _showAltChartDetail;
    private bool _fullScreen;
    private bool _isRace;
    private bool _trainingPaused;
    private bool _partnersPanelVisible;
    private bool _trainingFinished;
    private bool _trainingStarted;
    private bool _showCloseRaceDialog;
    private bool _coolDown;
    private bool _warmUp;
    private bool _lapButtonEnabled;
    private bool _showSecondaryView;

    /// <summary>
    /// Counts finishes of members that are not virtual partners. It is compared with the member
    /// count to decide when the whole ride is over, and RestartTraining sets it back to zero.
    /// </summary>
    private int finishedRacers;
    protected dravivioTrainingProfileLocalUser member;
    protected dravivioTrainingProfile training;
    private readonly dravivioRouteManager routeManager;
    private readonly dravivioUser loggedUser;
    private readonly dravivioApplicationBackend backend;

    public override bool CanCloseWindow => true;

    public override bool HasVideo => _hasVideo;

    public bool HasGps => _hasGps;

    public bool HasVideoAndGps => this.HasVideo && this.HasGps;

    public override string PromoPictureURL => training.Route.OverView.PromoPictureUrl;

    public bool IsRace
    {
      get
      {
        return _isRace;
      }
      set
      {
        _isRace = value;
        this.NotifyOfPropertyChange(() => this.IsRace);
      }
    }

    public bool ShowAltitudeChartDetail
    {
      get
      {
        return _showAltChartDetail;
      }
      set
      {
        if (_showAltChartDetail != value)
        {
          _showAltChartDetail = value;
          this.NotifyOfPropertyChange(() => this.ShowAltitudeChartDetail);
        }
      }
    }

    public bool FullScreen
    {
      get
      {
        return _fullScreen;
      }
      set
      {
        _fullScreen = value;
        this.NotifyOfPropertyChange(() => this.FullScreen);
      }
    }

    /// <summary>
    /// While the training is finished this reads false even if the stored pause flag is set, so the
    /// view never shows a paused state on a finished ride.
    /// </summary>
    public bool TrainingPaused
    {
      get
      {
        return _trainingPaused && !_trainingFinished;
      }
      set
      {
        _trainingPaused = value;
        this.NotifyOfPropertyChange(() => this.TrainingPaused);
      }
    }

    public bool TrainingFinished
    {
      get
      {
        return _trainingFinished;
      }
      set
      {
        if (_trainingFinished == value)
        {
          return;
        }
        _trainingFinished = value;
        this.NotifyOfPropertyChange(() => this.TrainingFinished);
      }
    }

    public bool TrainingStarted
    {
      get
      {
        return _trainingStarted;
      }
      set
      {
        _trainingStarted = value;
        this.NotifyOfPropertyChange(() => this.TrainingStarted);
      }
    }

    public bool WarmUp
    {
      get
      {
        return _warmUp;
      }
      set
      {
        _warmUp = value;
        this.NotifyOfPropertyChange(() => this.WarmUp);
      }
    }

    public bool LapButtonEnabled
    {
      get
      {
        return this._lapButtonEnabled;
      }
      set
      {
        this._lapButtonEnabled = value;
        this.NotifyOfPropertyChange(() => this.LapButtonEnabled);
      }
    }

    public bool CoolDown
    {
      get
      {
        return _coolDown;
      }
      set
      {
        _coolDown = value;
        NotifyOfPropertyChange(() => CoolDown);
      }
    }

    public bool ShowCloseRaceDialog
    {
      get
      {
        return _showCloseRaceDialog;
      }
      set
      {
        _showCloseRaceDialog = value;
        this.NotifyOfPropertyChange(() => this.ShowCloseRaceDialog);
      }
    }

    public bool PartnersPanelVisible
    {
      get
      {
        return _partnersPanelVisible;
      }
      set
      {
        _partnersPanelVisible = value;
        this.NotifyOfPropertyChange(() => this.PartnersPanelVisible);
      }
    }

    public bool ShowSecondaryView
    {
      get { return _showSecondaryView; }
      set
      {
        if (_showSecondaryView == value)
        {
          return;
        }
        _showSecondaryView = value;
        this.NotifyOfPropertyChange(() => this.ShowSecondaryView);
      }
    }

    public dravivioRouteOverview Route
    {
      get
      {
        return _route;
      }
      set
      {
        _route = value;
        this.NotifyOfPropertyChange(() => this.Route);
      }
    }

    public RouteResultsViewModel Results
    {
      get
      {
        return _results;
      }
      private set
      {
        if (_results != value)
        {
          _results = value;
          this.NotifyOfPropertyChange(() => this.Results);
        }
      }
    }

    public GoogleMaps Map
    {
      get
      {
        return _map;
      }
      set
      {
        _map = value;
        this.NotifyOfPropertyChange(() => this.Map);
      }
    }

    public GraphMiniViewModel GraphMini
    {
      get
      {
        return _graphMini;
      }
      set
      {
        if (_graphMini != value)
        {
          _graphMini = value;
          this.NotifyOfPropertyChange(() => this.GraphMini);
          this.NotifyOfPropertyChange(() => this.ShowGraphMini);
        }
      }
    }

    /// <summary>
    /// Reading this only checks whether a mini graph exists. Setting false drops it. Setting true
    /// creates one from the running activity, and does nothing if a graph already exists or no
    /// activity is running yet.
    /// </summary>
    public bool ShowGraphMini
    {
      get
      {
        return GraphMini != null;
      }
      set
      {
        if (!value)
        {
          GraphMini = null;
          return;
        }
        if (GraphMini != null)
        {
          return;
        }
        if (member.RunningActivity != null)
        {
          GraphMini = new GraphMiniViewModel(member.RunningActivity);
          return;
        }
      }
    }

    public CurrentDataPanelViewModel CurrentDataPanel
    {
      get
      {
        return this._currentDataPanel;
      }
      set
      {
        this._currentDataPanel = value;
        this.NotifyOfPropertyChange(() => this.CurrentDataPanel);
      }
    }

    public GraphDetailViewModel GraphDetail
    {
      get
      {
        return _graphDetail;
      }
      private set
      {
        if (_graphDetail != value)
        {
          _graphDetail = value;
          this.NotifyOfPropertyChange(() => this.GraphDetail);
        }
      }
    }

    public RouteResultsViewModel ResultsDetail
    {
      get
      {
        return _resultsDetail;
      }
      set
      {
        _resultsDetail = value;
        NotifyOfPropertyChange(() => ResultsDetail);
      }
    }

    public dravivioTrainingProfileLocalUser LocalRider
    {
      get { return member; }
    }

    /// <summary>
    /// When settings are swapped, the outgoing instance's ShowVideo is copied back into this view
    /// model and its handler is removed. The incoming instance then gets the current ShowVideo and
    /// a handler, so only one settings object feeds changes back at a time.
    /// </summary>
    public SettingsViewModel Settings
    {
      get
      {
        return _settings;
      }

      set
      {
        if (_settings != value)
        {
          if (_settings != null)
          {
            ShowVideo = _settings.ShowVideo;
            _settings.PropertyChanged -= _settings_PropertyChanged;
          }
          _settings = value;
          if (_settings != null)
          {
            _settings.ShowVideo = ShowVideo;
            _settings.PropertyChanged += _settings_PropertyChanged;
          }
          NotifyOfPropertyChange(() => Settings);
        }
      }
    }

    /// <summary>
    /// Every player assigned here is muted at once; assigning null just clears the reference.
    /// </summary>
    public TrainingVideoElement VideoPlayer
    {
      get { return _videoPlayer; }
      set
      {
        _videoPlayer = value;

        if (_videoPlayer != null)
        {
          VideoHelper.Mute(_videoPlayer, true);
        }
      }
    }

    /// <summary>
    /// Turning video off in settings also forces the map view, so the screen is not left in video
    /// mode with video hidden.
    /// </summary>
    private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "ShowVideo")
      {
        ShowVideo = Settings.ShowVideo;
        if (ShowVideo == false)
        {
          ViewMode = TrainingViewMode.Map;
        }
      }
    }

    /// <summary>
    /// The new value is stored only when TryChangeDetail accepts it. With no running activity the
    /// old Detail stays and no notification is raised.
    /// </summary>
    public DetailType Detail
    {
      get
      {
        return _detail;
      }
      set
      {
        if (TryChangeDetail(value))
        {
          _detail = value;
          NotifyOfPropertyChange(() => Detail);
        }
      }
    }

    public virtual bool HideStartRacePanel
    {
      get { return false; }
      set { }
    }

    public bool ClosedFromDialog { get; private set; }

    public virtual object ConfirmEndDialog
    {
      get { return null; }
      set { }
    }

    public TrainingViewMode ViewMode
    {
      get
      {
        return this._viewMode;
      }
      set
      {
        if (_viewMode == value) return;
        this._viewMode = value;
        this.NotifyOfPropertyChange(() => this.ViewMode);
      }
    }

    private TrainingViewMode _viewMode = TrainingViewMode.Video;

    public ViewSwitchViewModel ViewSwitch { get; } = new ViewSwitchViewModel();

        /// <summary>
        /// The training, route flags and backend services are read once here. Video counts only
        /// when the route has video and the caller enabled it, and the secondary view also needs
        /// both video and GPS.
        /// </summary>
        public ProfileTrainingViewModel(dravivioTrainingProfileLocalUser member, GoogleMaps map, bool videoEnabled,
      bool primaryWindow = true, bool realPartnersRide = false) : base(member)
    {
      this.member = member;
      PrimaryWindow = primaryWindow;

      training = member.ProfileTraining;
      Map = map;
      RealPartnerRide = realPartnersRide;
      IsRace = member.ProfileTraining.RaceMode;

      backend = IoC.Get<dravivioApplicationBackend>();
      this.loggedUser = backend.LoggedUser;
      routeManager = IoC.Get<dravivioRouteManager>();

      _hasVideo = training.Route.OverView.HasVideo & videoEnabled;
      _hasGps = training.Route.OverView.HasGps;

      PartnersPanelVisible = training.Members.Length > 1;

      ShowAltitudeChartDetail = RideSettings.Default.DetailAltitudeChart;

      // Assigned to the field directly, so no change notification is raised during construction.
      _showSecondaryView = RideSettings.Default.ShowSecondaryView && HasVideoAndGps;

      ViewSwitch.SetProfileTraining(this);

      SetCurrentDataPanelVisibility(RideSettings.Default.ShowCurrentValuesPanel);

      _fullScreen = RideSettings.Default.Fullscreen;

      // Every window listens for its own rider finishing, but only the primary window subscribes
      // to each member's finish below and so tracks the end of the whole ride.
      member.onFinish += member_onFinish;

      // A secondary window in a real-partner ride clears its results when the training resumes.
      if (RealPartnerRide && !primaryWindow)
      {
        training.TrainingResume += Training_TrainingResume;
      }

      if (!primaryWindow)
      {
        return;
      }
      foreach (dravivioITrainingMember profileTrainingMember in training.Members)
      {
        var m = profileTrainingMember as dravivioITrainingProfileMember;
        m.onFinish += ProfileTrainingViewModel_onFinish;
      }
    }

    private void Training_TrainingResume(dravivioTraining training)
    {
      Results = ResultsDetail = null;
    }

    /// <summary>
    /// Decides when everyone is done. Non-virtual-partner finishes are added up, and the ride ends
    /// when that count equals the member count, or when it plus the number of virtual-partner
    /// members does. Example: three members, one a virtual partner, end after two finishes, since 2
    /// + 1 = 3. A ride with one member never ends here.
    /// </summary>
    private void ProfileTrainingViewModel_onFinish(dravivioTrainingMember member)
    {
      if (member.GetType() != typeof(dravivioTrainingProfileVirtualPartner))
      {
        finishedRacers++;
      }

      if (training.Members.Length > 1)
      {
        int finishedVirtualPartners = training.Members.Where(m => m.GetType() == typeof(dravivioTrainingProfileVirtualPartner)).Count();

        if (finishedRacers == training.Members.Length || finishedRacers + finishedVirtualPartners == training.Members.Length)
        {
          if (PrimaryWindow)
          {
            FinishTraining();
          }
        }
      }
    }

    /// <summary>
    /// Reacts to the local rider finishing. A real-partner ride shows results and keeps the lap
    /// button on. A race shows results and finishes only if the rider is alone. Otherwise the loop
    /// setting restarts the route, and without it the training is paused and marked finished.
    /// </summary>
    protected virtual void member_onFinish(dravivioTrainingMember member)
    {
      this.LapButtonEnabled = RealPartnerRide;
      if (RealPartnerRide)
      {
        Results = new RouteResultsViewModel((dravivioTrainingProfileLocalUser)member, true, this);
      }
      else if (IsRace)
      {
        Results = new RouteResultsViewModel((dravivioTrainingProfileLocalUser)member, this);
        if (training.Members.Length == 1)
        {
          FinishTraining();
        }
      }
      else if (RideSettings.Default.EnableTrainingLoop)
      {
        RestartTraining();
      }
      else
      {
        FinishTraining();
      }
    }

    /// <summary>
    /// Finishing pauses the training rather than ending it, so a later restart or cool-down can
    /// still resume or end it.
    /// </summary>
    private void FinishTraining()
    {
      training.Pause();
      TrainingFinished = true;
    }

    /// <summary>
    /// Hotkeys are bound only for the primary window and only once its window exists.
    /// </summary>
    protected override void DoRegisterHotkeys(WindowHotkeys hotKeys)
    {
      if (!PrimaryWindow)
      {
        return;
      }

      if (FindWindow() == null)
      {
        return;
      }

      base.DoRegisterHotkeys(hotKeys);

      hotKeys.Register(Keys.Up, GearUp);
      hotKeys.Register(Keys.Down, GearDown);

      hotKeys.Register(Keys.Z, ZoomIn);
      hotKeys.Register(Keys.Add, ZoomIn);

      hotKeys.Register(Keys.X, ZoomOut);
      hotKeys.Register(Keys.Subtract, ZoomOut);

      hotKeys.Register(Keys.V, CycleDetail);

      hotKeys.Register(Keys.F11, ToggleFullScreen);
    }

    /// <summary>
    /// Remote buttons are ignored entirely until the training has started, including actions the
    /// base class would handle. With gearing support, Lap and SeekForward shift gears down and up.
    /// Without it they pause and create a lap. SpoofGpsSpeedUp always creates a lap, and any other
    /// action goes to the base class.
    /// </summary>
    protected override void OnRemoteControlAction(RemoteControlActionType action)
    {
      if (!training.IsStarted)
      {
        return;
      }
      switch (action)
      {
        case RemoteControlActionType.Lap:
          if (supportGearing)
          {
            GearDown();
            return;
          }
          Pause();
          return;
        case RemoteControlActionType.SeekForward:
          if (supportGearing)
          {
            GearUp();
            return;
          }
          CreateLap();
          return;
        case RemoteControlActionType.SpoofGpsSpeedUp:
          CreateLap();
          return;
      }
      base.OnRemoteControlAction(action);
    }

    /// <summary>
    /// A lap can be created only while riding unpaused and once the activity already holds at least
    /// one lap. After a new lap opens, the lap just closed is the second to last. Example: with 3
    /// laps after creation, laps[1] is shown as lap number 2.
    /// </summary>
    public void CreateLap()
    {
      if (!training.IsStarted || TrainingPaused)
      {
        return;
      }

      var acvtActivityLaps = member.Activity.Laps;
      if (acvtActivityLaps.Any() == false)
      {
        return;
      }

      if (!member.CreateLap())
      {
        return;
      }

      List<dravivioActivityLap> laps = member.Activity.Laps.ToList();
      int lapNum = laps.Count;

      if (lapNum < 2)
      {
        log.Error(string.Format("No laps yet: {0}", laps.Count));
        return;
      }

      LapFinished.SetDataForRouteTraining(laps[lapNum - 2]);
      LapFinished.Number = lapNum - 1;
      LapFinished.ShowTemporarily();
    }

    private void GearDown()
    {
      if (supportGearing && training.IsStarted)
      {
        member.User.Bike.Gears.GearDown();
      }
    }

    private void GearUp()
    {
      if (supportGearing && training.IsStarted)
      {
        member.User.Bike.Gears.GearUp();
      }
    }

    /// <summary>
    /// Steps Detail through four values, wrapping from 3 back to 0. Each step still goes through
    /// TryChangeDetail, so it is skipped while no activity is running.
    /// </summary>
    private void CycleDetail()
    {
      var totalDetails = 4;
      var newDetailValue = (int)Detail;
      newDetailValue = (newDetailValue + 1) % totalDetails;
      Detail = (DetailType)newDetailValue;
    }

    /// <summary>
    /// All detail views are cleared first, so at most one of statistics, graph or results is shown
    /// afterwards. An unknown detail value throws after that clearing has already happened.
    /// </summary>
    private bool TryChangeDetail(DetailType detail)
    {
      var activity = member.RunningActivity;
      if (activity != null)
      {
        GraphDetail = null;
        ShowStatisticsDetail = false;
        ResultsDetail = null;
        switch (detail)
        {
          case DetailType.None:
            return true;
          case DetailType.Statistics:
            ShowStatisticsDetail = true;
            return true;
          case DetailType.Graph:
            GraphDetail = new GraphDetailViewModel(activity, this);
            return true;
          case DetailType.Results:
            ResultsDetail = new RouteResultsViewModel(member, true, this);
            return true;
          default:
            throw new NotImplementedException(detail.ToString());
        }
      }
      return false;
    }

    #region set view mode

    private void ZoomOut()
    {
      _messenger.PublishOnUIThread(new MapZoomMessage(ZoomType.zoomout));
    }

    private void ZoomIn()
    {
      _messenger.PublishOnUIThread(new MapZoomMessage(ZoomType.zoomin));
    }

    /// <summary>
    /// View switching is refused during warm-up, cool-down or the finish state. Outside those, it
    /// toggles between video and map only when the route has both and video is enabled.
    /// </summary>
    protected override void ChangeViewMode()
    {
      if (training.WarmUpActive || training.CoolDownActive || member.InFinish)
      {
        log.Error("ChangeViewMode wrong state: "
        + (training.WarmUpActive ? "warm up" : (training.CoolDownActive ? "cool down" : "finish")));
        return;
      }
      
      if (HasVideoAndGps && ShowVideo)
      { //swith between video and map view
        ViewMode = ViewMode == TrainingViewMode.Map ? TrainingViewMode.Video : TrainingViewMode.Map;
      }
    }

    public void SetCurrentDataPanelVisibility(bool visible)
    {
      if (visible)
      {
        CurrentDataPanel = new CurrentDataPanelViewModel(member, training);
      }
      else
      {
        CurrentDataPanel = null;
      }
    }

    /// <summary>
    /// The saved preference is used only when the route has both video and GPS. Otherwise the view
    /// follows what the route offers, and map is the fallback.
    /// </summary>
    private void SetInitialViewMode()
    {
      TrainingViewMode viewMode;
      if (HasVideoAndGps)
      {
        if (RideSettings.Default.ProfileTrainingViewMode == TrainingViewMode.Video)
        {
          viewMode = TrainingViewMode.Video;
        }
        else
        {
          viewMode = TrainingViewMode.Map;
        }
      }
      else if (HasVideo)
      {
        viewMode = TrainingViewMode.Video;
      }
      else
      {
        viewMode = TrainingViewMode.Map;
      }

      ViewMode = viewMode;
    }

    /// <summary>
    /// Saved only for routes with both video and GPS, since only those let the rider choose the
    /// view.
    /// </summary>
    private void SaveViewMode()
    {
      if (!HasVideoAndGps)
        return;

      RideSettings.Default.ProfileTrainingViewMode = ViewMode;
    }
    #endregion

    /// <summary>
    /// The initial view mode is applied on load. The full-screen flag is handed to the window
    /// through a queued dispatcher call, so it runs after the current load work.
    /// </summary>
    protected override void DoLoad()
    {
      base.DoLoad();
      SetInitialViewMode();
      var window = FindWindow();
      if (window != null)
      {
        window.Dispatcher.BeginInvoke(new Action(() =>
        {
          window.SetFullScreenReady(FullScreen);
        }));

        window.StateChanged += Window_StateChanged;
      }
      if (RealPartnerRide)
      {
        IoC.Get<TrackerService>().TrackEventFeatureHit(GetType(), "RealPartnerRide");
      }
    }

    /// <summary>
    /// Closes the video and unhooks the window event that DoLoad subscribed.
    /// </summary>
    protected override void DoUnload()
    {
      base.DoUnload();
      SaveViewMode();
      if (VideoPlayer != null)
      {
        VideoPlayer.Close();
      }

      var window = FindWindow();
      if (window != null)
      {
        window.StateChanged -= Window_StateChanged;
      }
    }

    protected override void StatisticsDetail_OnClose(object sender, EventArgs e)
    {
      base.StatisticsDetail_OnClose(sender, e);
      Detail = DetailType.None;
    }

    /// <summary>
    /// Only the primary window reacts to pedaling. Before the start it drives warm-up and cool-down
    /// transitions, and afterwards auto-stop and auto-pause.
    /// </summary>
    protected override void OnPedalingChanged(dravivioPedalingChange change)
    {
      if (!PrimaryWindow)
      {
        return;
      }
      if (!training.IsStarted)
      {
        PedalingChangedNotTraining(change.IsPedaling);
        return;
      }
      PedalingChangedTraining(change);
    }

    /// <summary>
    /// A finished, uncancelled real-partner ride goes straight to the cool-down-finished path.
    /// Other finished rides stop unless cool-down is running.
    /// </summary>
    protected override void OnStateChanged(dravivioTraining training)
    {
      if (training == null) throw new ArgumentNullException(nameof(training));
      TrainingPaused = training.IsPaused;
      TrainingStarted = training.IsStarted;

      if (training.IsFinished && !training.IsCancelled)
      {
        if (RealPartnerRide)
        {
          _messenger.PublishOnUIThread(new CoolDownFinishedMessage());
          return;
        }

        if (!CoolDown)
        {
          Stop();
        }
      }
    }

    /// <summary>
    /// During warm-up or cool-down, each tick publishes the elapsed time with the last valid speed
    /// and power. Warm-up is checked first, so only one message goes out per tick.
    /// </summary>
    protected override void OnTimeChanged(dravivioTraining training)
    {
      base.OnTimeChanged(training);

      if (!(training.WarmUpActive || training.CoolDownActive))
      {
        return;
      }

      double lastValidSpeed = GetAttributeValue(dravivioAttribute.SPEED);
      double lastValidPower = GetAttributeValue(dravivioAttribute.POWER);

      if (training.WarmUpActive)
      {
        _messenger.PublishOnUIThread(new UpdateWarmUpTimeMessage(training.ElapsedWarmUpTime, lastValidSpeed, lastValidPower));
        return;
      }
      if (training.CoolDownActive)
      {
        _messenger.PublishOnUIThread(new UpdateCoolDownTimeMessage(training.ElapsedCoolDown, lastValidSpeed, lastValidPower));
      }
    }

    /// <summary>
    /// Returns 0 when the rider has no last value for the attribute or that value is marked
    /// invalid.
    /// </summary>
    private double GetAttributeValue(dravivioAttribute attribute)
    {
      double attributeValue = 0;
      var speedValue = (dravivioDeviceAttributeValue)member.GetLastActivityValueByAttribute(attribute);
      if (speedValue != null && speedValue.IsValid)
      {
        attributeValue = speedValue.Value;
      }

      return attributeValue;
    }

    /// <summary>
    /// A warm-up request starts warm-up at resistance 100 and reports whether the trainer uses the
    /// simple control type. Otherwise the primary window starts the training if it has not started
    /// yet, any other window only sets the started flag, and the mini graph follows the saved
    /// setting.
    /// </summary>
    public override void Handle(StartTrainingMessage message)
    {
      if (message.WarmUp)
      {
        WarmUp = true;

        training.WarmpUpResistance = 100;
        training.StartWarmpUp();
        _messenger.PublishOnUIThread(new StartWarmUpMessage(training.WarmpUpResistance, training.RaceMode, member.User.DeviceManager.Trainer.ControlType == dravivioDeviceTrainerMode.Simple));
      }
      else
      {
        LapButtonEnabled = true;

        if (PrimaryWindow && !training.IsStarted)
        {
          this.Start();
        }
        else
        {
          TrainingStarted = true;
        }
        ShowGraphMini = RideSettings.Default.GraphPanel;
      }
    }

    /// <summary>
    /// The close messages act only when this view model sent them, so other windows showing the
    /// same ride keep their own panels. Pause, restart, resume and cool-down messages apply to
    /// every receiver.
    /// </summary>
    public virtual void Handle(TrainingMessage message)
    {
      switch (message.MessageType)
      {
        case MessageType.CloseRouteResults:
          {
            if (message.Sender == this)
            {
              Detail = DetailType.None;
              this.Results = null;
              ResultsDetail = null;
            }
            break;
          }
        case MessageType.CloseTrainingDetail:
          {
            if (message.Sender == this)
            {
              Detail = DetailType.None;
            }
            break;
          }
        case MessageType.PauseTraining:
          {
            PauseTraining();
            break;
          }
        case MessageType.RestartTraining:
          {
            RestartTraining();
            break;
          }
        case MessageType.ResumeTraining:
          {
            ResumeTraining();
            break;
          }
        case MessageType.ShowCoolDown:
          {
            ShowCoolDown();
            break;
          }
      }
    }

    /// <summary>
    /// Races cannot be paused. Pausing is published as a message so every listening window,
    /// including this one, runs PauseTraining.
    /// </summary>
    public override void Pause()
    {
      if (IsRace)
      {
        return;
      }

      _messenger.PublishOnUIThread(TrainingMessage.PauseTraining);
    }

    /// <summary>
    /// Stopping a race only opens the confirmation dialog, and only after the race has started.
    /// </summary>
    public void StopRace()
    {
      if (!IsRace || !training.IsStarted)
      {
        return;
      }

      ShowCloseRaceDialog = true;
    }

    public void ToggleFullScreen()
    {
      FullScreen = !FullScreen;

      var window = FindWindow();
      if (window != null)
      {
        window.SetFullScreen(FullScreen);
      }
    }

    public void ShowSettings()
    {
      Settings = new SettingsViewModel(this);
    }

    /// <summary>
    /// The started flag is cleared even in a race, but only a non-race training is actually paused.
    /// </summary>
    private void PauseTraining()
    {
      TrainingStarted = false;
      if (!_isRace)
      {
        training.Pause();
      }
    }

    /// <summary>
    /// In a race the training was never paused, so resuming just closes the close-race dialog.
    /// </summary>
    private void ResumeTraining()
    {
      TrainingStarted = true;
      if (!IsRace)
      {
        training.Resume();
      }
      else
      {
        ShowCloseRaceDialog = false;
      }
    }

    /// <summary>
    /// Only the primary window restarts. It resets the finish counter, moves every member back to
    /// distance zero, clears results and the finished flag, and then resumes the training that
    /// FinishTraining paused.
    /// </summary>
    private void RestartTraining()
    {
      if (PrimaryWindow)
      {
        finishedRacers = 0;
        foreach (dravivioITrainingMember profileTrainingMember in training.Members)
        {
          dravivioITrainingProfileMember m = profileTrainingMember as dravivioITrainingProfileMember;
          m.SkipToDistance(0);
        }

        this.Results = this.ResultsDetail = null;
        this.TrainingFinished = false;
        training.Resume();
        this.LapButtonEnabled = true;
      }
    }

    /// <summary>
    /// The order matters: the ride is ended and finish-state panels and flags are cleared before
    /// cool-down starts. Cool-down resistance is set to 100 after StartCoolDown, matching the 100
    /// sent in the start message.
    /// </summary>
    protected virtual void ShowCoolDown()
    {
      CoolDown = true;
      this.LapButtonEnabled = false;
      training.End();

      Results = ResultsDetail = null;
      TrainingPaused = ShowCloseRaceDialog = TrainingFinished = false;

      _messenger.PublishOnUIThread(new StartCoolDownMessage(100, IsRace, member.User.DeviceManager.Trainer.ControlType == dravivioDeviceTrainerMode.Simple));
      training.StartCoolDown();
      training.CoolDownResistance = 100;
    }

    public void Handle(CurrentRouteResponseMessage message)
    {
      Route = message.Route;
    }

    /// <summary>
    /// One slider value feeds both warm-up and cool-down resistance, since only one of them is
    /// active at a time.
    /// </summary>
    public void Handle(UpdateResistanceMessage message)
    {
      training.WarmpUpResistance = training.CoolDownResistance = message.Resistance;
    }

    public void Handle(PauseTrainingMessage message)
    {
      PauseTraining();
    }

    public void Handle(WarmUpFinishedMessage message)
    {
      WarmUp = false;
    }

    /// <summary>
    /// Only the primary window with GPS saves zoom. A failed or slow read leaves the saved value
    /// unchanged. The map zoom is mapped by (zoom - 10) / 10 before saving, so zoom 15 is stored as
    /// 0.5.
    /// </summary>
    private async void SaveZoomLevel()
    {
      if (HasGps == false || PrimaryWindow == false)
      {
        return;
      }
      double zoomLevel = 0;
      try
      {
        // if map isn't working, it will throw a timeout exception
        zoomLevel = await Map.GetZoom().TimeoutAfter(200);
      }
      catch (Exception)
      {
        return;
      }
      zoomLevel = (zoomLevel - 10) / 10;
      RideSettings.Default.MapDefaultZoom = zoomLevel;
    }

    /// <summary>
    /// Ends the ride for good: the zoom save starts without being awaited, the close is marked as
    /// coming from the dialog, and EndTrainingMessage is published with this view model.
    /// </summary>
    public virtual void Handle(CoolDownFinishedMessage message)
    {
      SaveZoomLevel();
      ClosedFromDialog = true;
      training.End();
      _messenger.PublishOnUIThread(new EndTrainingMessage(this));
    }

    /// <summary>
    /// Before the ride is running, stopping pedaling ends warm-up or cool-down, whichever is
    /// active. Outside both, starting to pedal on an unfinished training also ends warm-up.
    /// </summary>
    private void PedalingChangedNotTraining(bool isPedaling)
    {
      if (training.WarmUpActive)
      {
        if (isPedaling == false) _messenger.PublishOnUIThread(new WarmUpFinishedMessage(training.RaceMode));
      }
      else if (training.CoolDownActive)
      {
        if (isPedaling == false) _messenger.PublishOnUIThread(new CoolDownFinishedMessage());
      }
      else if (!training.IsFinished && isPedaling)
      {
        _messenger.PublishOnUIThread(new WarmUpFinishedMessage(training.RaceMode));
      }
    }

    /// <summary>
    /// A pedaling break always triggers auto-stop. Start and stop changes resume or pause the ride
    /// only when auto-pause is on and the ride is not a race, and each acts only if the paused
    /// state would change.
    /// </summary>
    private void PedalingChangedTraining(dravivioPedalingChange change)
    {
      if (change.ChangeType == dravivioPedalingChangeType.Break)
      {
        AutoStop();
        return;
      }

      if (RideSettings.Default.AutoPause == false)
      {
        return;
      }

      if (training.RaceMode)
      {
        return;
      }

      if (change.ChangeType == dravivioPedalingChangeType.Start)
      {
        if (training.IsPaused)
        {
          _messenger.PublishOnUIThread(TrainingMessage.ResumeTraining);
        }
        return;
      }

      if (change.ChangeType == dravivioPedalingChangeType.Stop)
      {
        if (training.IsPaused == false)
        {
          Pause();
        }
        return;
      }
    }

    /// <summary>
    /// When the window is restored to normal size while still flagged full screen, the flag and the
    /// window's full-screen state are both cleared.
    /// </summary>
    private void Window_StateChanged(object sender, EventArgs e)
    {
      var window = (TrainingWindow)sender;
      if (window.IsFullScreen && window.WindowState == WindowState.Normal)
      {
        FullScreen = false;
        window.SetFullScreenReady(false);
      }
    }

    private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
  }
}
