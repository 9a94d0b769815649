/*
 * Backs the route detail card. On construction it fetches or downloads the full route,
 * synchronizes it and publishes the top records, route record and user record. On load and after
 * any video download finishes, it compares the local video info with the route and decides among
 * three states: offering a download, showing an in-progress downloader, or flagging that an update
 * is required. Favourite changes, starting a training and opening the web page are sent out as
 * messenger messages or helper calls.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Routes.Messages;
using System.Windows;
using EvriNia.Helper;
using alroVel.Route.RouteVideo;
using alroVel.Route.SplitResult;
using alroVel.User;

namespace EvriNia.Routes
{
    public class RouteDetailViewModel : SubscribedViewModelBase, IHandle<VideoDownloadFinishedMessage>
    {
        private readonly dravivioRouteManager _routeManager;
        private readonly dravivioRouteVideoManager _videoManager;
        private readonly dravivioRouteOverview _route;
        private readonly dravivioUser _loggedUser;
        private readonly RouteService _routeService;
        /// <summary>
        /// Maximum number of route records displayed, validated non-negative in the constructor.
        /// </summary>
        private readonly int _recordCount;
        private dravivioUserSplitResult[] _routeRecords;
        private TimeSpan _routeRecord;
        private TimeSpan _userRecord;
        /// <summary>
        /// Becomes true only after records are displayed; it stays false if the route cannot be
        /// obtained.
        /// </summary>
        private bool _contentLoaded;
        /// <summary>
        /// True only when no local video info exists for the route.
        /// </summary>
        private bool _canStartDownloadVideo;
        private bool _videoUpdateRequired;
        private VideoDownloaderViewModel _downloader;

        public dravivioRouteOverview Route { get { return _route; } }
        public dravivioUser LoggedUser { get { return _loggedUser; } }
        public int RecordCount { get { return _recordCount; } }

        public dravivioUserSplitResult[] RouteRecords
        {
            get { return _routeRecords; }
            set
            {
                if (_routeRecords != value)
                {
                    _routeRecords = value;
                    NotifyOfPropertyChange(() => RouteRecords);
                }
            }
        }

        public TimeSpan RouteRecord
        {
            get { return _routeRecord; }
            set
            {
                if (_routeRecord != value)
                {
                    _routeRecord = value;
                    NotifyOfPropertyChange(() => RouteRecord);
                }
            }
        }

        public TimeSpan UserRecord
        {
            get { return _userRecord; }
            set
            {
                if (_userRecord != value)
                {
                    _userRecord = value;
                    NotifyOfPropertyChange(() => UserRecord);
                }
            }
        }

        public bool ContentLoaded
        {
            get { return _contentLoaded; }
            set
            {
                if (_contentLoaded != value)
                {
                    _contentLoaded = value;
                    NotifyOfPropertyChange(() => ContentLoaded);
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this notifies even when the value is unchanged.
        /// </summary>
        public bool VideoUpdateRequired
        {
            get { return _videoUpdateRequired; }
            set
            {
                _videoUpdateRequired = value;
                NotifyOfPropertyChange(() => VideoUpdateRequired);
            }
        }

        public string Flag
        {
            // For example, CountryCode CZ gives /Resources/Images/Flags/CZ.png.
            get { return string.Format("/Resources/Images/Flags/{0}.png", _route.CountryCode); }
        }

        public bool CanStartDownloadVideo
        {
            get { return _canStartDownloadVideo; }
            private set
            {
                if (_canStartDownloadVideo != value)
                {
                    _canStartDownloadVideo = value;
                    NotifyOfPropertyChange(() => CanStartDownloadVideo);
                }
            }
        }

        public VideoDownloaderViewModel Downloader
        {
            get { return _downloader; }
            private set
            {
                if (_downloader != value)
                {
                    _downloader = value;
                    NotifyOfPropertyChange(() => Downloader);
                }
            }
        }

        public RouteDetailViewModel(dravivioRouteOverview route, int recordCount)
        {
            Preconditions.CheckArgumentNotNull(route, "route");
            Preconditions.CheckArgument(recordCount >= 0, "recordCount");

            _routeManager = IoC.Get<dravivioRouteManager>();
            _videoManager = IoC.Get<dravivioRouteVideoManager>();
            _loggedUser = IoC.Get<dravivioUsersManager>().LoggedUser;
            _routeService = IoC.Get<RouteService>();
            _route = route;
            _recordCount = recordCount;

            // LoadRecords is async void, so the constructor returns before records arrive and
            // ContentLoaded flips later.
            LoadRecords();
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // If this route already has video, check the local video info
            if (_route.HasVideo && !_route.VideoStreamRequired)
            {
                CheckLocalVideo();
            }
        }

        private void DisplayRecords(dravivioRoute route)
        {
            // Take caps the list. With recordCount 3 and 10 records, the first 3 are shown; with 2
            // records, both are.
            RouteRecords = route.Records.Take(_recordCount).ToArray();
            RouteRecord = route.OverallRecordTime;
            UserRecord = route.UserRecordTime;
            ContentLoaded = true;
        }

        public async void AddToFavourites()
        { 
            await FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add); 
        }

        public async void RemoveFromFavourites()
        { 
            await FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Remove); 
        }

        private async Task FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType type)
        {
            // Only a successful operation refreshes the Route binding and tells route lists to
            // reload.
            if (await _routeManager.FavouriteOperation(type, Route))
            {
                NotifyOfPropertyChange(() => Route);
                _messenger.PublishOnUIThread(new RefreshRoutesMessage());
            }
        }

        public void ViewMore()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForRouteDetail(LoggedUser.UserName, Route.ID));
        }

        /// <summary>
        /// Async void with no catch; if the route is null, it returns silently and the card keeps
        /// ContentLoaded false.
        /// </summary>
        private async void LoadRecords()
        {
            var route = await _routeService.GetOrDownloadRouteWithoutProgress(_route.ID);
            if (route == null)
                return;

            await _routeService.SynchronizeRouteWithoutProgress(route);
            DisplayRecords(route);
        }        
        public void Start()
        {
            // Navigation is published before the close message, so the pretraining screen is
            // requested while the card still exists.
            _messenger.PublishOnUIThread(new MainNavigateMessage(new PreTraining.PretrainingView(_route)));
            _messenger.PublishOnUIThread(new CloseDetailMessage());
        }

        public void StartDownloadVideo()
        {
            Downloader = new VideoDownloaderViewModel(
                _route,
                _route.HasVideoHd,
                RouteService.ShouldUseARVideoForRoute(_route));
            Downloader.Start();

            // Disables the download action once a downloader is running, so a second click cannot
            // start another.
            CanStartDownloadVideo = false;
        }

        public void UpdateVideo()
        {
            var video = IoC.Get<dravivioRouteVideoManager>().GetVideoInfoForRoute(Route);
            // Cleared before the branch, so the update prompt disappears on either path.
            VideoUpdateRequired = false;

            // The video isn't downloaded, download it
            if (video == null)
            {
                StartDownloadVideo();
                return;
            }

            Downloader = new VideoDownloaderViewModel(video);
            Downloader.Redownload();
        }

        public void Handle(VideoDownloadFinishedMessage message)
        {
            // Some other video downloaded
            if (Route.ID != message.RouteID)
                return;

            // Check video info
            CheckLocalVideo();

            if (message.Result == DownloadResult.Failed)
                NotificationError(Resources.VideoDownloadFailed);
        }

        private void CheckLocalVideo()
        {
            var localInfo = _videoManager.GetVideoInfoForRoute(_route);

            CanStartDownloadVideo = localInfo == null;

            // When info is null, CanStartDownloadVideo is true and the && stops before
            // localInfo.IsDownloaded is read. The Downloader is replaced only when "undownloaded
            // info exists" disagrees with "a downloader exists". An existing downloader for an
            // unfinished video is therefore kept, and a finished or missing video clears it.
            if ((!CanStartDownloadVideo && !localInfo.IsDownloaded) != (Downloader != null))
            {
                Downloader = !CanStartDownloadVideo && !localInfo.IsDownloaded
                    ? new VideoDownloaderViewModel(localInfo) : null;
            }

            // An update is flagged only when nothing is downloading and existing local info
            // reports UpdateRequired.
            VideoUpdateRequired = Downloader == null 
                && localInfo != null
                && localInfo.UpdateRequired;
        }
    }
}
