/*
 * Settings panel state for a training session. AutoPause, DisplayAutoLaps and MuteVideo read and
 * write the shared RideSettings.Default store, ShowVideo is kept locally for the parent to copy,
 * and HasVideo and ShowPedalData pass through to the parent TrainingViewModel. The parent creates
 * this object in ShowSettings, listens to its PropertyChanged, and drops it again when Close
 * clears the parent's Settings.
 */
using System;

using alroVel;
using EvriNia.Training;
using EvriNia.Properties;

namespace EvriNia.Workouts.Training
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly TrainingViewModel _parent;
        private readonly EvriNia.Training.SettingsMockPowerViewModel _settingsMockPower;

        public bool HasVideo
        {
            get { return _parent.HasVideo; }
        }

        public bool AutoPause
        {
            get { return RideSettings.Default.AutoPause; }
            set
            {
                // Notifies only on a real change, so assigning the same value raises no event and
                // does not make the parent re-sync its video.
                if (RideSettings.Default.AutoPause != value)
                {
                    RideSettings.Default.AutoPause = value;
                    NotifyOfPropertyChange("AutoPause");
                }
            }
        }

        public bool DisplayAutoLaps
        {
            get { return RideSettings.Default.DisplayAutoLaps; }
            set
            {
                if (RideSettings.Default.DisplayAutoLaps != value)
                {
                    RideSettings.Default.DisplayAutoLaps = value;
                    NotifyOfPropertyChange("DisplayAutoLaps");
                }
            }
        }

        /// <summary>
        /// Starts true, but the parent overwrites it with its own ShowVideo before it subscribes,
        /// so that first copy triggers no parent handler.
        /// </summary>
        private bool _showVideo = true;
        public bool ShowVideo
        {
            get
            {
                return _showVideo;
            }
            set
            {
                if (_showVideo != value)
                {
                    _showVideo = value;
                    NotifyOfPropertyChange("ShowVideo");
                }
            }
        }

        public bool MuteVideo
        {
            get
            {
                return RideSettings.Default.MuteVideo;
            }
            // Unlike the other setters, this one notifies and applies the mute state to the
            // parent's player even when the value is unchanged.
            set
            {
                RideSettings.Default.MuteVideo = value;
                NotifyOfPropertyChange("MuteVideo");
                _parent.MuteVideo(value);
            }
        }

        public bool ShowPedalData
        {
            get { return _parent.ShowPedalData; }
            // No change notification is raised here; the value lives on the parent.
            set
            {
                _parent.ShowPedalData = value;
            }
        }

        public EvriNia.Training.SettingsMockPowerViewModel SettingsMockPower
        {
            get { return _settingsMockPower; }
        }

        public SettingsViewModel(TrainingViewModel parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            _parent = parent;
            _settingsMockPower = new EvriNia.Training.SettingsMockPowerViewModel(_parent.User);
        }

        /// <summary>
        /// The setters only assign RideSettings.Default properties, and saving them is left to this
        /// SaveQuietly call when the view model unloads.
        /// </summary>
        protected override void DoUnload()
        {
            RideSettings.Default.SaveQuietly();
        }

        //Call from view
        public void Close()
        {
            // Setting the parent's Settings to null makes its setter detach this object's
            // PropertyChanged handler.
            _parent.Settings = null;
        }
    }
}
