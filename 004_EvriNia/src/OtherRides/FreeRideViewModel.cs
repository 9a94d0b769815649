/*
 * Backs the free ride screen: it keeps the chosen video path in the user-scoped FreeRideSettings,
 * shows a grabbed frame of that video as a preview, and opens the training window when a
 * StartFreeRideMessage arrives. Choosing or closing a video goes through the VideoPath setter,
 * which announces the path, name and flag changes, starts a background preview load and saves the
 * settings. DoLoad reloads the stored settings, drops a path whose file is gone and reloads the
 * preview. Settings are saved again when an OnExitMessage is handled.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Media;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.User;
using log4net;
using EvriNia.Controls;
using EvriNia.Controls.Video;
using EvriNia.Main;
using EvriNia.OtherRides.Training;
using EvriNia.Settings.Bike;
using EvriNia.Training;
using EvriNia.Workouts.Training;
using IOPath = System.IO.Path;

namespace EvriNia.OtherRides
{
    public class FreeRideViewModel : PretrainingViewModelBase, IHandle<StartFreeRideMessage>, IHandle<OnExitMessage>
    {
        private readonly DialogService _dialogService;

        public FreeRideViewModel()
        {
            _dialogService = IoC.Get<DialogService>();
            // Free ride skips the pretraining check on load, and starting a ride runs only the
            // trainer check.
            PretrainingChecker.SkipCheckOnLoad = true;
        }

        private static FreeRideSettings Settings => FreeRideSettings.Default;

        public string VideoPath
        {
            get { return Settings.VideoPath; }
            set
            {
                Settings.VideoPath = value;
                NotifyOfPropertyChange(() => VideoPath);
                NotifyOfPropertyChange(() => VideoName);
                NotifyOfPropertyChange(() => HasVideo);
                // This call is not awaited, so VideoScreen is replaced only when the grab
                // finishes. A null path clears the preview because GetVideoScreen returns null for
                // it.
                LoadVideoScreen();
                Settings.SaveQuietly();
            }
        }

        public string VideoName
        {
            get
            {
                if (VideoPath != null)
                    return IOPath.GetFileNameWithoutExtension(VideoPath);
                return string.Empty;
            }
        }

        public bool HasVideo => VideoPath != null;

        private ImageSource _videoScreen;

        public ImageSource VideoScreen
        {
            get { return _videoScreen; }
            set
            {
                _videoScreen = value;
                NotifyOfPropertyChange(() => VideoScreen);
            }
        }

        private bool _videoScreenLoading = false;

        public bool VideoScreenLoading
        {
            get { return _videoScreenLoading; }
            set
            {
                if (_videoScreenLoading != value)
                {
                    _videoScreenLoading = value;
                    NotifyOfPropertyChange(() => VideoScreenLoading);
                }
            }
        }


        private async void LoadVideoScreen()
        {
            VideoScreen = await GetVideoScreen(VideoPath);
        }

        /// <summary>
        /// Returns null for a null path, on timeout (logged as an error) or on any other failure
        /// (logged as a warning and shown as a notification). The finally block resets
        /// VideoScreenLoading in every case.
        /// </summary>
        private async Task<ImageSource> GetVideoScreen(string path)
        {
            if (path == null)
                return null;

            VideoScreenLoading = true;
            try
            {
                return await VideoScreenGrabberUtils.GrabScreenWithDefaults(path);
            }
            catch (TimeoutException)
            {
                dravivioLogger.GetLogger(this).Error("VideoScreenGrabber timed out.");
            }
            catch (Exception exc)
            {
                dravivioLogger.GetLogger(this).Warn($"VideoScreenGrabber failed with: {exc.Message}");
                NotificationError(exc.Message);
            }
            finally
            {
                VideoScreenLoading = false;
            }
            return null;
        }

        protected override void DoLoad()
        {
            base.DoLoad();


            Settings.Reload();
            // File.Exists is false for null or empty paths, so a missing or stale path becomes
            // null here. That assignment also saves the settings and triggers its own preview
            // load.
            if (!File.Exists(Settings.VideoPath))
                VideoPath = null;

            LoadVideoScreen();

            if (_user.Subscription.IsFreeAccess)
                _messenger.PublishOnUIThread(NotificationMessage.Warn(Resources.SubscriptionFreeRideLimit, this, false));
        }

        public void CloseVideo()
        {
            VideoPath = null;
        }

        public void ChooseVideo()
        {
            string selected = _dialogService.OpenVideoDialog();
            // If the returned path is null or names no existing file, the current video is kept.
            if (File.Exists(selected))
                VideoPath = selected;
        }

        private void SettingsSave()
        {
            Settings.SaveQuietly();
        }
        public void Handle(StartFreeRideMessage message)
        {
            NotificationHide();

            // run trainer check
            if (!TrainerCheck.CheckTrainer())
                return;

            // This line is reached only when the trainer check passes, and it opens the training
            // window with the free ride training view and the menu view.
            TrainingWindow.CreateWindow(Resources.txtTrainingTitle, new Training.TrainingView(), new TrainingMenuView()).ShowWindow();
        }

        public void Handle(OnExitMessage message)
        {
            SettingsSave();
        }
    }
}
