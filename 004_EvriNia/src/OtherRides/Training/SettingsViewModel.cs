/*
 * Holds the state of the in-ride settings panel: video visibility and muting, slope mode, the
 * change offset, the pedal data flag and a nested mock power settings model. Mute, slope mode and
 * change offset live in shared settings objects, while ShowPedalData and the video and slope
 * capabilities are read through the parent training view model. Both settings objects are saved
 * when the panel unloads, and Close clears the parent's Settings reference.
 */
using EvriNia.Training;

namespace EvriNia.OtherRides.Training
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly TrainingViewModel _parent;
        private readonly SettingsMockPowerViewModel _settingsMockPower;

        public bool HasVideo => _parent.HasVideo;

        private bool _showVideo = true;
        public bool ShowVideo
        {
            get { return _showVideo; }
            set
            {
                if (_showVideo != value)
                {
                    _showVideo = value;
                    NotifyOfPropertyChange(() => ShowVideo);
                }
            }
        }

        public bool MuteVideo
        {
            get { return Properties.RideSettings.Default.MuteVideo; }
            set
            {
                Properties.RideSettings.Default.MuteVideo = value;
                NotifyOfPropertyChange(() => MuteVideo);
                _parent.MuteVideo(value);
            }
        }

        public bool CanSlopeMode => _parent.CanSlopeMode;

        public bool SlopeMode
        {
            // Reads false whenever the parent cannot do slope mode, even if the stored setting is
            // true, and in that case the setter ignores changes.
            get { return CanSlopeMode && FreeRideSettings.Default.SlopeMode; }
            set
            {
                if (!CanSlopeMode)
                    return;

                if (FreeRideSettings.Default.SlopeMode != value)
                {
                    FreeRideSettings.Default.SlopeMode = value;
                    NotifyOfPropertyChange(() => SlopeMode);
                    // Switching mode resets the offset to 0.5 in slope mode and to 5 otherwise.
                    // The new mode is already stored, so ChangeOffset rounds using it.
                    ChangeOffset = value ? 0.5f : 5f;
                }
            }
        }

        public float ChangeOffset
        {
            get { return FreeRideSettings.Default.ChangeOffset; }
            set
            {
                // Rounding depends on the current mode. In slope mode 0.46 becomes 0.5 (one
                // decimal place); otherwise 4.6 becomes 5 (a whole number). Only a changed rounded
                // value is stored and announced.
                float val = (float)System.Math.Round(value, SlopeMode ? 1 : 0);
                if (FreeRideSettings.Default.ChangeOffset != val)
                {
                    FreeRideSettings.Default.ChangeOffset = val;
                    NotifyOfPropertyChange(() => ChangeOffset);
                }
            }
        }

        public bool ShowPedalData
        {
            get { return _parent.ShowPedalData; }
            set { _parent.ShowPedalData = value; }
        }

        public SettingsMockPowerViewModel SettingsMockPower => _settingsMockPower;

        public SettingsViewModel(TrainingViewModel parent)
        {
            if (parent == null)
                throw new System.ArgumentNullException(nameof(parent));

            _parent = parent;
            _settingsMockPower = new SettingsMockPowerViewModel(_parent.User);
        }

        protected override void DoUnload()
        {
            FreeRideSettings.Default.SaveQuietly();
            Properties.RideSettings.Default.SaveQuietly();
        }

        public void Close()
        {
            _parent.Settings = null;
        }
    }
}
