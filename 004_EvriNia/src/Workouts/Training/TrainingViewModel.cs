/*
 * Drives the workout-training screen for the local rider. It wraps the local user's workout
 * training, follows a real partner when one is given, and feeds the gears, segment countdowns,
 * current-segment averages, instructions, next-segment value and video to the view. The
 * constructor picks the video URI and the background brushes. DoStart hooks the training's
 * instruction and media-time events, DoAfterStop unhooks them, and OnTimeChanged refreshes the
 * counters on every time update. Load changes either rewrite the workout's segment list for solo
 * rides or adjust a resistance offset for partner rides.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

using Caliburn.Micro;
using WPFMediaKit.DirectShow.MediaPlayers;
using WPFMediaKit.DirectShow.Controls;

using alroVel;
using alroVel.Logging.GA;
using alroVel.Logging;
using alroVel.Activity;
using alroVel.Workout;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Workout;

using EvriNia;
using EvriNia.Main;
using EvriNia.Training;
using EvriNia.Controls;
using EvriNia.Controls.Video;


namespace EvriNia.Workouts.Training
{
    public class TrainingViewModel : IntervalTrainingViewModelBase<dravivioTrainingWorkoutLocalUser>,
        IHandle<StartTrainingMessage>
    {
        private readonly EvriNia.Training.CurrentDataPanel.CurrentGearsViewModel _gears;
        private readonly EvriNia.Training.CurrentDataPanel.CurrentSegmentWorkoutViewModel _segmentWorkout;
        /// <summary>
        /// A single DTO that OnTimeChanged mutates in place, so the view keeps binding to the same
        /// instance.
        /// </summary>
        private readonly SegmentInfo _currentSegment;

        private dravivioWorkout _workout;
        private TrainingSimpleVideoElement _videoPlayer;

        /// <summary>
        /// A non-primary window is always muted and ignores pedaling changes and hotkeys. With
        /// enableVideoStream the workout's own VideoURL is used, otherwise localVideoPath.
        /// CreateVideoUri turns an empty or invalid string into null, which makes HasVideo false.
        /// </summary>
        public TrainingViewModel(dravivioTrainingWorkoutLocalUser localTraining, string localVideoPath,
            bool primaryWindow = true, bool enableVideoStream = false, dravivioTrainingWorkoutLocalUser realPartner = null)
            : base(localTraining, true)
        {
            this.PrimaryWindow = primaryWindow;

            var training = _localTraining.WorkoutTraining;
            _workout = training.Workout;
            _loadControl.LoadType = _workout.Type;

            _gears = new EvriNia.Training.CurrentDataPanel.CurrentGearsViewModel();
            _gears.SetData(this.User.Bike.Gears);

            _segmentWorkout = new EvriNia.Training.CurrentDataPanel.CurrentSegmentWorkoutViewModel();

            _currentSegment = new SegmentInfo();

            training.OnSegmentSkipped += WorkoutTraining_OnSegmentSkipped;

            // The ride counts as a partner ride whenever the training has more than one member,
            // even if no realPartner object was passed in.
            this.RealPartnerRide = training.Members.Length > 1;
            _loadControl.Compact = this.RealPartnerRide;
            this.HasRealPartner = realPartner != null;
            if (this.HasRealPartner)
            {
                this.RealPartner = new RealPartner(realPartner, _workout.Type);
                // A member's position in training.Members picks one of the four brushes, so the
                // local user and the partner must be among the first four members.
                this.PartnerBackground = userBackgrounds[Array.IndexOf(training.Members, realPartner)];
            }
            this.UserBackground = userBackgrounds[Array.IndexOf(training.Members, localTraining)];

            if (enableVideoStream)
            {
                WorkoutVideoURL = CreateVideoUri(_workout.VideoURL);
            }
            else
            {
                WorkoutVideoURL = CreateVideoUri(localVideoPath);

            }

            // Synchronized videos are positioned by training_SkipMediaTime instead, so the manual
            // seek slider is shown only for unsynchronized videos.
            ShowVideoPlayerSlider = HasVideo && !localTraining.WorkoutTraining.Workout.SynchronizeVideo;
        }

        //Parent

        public EvriNia.Training.CurrentDataPanel.CurrentGearsViewModel Gears
        {
            get { return _gears; }
        }

        protected override bool ShowLapAutomatically
        {
            get { return EvriNia.Properties.RideSettings.Default.DisplayAutoLaps; }
        }

        //Left panel
        public EvriNia.Training.CurrentDataPanel.CurrentSegmentWorkoutViewModel SegmentWorkout
        {
            get { return _segmentWorkout; }
        }

        public SegmentInfo CurrentSegment
        {
            get { return _currentSegment; }
        }

        //Right panel
        public TrainingSimpleVideoElement VideoPlayer
        {
            get { return _videoPlayer; }
            set
            {
                _videoPlayer = value;
                // A secondary window is muted no matter what; the primary one follows the saved
                // MuteVideo setting.
                MuteVideo(this.PrimaryWindow ? EvriNia.Properties.RideSettings.Default.MuteVideo : true);
                _videoPlayer.MediaOpened += _videoPlayer_MediaOpened;
            }
        }

        /// <summary>
        /// Before the training starts, the opened media is paused. Once the training is running and
        /// not paused, it plays. If the training is started but paused, the player is left as it
        /// is.
        /// </summary>
        private void _videoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (!_localTraining.WorkoutTraining.IsStarted)
            {
                VideoPlayer.LoadedBehavior = MediaState.Pause;
                VideoPlayer.Pause();
            }
            else if (!_localTraining.WorkoutTraining.IsPaused)
            {
                VideoPlayer.LoadedBehavior = MediaState.Play;
                VideoPlayer.Play();
            }
        }

        public override string PromoPictureURL
        {
            get { return _workout.PromoPictureUrl; }
        }

        public Uri WorkoutVideoURL { get; private set; }

        public override bool HasVideo
        {
            get { return this.WorkoutVideoURL != null; }
        }

        //Log
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private SettingsViewModel _settings;
        /// <summary>
        /// ShowVideo is copied into the new settings before the handler is attached, so that copy
        /// does not call back into _settings_PropertyChanged.
        /// </summary>
        public SettingsViewModel Settings
        {
            get { return _settings; }
            set
            {
                if (_settings != value)
                {
                    if (_settings != null)
                        _settings.PropertyChanged -= _settings_PropertyChanged;

                    _settings = value;

                    if (_settings != null)
                    {
                        _settings.ShowVideo = ShowVideo;
                        _settings.PropertyChanged += _settings_PropertyChanged;
                    }
                    NotifyOfPropertyChange("Settings");
                }
            }
        }

        /// <summary>
        /// Runs on any settings property change, not just ShowVideo. It copies ShowVideo back and
        /// re-seeks to the training's current MediaTime, which has an effect only for synchronized
        /// videos.
        /// </summary>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.ShowVideo = this.Settings.ShowVideo;
            training_SkipMediaTime(_localTraining.WorkoutTraining.MediaTime);
        }

        //Extra panel RIGHT

        private string _nextSegmentValue;
        public string NextSegmentValue
        {
            get { return _nextSegmentValue; }
            set
            {
                if (_nextSegmentValue != value)
                {
                    _nextSegmentValue = value;
                    NotifyOfPropertyChange("NextSegmentValue");
                }
            }
        }

        // Instructions
        private string _instruction;
        public string Instruction
        {
            get { return _instruction; }
            set
            {
                if (_instruction != value)
                {
                    _instruction = value;
                    NotifyOfPropertyChange("Instruction");
                }
            }
        }

        //RealPartners
        private bool _hasRealPartner;
        public bool HasRealPartner
        {
            get { return _hasRealPartner; }
            set
            {
                _hasRealPartner = value;
                NotifyOfPropertyChange("HasRealPartner");
            }
        }

        private RealPartner _realPartner;
        public RealPartner RealPartner
        {
            get { return _realPartner; }
            set
            {
                _realPartner = value;
                NotifyOfPropertyChange("RealPartner");
            }
        }

        /// <summary>
        /// Looked up from application resources when the object is built; a resource that is
        /// missing or not a SolidColorBrush leaves a null entry.
        /// </summary>
        private readonly SolidColorBrush[] userBackgrounds = new SolidColorBrush[]{
            Application.Current.FindResource("VTBlueBrush") as SolidColorBrush,
            Application.Current.FindResource("VTGreenBrush") as SolidColorBrush,
            Application.Current.FindResource("VTYellowBrush") as SolidColorBrush,
            Application.Current.FindResource("VTRedBrush") as SolidColorBrush,
        };

        public SolidColorBrush UserBackground
        {
            get;
            private set;
        }
        public SolidColorBrush PartnerBackground
        {
            get;
            private set;
        }

        private bool _showVideoPlayerSlider;
        public bool ShowVideoPlayerSlider
        {
            get { return _showVideoPlayerSlider; }
            set
            {
                _showVideoPlayerSlider = value;
                NotifyOfPropertyChange("ShowVideoPlayerSlider");
            }
        }

        /// <summary>
        /// Skipping changes the segment layout, so the graph is rebuilt from scratch.
        /// </summary>
        private void WorkoutTraining_OnSegmentSkipped()
        {
            this.RecreateGraphModel();
        }

        /// <summary>
        /// double.MinValue is the sentinel for "no instruction waiting to be cleared".
        /// </summary>
        double _instructionCleanTime = double.MinValue;

        /// <summary>
        /// RealPartner is disposed in both DoUnsubscribe and DoUnload, so it is released on
        /// whichever of these paths runs.
        /// </summary>
        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();

            if (RealPartner != null)
                RealPartner.Dispose();
        }

        /// <summary>
        /// The screen opens in Video mode whenever a video URI exists, and in Graph mode otherwise.
        /// Local file videos and partner rides are also reported as feature hits.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();

            if (HasVideo)
            {
                ViewMode = TrainingViewMode.Video;
                if (this.WorkoutVideoURL.IsFile)
                {
                    TrackerServiceExtensions.TrackEventFeatureHit(IoC.Get<TrackerService>(), this.GetType(), "HasLocalVideo");
                }
            }
            else
            {
                ViewMode = TrainingViewMode.Graph;
            }

            if (RealPartnerRide)
                TrackerServiceExtensions.TrackEventFeatureHit(IoC.Get<TrackerService>(), GetType(), "RealPartnerRide");
        }

        protected override void DoUnload()
        {
            if (RealPartner != null)
                RealPartner.Dispose();

            base.DoUnload();
        }

        protected override void OnStateChanged(dravivioTraining training)
        {
            base.OnStateChanged(training);

            StateChangedToVideoPlayer(VideoPlayer);
        }

        /// <summary>
        /// Example: an instruction arriving at elapsed 120 with a ShowTimeDuration of 10 stays
        /// until the first OnTimeChanged where elapsed is at least 130.
        /// </summary>
        private void training_ShowInstruction(dravivioWorkoutInstruction value)
        {
            Instruction = value.Text;

            _instructionCleanTime = _localTraining.WorkoutTraining.ElapsedTime + value.ShowTimeDuration;
        }

        private void training_SkipMediaTime(double value)
        {
            // Only videos synchronized to the workout follow the training's media time; other
            // videos are moved with the slider.
            if (_workout.SynchronizeVideo)
            {
                VideoHelper.SetMediaPosition(VideoPlayer, value);
            }
        }

        /// <summary>
        /// Applies a load change from now on only. The clamped new load is compared with the
        /// segment's value, and nothing happens when it is unchanged. If the current time falls
        /// inside the segment, the part already ridden is split off with the old value. If the time
        /// is already past the segment, the change moves on to the next segment.
        /// </summary>
        private void ChangeLoad(dravivioWorkoutSegment segment, float offset)
        {
            if (segment == null)
                throw new ArgumentNullException("segment");

            // Power workouts cap the load at 30; other types are only bounded below by zero.
            // Example: a value of 29 plus an offset of 5 becomes 30.
            var maxLoad = _workout.Type == dravivioWorkoutType.Power ? 30f : float.MaxValue;
            var load = Math.Max(0, Math.Min(segment.Value + offset, maxLoad));
            if (segment.Value != load)
            {
                var segments = _workout.Segments;

                var index = segments.IndexOf(segment);
                // The sum of the durations of all earlier segments is this segment's start time,
                // and subtracting it from elapsed gives the time already spent in this segment.
                var segmentWorkoutDuration = segments.Take(index).Sum(a => a.Duration);
                var workoutDuration = Convert.ToSingle(_localTraining.WorkoutTraining.ElapsedTime) - segmentWorkoutDuration;

                if (workoutDuration < segment.Duration)
                {
                    // At zero or less nothing of the segment has been ridden yet, so the whole
                    // segment takes the new load without a split.
                    if (workoutDuration > 0)
                    {
                        var subsegment = new dravivioWorkoutSegment()
                        {
                            ID = segment.ID,
                            Duration = workoutDuration,
                            Value = segment.Value,
                            SecondaryValue = segment.SecondaryValue,
                            MediaTime = segment.MediaTime,
                            Text = segment.Text
                        };
                        // Example: with durations 60, 120, 90, the segment at index 1 and elapsed
                        // 100, a 40-second piece with the old value is inserted at index 1. The
                        // original moves to index 2, shrinks to 80 seconds, and its MediaTime
                        // advances by 40.
                        segments.Insert(index, subsegment);
                        segment.Duration -= workoutDuration;
                        segment.MediaTime += workoutDuration;
                    }

                    segment.Value = load;

                    _loadControl.TargetLoad = load;
                    RecreateGraphModel();
                }
                else
                {
                    // Recursing passes the same offset, which is then applied to and clamped
                    // against the next segment's own value.
                    index++;
                    if (index < segments.Count)
                    {
                        //dirty but easy... change load of subsegments
                        ChangeLoad(segments[index], offset);
                    }
                }
            }
        }

        /// <summary>
        /// Without a real partner the base class decides. With a partner, Graph switches to Video
        /// only when there is a video and ShowVideo is set, otherwise it stays Graph. Video always
        /// switches back to Graph, and any other mode throws.
        /// </summary>
        protected override void ChangeViewMode()
        {
            if (!HasRealPartner)
            {
                base.ChangeViewMode();
                return;
            }

            switch (ViewMode)
            {
                case TrainingViewMode.Graph:
                    if (this.HasVideo && this.ShowVideo)
                    {
                        ViewMode = TrainingViewMode.Video;
                        return;
                    }
                    break;
                case TrainingViewMode.Video:
                    ViewMode = TrainingViewMode.Graph;
                    return;
                default:
                    throw new NotImplementedException(ViewMode.ToString());
            }
        }

        protected override GraphViewModel DoCreateGraphModel()
        {
            return new GraphViewModel(_localTraining.Activity, _localTraining.WorkoutTraining.Workout);
        }

        protected override void DoBeforeStart(dravivioTraining training)
        {
            base.DoBeforeStart(training);

            //update ui
            _gears.Visible = this.supportGearing && _loadControl.LoadType == dravivioWorkoutType.Power;
        }

        protected override void DoStart(dravivioTraining training)
        {
            base.DoStart(training);

            var t = (dravivioTrainingWorkout)training;
            t.ShowInstruction += training_ShowInstruction;
            t.SkipMediaTime += training_SkipMediaTime;
            // When the training already has a media time above zero, the video is moved there
            // right away instead of waiting for the next SkipMediaTime event.
            if (t.MediaTime > 0)
            {
                training_SkipMediaTime(t.MediaTime);
            }
        }

        protected override void DoAfterStop(dravivioTraining training)
        {
            base.DoAfterStop(training);

            // Detaches exactly the two handlers that DoStart attached.
            var t = (dravivioTrainingWorkout)training;
            t.ShowInstruction -= training_ShowInstruction;
            t.SkipMediaTime -= training_SkipMediaTime;
        }

        protected override void OnTimeChanged(dravivioTraining training)
        {
            base.OnTimeChanged(training);

            var t = (dravivioTrainingWorkout)training;

            // Remaining times are clamped at zero. Example: a segment ending at 300 with elapsed
            // 280 shows 20 seconds, and at elapsed 310 it shows 0.
            _segmentWorkout.Segment = TimeSpan.FromSeconds(Math.Max(0, t.CurrentSegmentEndTime - training.ElapsedTime));
            _segmentWorkout.Workout = TimeSpan.FromSeconds(Math.Max(0, t.Workout.Duration - training.ElapsedTime));

            if (this.RealPartner != null)
            {
                this.RealPartner.UpdateSegmentWorkout(_segmentWorkout.Segment, _segmentWorkout.Workout);
            }

            // Clears the instruction once its clean time is reached, then resets the sentinel so
            // the check stays idle until the next instruction.
            if (_instructionCleanTime != double.MinValue && _instructionCleanTime <= training.ElapsedTime)
            {
                _instructionCleanTime = double.MinValue;
                Instruction = null;
            }

            //Changes of this DTO SHOULD be notify
            var lapStatistics = _localTraining.CurrentLap.Statistic.AttributesStatistics;

            _currentSegment.AvgPower = lapStatistics.GetStatisticForAttribute(dravivioAttribute.Power).Average;
            _currentSegment.AvgCadence = lapStatistics.GetStatisticForAttribute(dravivioAttribute.Cadence).Average;
            _currentSegment.AvgHeartRate = lapStatistics.GetStatisticForAttribute(dravivioAttribute.HeartRate).Average;
            _currentSegment.ElapsedTime = TimeSpan.FromSeconds(_localTraining.CurrentLap.Duration);

            // Before the training starts, the lap averages are still refreshed, but the segment
            // number, name and next value keep their previous values.
            if (!_localTraining.Training.IsStarted)
                return;

            //Extra
            var segments = _workout.Segments;
            var currentSegment = _localTraining.WorkoutTraining.CurrentSegment;
            var segmentIndex = segments.IndexOf(currentSegment);
            var nextIndex = segmentIndex + 1;
            // On the last segment there is no next segment, so NextSegmentValue is formatted from
            // 0.
            var nextSegment = nextIndex < segments.Count ? segments[nextIndex] : null;

            // Segment numbers shown to the user are one-based.
            _currentSegment.Number = segmentIndex + 1;
            _currentSegment.Name = currentSegment.Text;

            NextSegmentValue = string.Format(_loadControl.GetLoadFormat(), nextSegment == null ? 0 : nextSegment.Value);
        }

        protected override void OnPedalingChanged(dravivioPedalingChange change)
        {
            // Only the primary window reacts to pedaling changes, so a second window does not
            // handle them again.
            if (!this.PrimaryWindow)
                return;
            base.OnPedalingChanged(change);
        }

        protected override void DoChangeLoad(float offset)
        {
            // Solo rides edit the current segment's load. Partner rides only shift a resistance
            // offset and show that offset on the load control.
            if (!this.RealPartnerRide)
            {
                ChangeLoad(_localTraining.WorkoutTraining.CurrentSegment, offset);
                return;
            }

            _localTraining.ChangeResistanceOffset(offset);

            //RealPartner ride only support resistance
            _loadControl.TargetOffset = _localTraining.ResistanceOffset;
        }

        protected override void DoRegisterHotkeys(WindowHotkeys hotKeys)
        {
            // Hotkeys are registered only for the primary window.
            if (!this.PrimaryWindow)
                return;

            base.DoRegisterHotkeys(hotKeys);
        }

        public void ChangePartnerLoad(ChangeLoadRoutedEventArgs e)
        {
            RealPartner.ChangeLoad(e.LoadOffset);
        }

        public override void NextInterval()
        {
            // The training raises OnSegmentSkipped in response, which rebuilds the graph through
            // WorkoutTraining_OnSegmentSkipped.
            _localTraining.WorkoutTraining.SkipSegment();
        }

        public void MuteVideo(bool mute)
        {
            VideoHelper.Mute(VideoPlayer, mute);
        }

        #region Settings

        public void ShowSettings()
        {
            // A fresh SettingsViewModel is created each time, and the Settings setter wires it in;
            // its Close sets Settings back to null.
            this.Settings = new SettingsViewModel(this);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Create Uri from string
        /// </summary>
        /// <param name="uriStr"></param>
        /// <returns>Return null if uriStr is not a valid uri path</returns>
        private static Uri CreateVideoUri(string uriStr)
        {
            // An empty or null string returns null without logging. A string the Uri constructor
            // rejects, including a relative path, is logged and also returns null. A rooted local
            // path becomes a file URI, which DoLoad reports as a local video.
            if (string.IsNullOrEmpty(uriStr))
                return null;
            try
            {
                return new Uri(uriStr);
            }
            catch (UriFormatException)
            {
                log.Error(string.Format("Cannot create Uri for: {0}", uriStr));
            }
            return null;
        }

        #endregion
    }
}
