/*
 * View model for a free ride with one local member. It builds that member, registers the training
 * with the backend, and drives load changes, laps, video and settings. The constructor chooses
 * slope or power load from the training's ability and the saved setting, reads the video path, and
 * sets a time limit for free-access users. Each time tick refreshes lap times and pauses the ride
 * once that limit is passed. A settings view model, once shown, sends video visibility and slope
 * mode changes back through its change events.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Logging.GA;
using alroVel.Logging;
using alroVel.Training.Freeride;
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.ComponentModel;
using System.Reflection;
using EvriNia.Controls.Video;
using EvriNia.Properties;
using EvriNia.Training;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.OtherRides.Training
{
	public class TrainingViewModel : IntervalTrainingViewModelBase<dravivioTrainingFreerideLocalUser>
	{
		/// <summary>
		/// 60 * 60 = 3600, compared directly with the training's elapsed time.
		/// </summary>
		private const double FREE_ACCESS_TIME = 60 * 60;

		private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

		private readonly CurrentPreviousLapViewModel _lap;

		private readonly LapViewModel _currentLap;

		private SettingsViewModel _settings;

		private TrainingSimpleVideoElement _videoPlayer;

		/// <summary>
		/// Zero means no limit; only InitTimeLimit sets it, and only for free-access users.
		/// </summary>
		private double _timeLimit = 0;
		private bool _isTimeLimitOver;

		public CurrentPreviousLapViewModel Lap
		{
			get { return _lap; }
		}

		public LapViewModel CurrentLap
		{
			get { return _currentLap; }
		}

		public bool CanSlopeMode { get; private set; }

		public SettingsViewModel Settings
		{
			get { return _settings; }
			set
			{
				if (_settings != value)
				{
					// The handler is taken off the old settings first, so a replaced settings
					// object no longer reaches this view model; the new one starts with the
					// current ShowVideo value.
					if (_settings != null)
						_settings.PropertyChanged -= Settings_PropertyChanged;

					_settings = value;

					if (_settings != null) {
						_settings.ShowVideo = ShowVideo;
						_settings.PropertyChanged += Settings_PropertyChanged;
					}

					NotifyOfPropertyChange(() => Settings);
				}
			}
		}

		public TrainingSimpleVideoElement VideoPlayer
		{
			get { return _videoPlayer; }
			set
			{
				_videoPlayer = value;

				// Applies the saved mute setting whenever a player is assigned, which the view
				// does in its constructor.
				MuteVideo(RideSettings.Default.MuteVideo);

				NotifyOfPropertyChange(() => VideoPlayer);
			}
		}

		public Uri VideoUrl { get; private set; }
		public override bool HasVideo => VideoUrl != null;

		public bool IsTimeLimitOver { get => _isTimeLimitOver;
			set
			{
				_isTimeLimitOver = value;
				NotifyOfPropertyChange(nameof(IsTimeLimitOver));
			}
		}

		public TrainingViewModel()
			: base(CreateLocalTraining(), true)
		{
			// Must be set before OnSlopeModeChanged below, which reads it.
			CanSlopeMode = ((dravivioTrainingFreeride)_training).CanSlopeMode;

			supportGearing = false;

			_lap = new CurrentPreviousLapViewModel();
			_currentLap = new LapViewModel();

			OnSlopeModeChanged();

			InitVideoUrl();
			InitTimeLimit();
		}

		private void InitVideoUrl()
		{
			string videoPath = FreeRideSettings.Default.VideoPath;
			// A blank path means no video; otherwise the Uri constructor throws on a path it
			// cannot parse.
			VideoUrl = string.IsNullOrWhiteSpace(videoPath) ? null : new Uri(videoPath);
		}

		protected override void DoLoad()
		{
			base.DoLoad();

			if (HasVideo)
			{
				ViewMode = TrainingViewMode.Video;
				IoC.Get<TrackerService>().TrackEventFeatureHit(GetType(), "HasLocalVideo");
			}
			else
				ViewMode = TrainingViewMode.Graph;
		}

		protected override void DoUnload()
		{
			base.DoUnload();
		}

		protected override void OnStateChanged(alroVel.Training.dravivioTraining training)
		{
			base.OnStateChanged(training);

			// VideoPlayer stays null until the view assigns it.
			StateChangedToVideoPlayer(VideoPlayer);
		}

		/// <summary>
		/// Runs before the base constructor, creating the freeride training with one member for the
		/// logged-in user and making it the backend's training.
		/// </summary>
		private static dravivioTrainingFreerideLocalUser CreateLocalTraining()
		{
			var backend = IoC.Get<dravivioApplicationBackend>();

			var user = backend.LoggedUser;
			string videoPath = FreeRideSettings.Default.VideoPath;

			var activityManager = IoC.Get<alroVel.Activity.dravivioActivityManager>();

			log.Info($"Free ride training init: video: {videoPath}");

			var training = new dravivioTrainingFreeride();
			var member = new dravivioTrainingFreerideLocalUser(training, user, activityManager);

			training.AddMember(member);

			backend.SetTraining(training);

			return member;
		}

		protected override void OnTimeChanged(alroVel.Training.dravivioTraining training)
		{
			base.OnTimeChanged(training);

			_lap.Current = TimeSpan.FromSeconds(_localTraining.CurrentLap.Duration);
			var prev = _localTraining.PreviousLap;
			_lap.Previous = prev == null ? TimeSpan.Zero : TimeSpan.FromSeconds(prev.Duration);


			// Once the elapsed time passes a set limit, the ride pauses and auto-resume is turned
			// off so it stays paused; this repeats on every later tick.
			if (_timeLimit > 0 && _timeLimit < _localTraining.Training.ElapsedTime)
			{
				Pause();
				AllowAutoResume = false;
				IsTimeLimitOver = true;
			}

			var lap = _localTraining.CurrentLap;
			_currentLap.SetDataForIntervalTraining(lap);
			// The lap number is the activity's lap count.
			_currentLap.Number = _localTraining.Activity.Laps.Count;
		}

		protected override void DoChangeLoad(float offset)
		{
			// Only the sign of offset is used and its size comes from the ChangeOffset setting: a
			// setting of 0.5 with offset -3 gives -0.5.
			offset = FreeRideSettings.Default.ChangeOffset * (offset < 0 ? -1 : 1);

			if (_localTraining.FreerideTraining.SlopeMode)
			{
				// Slope is clamped to 0..30, so 29.5 plus 1 gives 30; the load control is updated
				// only when the value actually changes.
				float val = Math.Max(0, Math.Min(_localTraining.ResistanceSlope + offset, 30));

				if (_localTraining.ResistanceSlope != val)
				{
					_localTraining.ResistanceSlope = val;
					_loadControl.TargetLoad = val;

				}
			}
			else
			{
				// Power has a floor of 0 and no upper bound.
				float val = Math.Max(0, _localTraining.ResistancePower + offset);

				if (_localTraining.ResistancePower != val)
				{
					_localTraining.ResistancePower = val;
					_loadControl.TargetLoad = val;
				}
			}
		}

		public override void NextInterval()
		{
			_localTraining.CreateLap();
		}

		private void InitTimeLimit()
		{
			if(User.Subscription.IsFreeAccess)
				_timeLimit = FREE_ACCESS_TIME;
		}

		public void ShowSettings()
		{
			Settings = new SettingsViewModel(this);
		}

		public void MuteVideo(bool muteVideo)
		{
			VideoHelper.Mute(VideoPlayer, muteVideo);
		}

		private void OnSlopeModeChanged()
		{
			// Slope mode needs both the training's ability and the saved setting; otherwise power
			// mode is used.
			bool slope = CanSlopeMode && FreeRideSettings.Default.SlopeMode;
			_loadControl.LoadType = slope ? alroVel.Workout.dravivioWorkoutType.Slope : alroVel.Workout.dravivioWorkoutType.Power;

			_localTraining.FreerideTraining.SlopeMode = slope;

			if (slope)
				IoC.Get<TrackerService>().TrackEventFeatureHit(GetType(), "SlopeMode");
		}

		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(SettingsViewModel.ShowVideo):
					ShowVideo = Settings.ShowVideo;
					break;

				case nameof(SettingsViewModel.SlopeMode):
					OnSlopeModeChanged();
					break;
			}
		}
	}
}
