/*
 * Drives the live panels of an interval ride from the training's events. OnValueChanged sends each
 * sensor reading to the matching power, cadence, heart-rate, distance or load value. OnTimeChanged
 * refreshes the ride time, maxima, averages, TSS, IF, work and the finished-lap popup from the
 * activity. OnStateChanged mirrors the started and paused flags, creates the graph once the ride
 * starts, and stops when the ride finishes without being cancelled. Pedalling changes, remote
 * buttons, hotkeys and messages pause, resume, stop, shift gears, change the load or switch
 * between graph and video.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Workout;
using EvriNia.Controls;
using EvriNia.Controls.Video;
using EvriNia.Properties;
using EvriNia.Training.CurrentDataPanel;
using WPFMediaKit.DirectShow.MediaPlayers;
using Keys = System.Windows.Forms.Keys;

namespace EvriNia.Training
{
    /// <summary>
    /// A ride of intervals on the trainer (a workout, the FTP test, a free ride): the rider's live values, the load
    /// the trainer is given, the graph of the ride or the video, and the training menu's view, pause and stop.
    /// </summary>
    public abstract class IntervalTrainingViewModelBase<TLocalTraining> : TrainingViewModelBase<TLocalTraining>,
        IHandle<GetViewMessage>, IHandle<SetViewMessage>, IHandle<PauseTrainingMessage>
        where TLocalTraining : dravivioTrainingLocalUser
    {
        /// <summary>
        /// Shared with subclasses; its LoadType decides how power is converted in GetLoad and
        /// whether left and right shift gears.
        /// </summary>
        protected readonly LoadControlViewModel _loadControl;

        private readonly CurrentPowerViewModel _power = new CurrentPowerViewModel();
        private readonly CurrentCadenceViewModel _cadence = new CurrentCadenceViewModel();
        private readonly CurrentHeartRateViewModel _heartRate = new CurrentHeartRateViewModel();
        private readonly CurrentDistanceWorkViewModel _distanceWork = new CurrentDistanceWorkViewModel();
        private readonly CurrentRideTimeViewModel _rideTime = new CurrentRideTimeViewModel();

        private GraphViewModel _graph;
        /// <summary>
        /// Starts on the graph; video is chosen only when the ride has a video and it is shown.
        /// </summary>
        private TrainingViewMode _viewMode = TrainingViewMode.Graph;
        private bool _trainingStarted;
        private bool _trainingPaused;
        /// <summary>
        /// True by default; while false, pedalling again does not resume a paused ride.
        /// </summary>
        private bool _allowAutoResume = true;
        /// <summary>
        /// Number of laps last seen in the activity, used to detect that a new lap has begun.
        /// </summary>
        private int _lapCount;

        /// <param name="loadControlEnabled">The rider changes the load in the ride.</param>
        protected IntervalTrainingViewModelBase(TLocalTraining localTraining, bool loadControlEnabled)
            : base(localTraining)
        {
            _loadControl = new LoadControlViewModel(loadControlEnabled);
        }

        public LoadControlViewModel LoadControl => _loadControl;

        public CurrentPowerViewModel Power => _power;

        public CurrentCadenceViewModel Cadence => _cadence;

        public CurrentHeartRateViewModel HeartRate => _heartRate;

        public CurrentDistanceWorkViewModel DistanceWork => _distanceWork;

        public CurrentRideTimeViewModel RideTime => _rideTime;

        public GraphViewModel Graph
        {
            get { return _graph; }
            private set
            {
                _graph = value;
                NotifyOfPropertyChange();
            }
        }

        public TrainingViewMode ViewMode
        {
            get { return _viewMode; }
            set
            {
                // Equal values return early, so no ViewChangedMessage is sent again for the same
                // mode.
                if (_viewMode == value)
                    return;
                _viewMode = value;
                NotifyOfPropertyChange();
                PublishViewChanged();
            }
        }

        public override bool ShowVideo
        {
            get { return base.ShowVideo; }
            set
            {
                base.ShowVideo = value;
                // Hiding the video while it is the current view falls back to the graph, so the
                // mode never points at a hidden video.
                if (!value && ViewMode == TrainingViewMode.Video)
                    ViewMode = TrainingViewMode.Graph;
            }
        }

        public bool TrainingStarted
        {
            get { return _trainingStarted; }
            private set
            {
                _trainingStarted = value;
                NotifyOfPropertyChange();
            }
        }

        public bool TrainingPaused
        {
            get { return _trainingPaused; }
            private set
            {
                _trainingPaused = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>Pedalling again resumes the paused ride.</summary>
        public bool AllowAutoResume
        {
            get { return _allowAutoResume; }
            set
            {
                _allowAutoResume = value;
                NotifyOfPropertyChange();
            }
        }

        public override bool CanCloseWindow => true;

        /// <summary>The lap just finished is shown when the next begins.</summary>
        protected virtual bool ShowLapAutomatically => true;

        protected virtual GraphViewModel DoCreateGraphModel()
        {
            return new GraphViewModel(_localTraining.Activity);
        }

        /// <summary>The rider asks for more (positive) or less load.</summary>
        protected abstract void DoChangeLoad(float offset);

        public abstract void NextInterval();

        public void ChangeLoad(ChangeLoadRoutedEventArgs e)
        {
            DoChangeLoad(e.LoadOffset);
        }

        public void RecreateGraphModel()
        {
            // Runs on the UI thread because Graph is bound; with no activity the graph becomes
            // null, which lets OnStateChanged create it later.
            Execute.OnUIThread(() => Graph = _localTraining.Activity == null ? null : DoCreateGraphModel());
        }

        public override void Pause()
        {
            // Only a running, unpaused ride is paused, so repeated requests from auto-pause,
            // messages or the menu have no further effect.
            if (_training.IsStarted && !_training.IsPaused)
                _training.Pause();
        }

        public void Resume()
        {
            if (_training.IsPaused)
                _training.Resume();
        }

        /// <summary>The video plays while the ride runs.</summary>
        protected void StateChangedToVideoPlayer(TrainingSimpleVideoElement videoPlayer)
        {
            if (videoPlayer == null)
                return;
            Execute.OnUIThread(() =>
            {
                // The video plays only while the ride is started, not paused and not finished; any
                // other state pauses it.
                if (_training.IsStarted && !_training.IsPaused && !_training.IsFinished)
                {
                    videoPlayer.LoadedBehavior = MediaState.Play;
                    videoPlayer.Play();
                }
                else
                {
                    videoPlayer.LoadedBehavior = MediaState.Pause;
                    videoPlayer.Pause();
                }
            });
        }

        protected override void ChangeViewMode()
        {
            // Toggles from graph to video when a video exists and is shown; in every other case,
            // including from video, it returns to graph.
            if (ViewMode == TrainingViewMode.Graph && HasVideo && ShowVideo)
                ViewMode = TrainingViewMode.Video;
            else
                ViewMode = TrainingViewMode.Graph;
        }

        private void PublishViewChanged()
        {
            // The message carries the mode, the statistics detail flag and whether video can be
            // shown, so listeners get the whole view state at once.
            _messenger.PublishOnUIThread(new ViewChangedMessage(ViewMode, ShowStatisticsDetail, HasVideo && ShowVideo));
        }

        protected override void OnStateChanged(dravivioTraining training)
        {
            base.OnStateChanged(training);

            TrainingStarted = training.IsStarted;
            TrainingPaused = training.IsPaused;

            // The graph is created at the first started state only; later states keep it because
            // Graph is no longer null.
            if (training.IsStarted && Graph == null)
                RecreateGraphModel();

            // Only a normal finish calls Stop, on the UI thread; a cancelled ride is not stopped
            // here.
            if (training.IsFinished && !training.IsCancelled)
                Execute.OnUIThread(Stop);
        }

        protected override void OnTimeChanged(dravivioTraining training)
        {
            base.OnTimeChanged(training);

            dravivioActivity activity = _localTraining.Activity;
            // Without an activity there are no values to show yet.
            if (activity == null)
                return;

            // ElapsedTime is in seconds: 3725 shows as 01:02:05.
            _rideTime.Current = TimeSpan.FromSeconds(training.ElapsedTime);
            _power.Max = activity.GetMaxValue(dravivioAttribute.Power);
            _power.Avg = activity.GetAverageValue(dravivioAttribute.Power);
            _cadence.Max = activity.GetMaxValue(dravivioAttribute.Cadence);
            _cadence.Avg = activity.GetAverageValue(dravivioAttribute.Cadence);
            _heartRate.Max = activity.GetMaxValue(dravivioAttribute.HeartRate);
            _heartRate.Avg = activity.GetAverageValue(dravivioAttribute.HeartRate);

            var statistic = activity.Statistic;
            // With no statistic yet, TSS and IF show 0, while Work keeps its last value.
            _rideTime.TSS = statistic == null ? 0 : statistic.TSS;
            _rideTime.IF = statistic == null ? 0 : statistic.IF;
            if (statistic != null)
                _distanceWork.Work = statistic.Work;

            ShowFinishedLap(activity);
        }

        private void ShowFinishedLap(dravivioActivity activity)
        {
            // Copied once to an array so the count check and the indexing below see the same laps.
            var laps = activity.Laps.ToArray();
            if (laps.Length <= _lapCount)
                return;
            // The first lap to appear is the start of the ride, not a finished lap, so it only
            // updates the count.
            bool lapFinished = _lapCount > 0;
            _lapCount = laps.Length;
            if (!lapFinished || !ShowLapAutomatically)
                return;

            // The lap before the last is the one just finished: with 3 laps, index 1 is shown as
            // number 2.
            LapFinished.SetDataForIntervalTraining(laps[laps.Length - 2]);
            LapFinished.Number = laps.Length - 1;
            LapFinished.ShowTemporarily();
        }

        protected override void OnValueChanged(dravivioAttributeValue attributeValue)
        {
            base.OnValueChanged(attributeValue);

            double payload = attributeValue.GetValidValue();
            bool isValid = dravivioAttributeValue.IsValidValue(payload);

            switch (attributeValue.Attribute)
            {
                case dravivioAttribute.HeartRate:
                    _heartRate.SetCurentValue(payload);
                    // The zone is looked up for every reading; Update raises a change only when
                    // the zone differs.
                    _heartRate.Zone.Update(_localTraining.GetCurrentZone(attributeValue));
                    break;
                case dravivioAttribute.Cadence:
                    _cadence.SetCurentValue(payload);
                    break;
                case dravivioAttribute.Power:
                    _power.SetCurentValue(payload);
                    _power.Zone.Update(_localTraining.GetCurrentZone(attributeValue));
                    // The FTP percentage uses the raw Value, and only for valid readings: 250 W
                    // with an FTP of 200 gives 125.
                    if (isValid)
                        _power.FTP = attributeValue.Value / User.FTP * 100;
                    _loadControl.YourLoad = GetLoad(payload);
                    break;
                case dravivioAttribute.Target:
                    if (isValid)
                        _loadControl.TargetLoad = attributeValue.Value - _loadControl.TargetOffset;
                    break;
                case dravivioAttribute.Distance:
                    // Divided by 1000 for display, so 12500 shows as 12.5.
                    _distanceWork.Distance = payload / 1000.0;
                    break;
            }
        }

        /// <summary>The power in the unit of the load.</summary>
        private double GetLoad(double power)
        {
            // For 300 W, 75 kg and an FTP of 250: PowerWeight gives 4, FTP gives 120, and any
            // other type gives 300.
            switch (_loadControl.LoadType)
            {
                case dravivioWorkoutType.PowerWeight:
                    return power / User.Weight;
                case dravivioWorkoutType.FTP:
                    return power / User.FTP * 100;
                default:
                    return power;
            }
        }

        protected override void OnPedalingChanged(dravivioPedalingChange change)
        {
            base.OnPedalingChanged(change);

            // Pedalling changes before the start or after the finish are ignored.
            if (!_training.IsStarted || _training.IsFinished)
                return;

            // A Break stops the ride whether or not auto-pause is on.
            if (change.ChangeType == dravivioPedalingChangeType.Break)
            {
                Execute.OnUIThread(AutoStop);
                return;
            }

            if (!RideSettings.Default.AutoPause)
                return;

            // Resuming needs a paused ride and AllowAutoResume; a stop pauses through Pause, which
            // ignores a ride that is already paused.
            if (change.ChangeType == dravivioPedalingChangeType.Start && _training.IsPaused && AllowAutoResume)
                Resume();
            else if (change.ChangeType == dravivioPedalingChangeType.Stop)
                Pause();
        }

        protected override void OnRemoteControlAction(RemoteControlActionType action)
        {
            switch (action)
            {
                case RemoteControlActionType.Left:
                    // The remote's left and right buttons act like the Left and Right hotkeys;
                    // other buttons go to the base.
                    ChangeLoadOrGear(-LoadControlView.LOAD_STEP);
                    break;
                case RemoteControlActionType.Right:
                    ChangeLoadOrGear(LoadControlView.LOAD_STEP);
                    break;
                default:
                    base.OnRemoteControlAction(action);
                    break;
            }
        }

        private void ChangeLoadOrGear(float offset)
        {
            // Load and gear changes are ignored until the ride starts.
            if (!_training.IsStarted)
                return;
            // With gearing support and a slope workout, the step shifts a virtual gear, its sign
            // choosing down or up; otherwise the load changes by the step.
            if (supportGearing && _loadControl.LoadType == dravivioWorkoutType.Slope)
            {
                if (offset < 0)
                    User.Bike.Gears.GearDown();
                else
                    User.Bike.Gears.GearUp();
            }
            else
            {
                DoChangeLoad(offset);
            }
        }

        protected override void DoRegisterHotkeys(WindowHotkeys hotKeys)
        {
            base.DoRegisterHotkeys(hotKeys);

            // Registered after the base's hotkeys, so these keys replace any base action for the
            // same key.
            hotKeys.Register(Keys.Left, () => ChangeLoadOrGear(-LoadControlView.LOAD_STEP));
            hotKeys.Register(Keys.Right, () => ChangeLoadOrGear(LoadControlView.LOAD_STEP));
            hotKeys.Register(Keys.N, NextInterval);
        }

        public void Handle(GetViewMessage message)
        {
            PublishViewChanged();
        }

        public void Handle(SetViewMessage message)
        {
            // A request for video falls back to the graph when no video can be shown.
            ViewMode = message.Mode == TrainingViewMode.Video && !(HasVideo && ShowVideo) ? TrainingViewMode.Graph : message.Mode;
            ShowStatisticsDetail = message.ShowStatisticsDetail;
        }

        public void Handle(PauseTrainingMessage message)
        {
            Pause();
        }
    }
}
