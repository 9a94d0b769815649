/*
 * Holds the video choices made before riding a route: whether to use video at all, streaming or a
 * downloaded local copy, and the HD and AR variants. It also manages downloading or replacing the
 * local file. CheckLocalVideo reads the video manager's state for the route and sets the local
 * flags and the downloader together through SetHasLocalVideo. It runs at construction, when
 * VideoSelected changes and when a download for this route finishes. On load, local routes grab a
 * preview frame from their video file, while other routes refresh the full route in the
 * background. Ride settings are saved on unload and on application exit.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using log4net;
using EvriNia.Controls;
using EvriNia.Controls.Video;
using EvriNia.Routes.Messages;
using EvriNia.Training;
using EvriNia.User;

namespace EvriNia.Routes.PreTraining
{
    public class PretrainingRouteViewModel : SubscribedViewModelBase,
        IHandle<VideoDownloadFinishedMessage>, IHandle<OnExitMessage>
    {
        private readonly dravivioRouteOverview _route;
        /// <summary>
        /// When true, AR use depends only on whether the route has an AR video, bypassing
        /// RouteService.ShouldUseARVideoForRoute.
        /// </summary>
        private readonly bool forceUseNewUI;
        private readonly dravivioRouteVideoManager _videoManager;
        private readonly RouteService _routeService;
        private readonly DialogService _dialogService;
        private bool _hasLocalVideo;
        private bool _localVideoUpdateRequired;
        private bool _videoSelected;
        private bool _useLocalVideo;
        private bool _realPartnerSelected;
        private VideoDownloaderViewModel _videoDownloader;
        private bool _useVideoHD;
        private System.Windows.Media.ImageSource _videoScreen;
        private bool _videoScreenLoading;

        /// <summary>
        /// HD is preselected when the route offers it, and video when the route has one;
        /// CheckLocalVideo runs last because it reads VideoSelected.
        /// </summary>
        public PretrainingRouteViewModel(TrainerCheckViewModel trainerCheck,
            dravivioRouteOverview route, bool forceUseNewUI = false)
        {
            TrainerCheck = trainerCheck;
            if (route == null)
            {
                throw new ArgumentNullException(nameof(route));
            }
            _route = route;
            this.forceUseNewUI = forceUseNewUI;
            _videoManager = IoC.Get<dravivioRouteVideoManager>();
            _routeService = IoC.Get<RouteService>();
            _dialogService = IoC.Get<DialogService>();

            _useVideoHD = route.HasVideoHd;
            _videoSelected = HasVideo;
            CheckLocalVideo();
        }

        public dravivioRouteOverview Route => _route;

        public TrainerCheckViewModel TrainerCheck { get; }

        public bool HasVideo => Route.HasVideo;

        /// <summary>
        /// The HD option is shown only for routes that have HD video and are not premium.
        /// </summary>
        public bool ShowVideoHD => Route.HasVideoHd && !Route.Premium;


        public bool VideoSelected
        {
            get => _videoSelected;
            set
            {
                if (_videoSelected == value)
                {
                    return;
                }
                _videoSelected = value;
                NotifyOfPropertyChange(nameof(VideoSelected));
                NotifyOfPropertyChange(nameof(ShowVideoTypePicker));
                // Toggling video re-reads local state; switching it off clears the local flags and
                // drops any downloader.
                CheckLocalVideo();
            }
        }

        public string VideoInformation => HasVideo ? Resources.txtVideoAvailable : Resources.txtVideoNotAvailable;

        public bool UseLocalVideo
        {
            get => _useLocalVideo;
            set
            {
                // Enabling is refused while there is no local copy, so UseLocalVideo can only be
                // true together with HasLocalVideo.
                if (UseLocalVideo == value)
                {
                    return;
                }
                if (value && !HasLocalVideo)
                {
                    return;
                }
                _useLocalVideo = value;
                NotifyOfPropertyChange(nameof(UseLocalVideo));
                NotifyOfPropertyChange(nameof(ShowMultiRideWarning));
            }
        }

        /// <summary>
        /// Private; only LocalVideoText is re-announced, since that text is what shows the change.
        /// </summary>
        private bool HasLocalVideo
        {
            get => _hasLocalVideo;
            set
            {
                if (_hasLocalVideo == value)
                {
                    return;
                }
                _hasLocalVideo = value;
                NotifyOfPropertyChange(nameof(LocalVideoText));
            }
        }

        public bool LocalVideoUpdateRequired
        {
            get => _localVideoUpdateRequired;
            set
            {
                _localVideoUpdateRequired = value;
                NotifyOfPropertyChange(nameof(LocalVideoUpdateRequired));
                NotifyOfPropertyChange(nameof(LocalVideoText));
            }
        }

        public bool RealPartnerSelected
        {
            get => _realPartnerSelected;
            set
            {
                _realPartnerSelected = value;
                NotifyOfPropertyChange(nameof(RealPartnerSelected));
                NotifyOfPropertyChange(nameof(ShowMultiRideWarning));
            }
        }

        /// <summary>
        /// Warns when a real partner rides with streamed video and multi-ride streaming is disabled
        /// in the ride settings.
        /// </summary>
        public bool ShowMultiRideWarning => RealPartnerSelected && !UseLocalVideo
                                            && !EvriNia.Properties.RideSettings.Default.EnableMultiRideStream;

        public string LocalVideoText
        {
            // Without a local copy, the text offers a download and gives the size of the variant
            // that would be fetched: with AR and HD chosen it uses VideoHdSizeAR, with neither it
            // uses VideoSize.
            get
            {
                if (!HasLocalVideo)
                {
                    long videoSize = 0;
                    if (UseARVideo())
                    {
                        videoSize = UseVideoHD ? _route.VideoHdSizeAR : _route.VideoSizeAR;
                    }
                    else
                    {
                        videoSize = UseVideoHD ? _route.VideoHdSize : _route.VideoSize;
                    }

                    var size = Helper.UnitHelper.ConvertByteToHuman(videoSize);
                    return $"{Resources.btnDownload} {size}";
                }

                var result = Resources.btnLocalVideo;
                if (LocalVideoUpdateRequired)
                {
                    // A local copy that needs an update gets the update text appended.
                    result += " " + Resources.btnLocalVideoUpdate;
                }
                return result;
            }
        }

        public bool UseVideoHD
        {
            get => _useVideoHD;

            set
            {
                if (_useVideoHD == value)
                {
                    return;
                }
                _useVideoHD = value;
                NotifyOfPropertyChange(nameof(UseVideoHD));
                NotifyOfPropertyChange(nameof(LocalVideoText));
            }
        }

        /// <summary>
        /// The video type picker is hidden while a downloader exists or when video is not selected.
        /// </summary>
        public bool ShowVideoTypePicker => _videoDownloader == null && _videoSelected;

        public VideoDownloaderViewModel VideoDownloader
        {
            get => _videoDownloader;
            set
            {
                if (_videoDownloader == value)
                {
                    return;
                }
                _videoDownloader = value;
                NotifyOfPropertyChange(nameof(VideoDownloader));
                NotifyOfPropertyChange(nameof(ShowVideoTypePicker));
            }
        }

        public VideoTypeSelection VideoTypeSelection
        {
            // Returns None when video is off; otherwise Selected plus Local and Hd as chosen, so a
            // selected local HD video gives Selected | Local | Hd.
            get
            {
                var result = VideoTypeSelection.None;
                if (!VideoSelected)
                {
                    return result;
                }
                result = VideoTypeSelection.Selected;
                if (_useLocalVideo)
                {
                    result |= VideoTypeSelection.Local;
                }
                if (_useVideoHD)
                {
                    result |= VideoTypeSelection.Hd;
                }
                return result;
            }
        }

        public System.Windows.Media.ImageSource VideoScreen
        {
            get => _videoScreen;
            set
            {
                _videoScreen = value;
                NotifyOfPropertyChange(nameof(VideoScreen));
            }
        }

        public bool VideoScreenLoading
        {
            get => _videoScreenLoading;
            set
            {
                _videoScreenLoading = value;
                NotifyOfPropertyChange(nameof(VideoScreenLoading));
            }
        }

        private static void RideSettingsSave()
        {
            EvriNia.Properties.RideSettings.Default.SaveQuietly();
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // Local routes only load a preview frame; other routes refresh the full route without
            // showing progress.
            if (Route.IsLocal)
            {
                LoadVideoScreen();
            }
            else
            {
                RefreshFullRoute();
            }
        }

        protected override void DoUnload()
        {
            // Saving on unload keeps the ride settings changed on this page.
            base.DoUnload();
            RideSettingsSave();
        }

        public void StartDownload()
        {
            // A download starts only when there is no local copy and no downloader yet; its
            // quality and AR variant follow the current choices.
            if (HasLocalVideo || VideoDownloader != null)
            {
                return;
            }
            VideoDownloader = new VideoDownloaderViewModel(Route, UseVideoHD, UseARVideo());
            VideoDownloader.Start();
        }

        public void UpdateVideo()
        {
            // With no video info, a fresh download starts right away.
            var video = _videoManager.GetVideoInfoForRoute(_route);
            if (video == null)
            {
                SetHasLocalVideo(false);
                StartDownload();
                return;
            }
            var isHd = video.IsHd;

            // When the route offers HD but both the file and the current choice are standard, the
            // user picks HD or Standard; dismissing the dialog gives an empty selection and
            // cancels the update.
            if (Route.HasVideoHd && !isHd && !UseVideoHD)
            {
                var possibilities = new String[] { "HD", "Standard" };
                var selection = _dialogService.ShowMessageDialog(possibilities,
                    Resources.DialogVideoUpdateHdAvailable, Resources.DialogVideoUpdateHdAvailableTitle);
                if (String.IsNullOrEmpty(selection))
                {
                    return;
                }
                // The quality is set before StartDownload so the new download uses it.
                UseVideoHD = selection == possibilities[0];
            }

            SetHasLocalVideo(false);
            // The old file is deleted before the new download starts; SetHasLocalVideo(false)
            // first clears the flags so StartDownload does not return early.
            video.DeleteVideo();
            StartDownload();
        }

        /// <summary>
        /// Returns true when the video is streamed or the local file matches the AR target. Returns
        /// false when the file is missing, a re-download was requested or the dialog gave any other
        /// result. Choosing the stream switches to streaming and returns true.
        /// </summary>
        public bool CheckDownloadedVideoCompatibility(bool targetAR)
        {
            if (!VideoTypeSelection.IsLocal())
            {
                //user selected stream version --> video is compatible
                return true;
            }
            var video = _videoManager.GetVideoInfoForRoute(_route);
            if (video == null || !video.IsDownloaded)
            {
                log.Error("Local video selected, but video not downloaded yet.");
                return false;
            }

            if (targetAR)
            { //AR version selected
                // A non-AR file still counts as compatible for an AR target when the route has no
                // AR video at all.
                if (video.IsAR || !_route.HasARVideo)
                { //downloaded version is AR version --> compatible
                  //or AR video not available
                    return true;
                }
            }
            else
            { //non AR version selected
                if (!video.IsAR)
                { //downloaded video is non AR version --> compatible
                    return true;
                }
            }

            var dialog = new VideoCompatibilityDialog(_dialogService, targetAR);
            var result = dialog.ShowDialog();
            switch (result)
            {
                case VideoCompatibilityDialog.VideoCompatibilityDialogResult.Redownload:
                    {
                        UpdateVideo();
                        // After a re-download request the file is not ready yet, so the ride
                        // cannot start with it.
                        return false;
                    }
                case VideoCompatibilityDialog.VideoCompatibilityDialogResult.UseStream:
                    {
                        UseLocalVideo = false;
                        return true;
                    }
            }

            return false;
        }

        private bool UseARVideo()
        {
            if (!forceUseNewUI)
            {
                return RouteService.ShouldUseARVideoForRoute(_route);
            }
            return _route.HasARVideo;
        }

        /// <summary>
        /// Async void with no result for this view model; the synchronization call refreshes the
        /// shared route object.
        /// </summary>
        private async void RefreshFullRoute()
        {
            var fullRoute = await _routeService.GetOrDownloadRouteWithoutProgress(Route.ID);
            if (fullRoute == null)
            {
                return;
            }
            //Refresh current dravivioRoute object.
            await _routeService.SynchronizeRouteWithoutProgress(fullRoute);
        }

        /// <summary>
        /// The downloader is cleared first, and HasLocalVideo is set before UseLocalVideo because
        /// that setter rejects true while no local copy is flagged.
        /// </summary>
        private void SetHasLocalVideo(bool hasLocalVideo, bool updateRequired = false)
        {
            VideoDownloader = null;
            HasLocalVideo = hasLocalVideo;
            UseLocalVideo = hasLocalVideo;
            LocalVideoUpdateRequired = updateRequired;
        }

        private void CheckLocalVideo()
        {
            // Local state only matters when the route has video, does not require streaming and
            // video is selected; every other case is treated as no local copy.
            if (HasVideo && !Route.VideoStreamRequired && VideoSelected)
            {
                // Local routes never count as having a downloaded copy.
                if (Route.IsLocal)
                {
                    SetHasLocalVideo(false);
                    return;
                }
                var video = _videoManager.GetVideoInfoForRoute(Route);
                if (video == null)
                {
                    SetHasLocalVideo(false);
                }
                else if (video.IsDownloaded)
                {
                    SetHasLocalVideo(true, video.UpdateRequired);
                    // Adopting the file's HD state keeps LocalVideoText and VideoTypeSelection in
                    // line with the file on disk.
                    UseVideoHD = video.IsHd;
                }
                else
                {
                    // Known but not fully downloaded video gets a downloader built from its
                    // existing info.
                    VideoDownloader = new VideoDownloaderViewModel(video);
                }
            }
            else
            {
                SetHasLocalVideo(false);
            }
        }

        private async void LoadVideoScreen()
        {
            if (!HasVideo)
            {
                VideoScreen = null;
                return;
            }
            // The route's video URL is read as a URI, and its LocalPath is the file passed to the
            // screen grabber.
            var path = new Uri(Route.VideoURL).LocalPath;
            VideoScreen = await GetVideoScreen(path);
        }

        /// <summary>
        /// VideoScreenLoading is true while grabbing and reset in finally. A timeout is only
        /// logged, while other failures are logged and shown as notifications; both cases return
        /// null.
        /// </summary>
        private async Task<System.Windows.Media.ImageSource> GetVideoScreen(string path)
        {
            if (path == null)
            {
                return null;
            }
            VideoScreenLoading = true;
            try
            {
                return await VideoScreenGrabberUtils.GrabScreenWithDefaults(path);
            }
            catch (TimeoutException)
            {
                dravivioLogger.GetLogger(this).Error("VideoScreenGrabber timed out.");
                return null;
            }
            catch (Exception ex)
            {
                dravivioLogger.GetLogger(this).Warn($"VideoScreenGrabber failed with: {ex.Message}");
                NotificationError(ex.Message);
                return null;
            }
            finally
            {
                VideoScreenLoading = false;
            }
        }

        public void Handle(VideoDownloadFinishedMessage message)
        {
            // Messages for other routes are ignored; a failed download still re-checks state
            // before showing the error.
            if (Route.ID != message.RouteID)
            {
                return;
            }
            CheckLocalVideo();
            if (message.Result == DownloadResult.Failed)
            {
                NotificationError(Resources.VideoDownloadFailed);
            }
        }

        public void Handle(OnExitMessage message)
        {
            // Ride settings are also saved when the application exits, not only on unload.
            RideSettingsSave();
        }

        /// <summary>
        /// One logger for the class, named after its declaring type.
        /// </summary>
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
    }
}
