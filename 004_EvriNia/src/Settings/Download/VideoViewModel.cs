/*
 * Wraps one route video for a download list. A video that is already downloaded shows its size in
 * readable units, and any other video gets a downloader view model at once. The instance
 * subscribes to the event aggregator when constructed and reacts only to download-finished
 * messages for its own route. On completion it drops the downloader, and on failure it publishes
 * an error notification. Dispose drops the downloader and unsubscribes.
 */
using Caliburn.Micro;
using alroVel.Route.RouteVideo;
using System;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Routes;
using EvriNia.Routes.Messages;

namespace EvriNia.Settings.Download
{
    public class VideoViewModel : PropertyChangedBase, IDisposable, IHandle<VideoDownloadFinishedMessage>
    {
        private readonly dravivioRouteVideo _video;
        private readonly IEventAggregator _messenger;
        private VideoDownloaderViewModel _downloader;
        private string _downloadedSizeHuman;

        public VideoViewModel(dravivioRouteVideo video)
        {
            if (video == null)
            {
                throw new ArgumentNullException(nameof(video));
            }

            _video = video;
            _messenger = IoC.Get<IEventAggregator>();
            _messenger.Subscribe(this);

            if (_video.IsDownloaded)
            {
                _downloadedSizeHuman = UnitHelper.ConvertByteToHuman(_video.DownloadedSize);
            }
            else
            {
                _downloader = new VideoDownloaderViewModel(_video);
            }
        }      

        public dravivioRouteVideo Video => _video;

        public string RouteName => _video.RouteName;

        /// <summary>
        /// True only while no downloader exists, so a download that is running or pending hides the
        /// update prompt.
        /// </summary>
        public bool UpdateRequired => _downloader == null && _video.UpdateRequired;

        public VideoDownloaderViewModel Downloader
        {
            get
            {
                return _downloader;
            }
            // Also notifies IsDownloaderVisible and UpdateRequired, because both are derived from
            // the downloader field.
            private set
            {
                if (_downloader != value)
                {
                    _downloader = value;
                    NotifyOfPropertyChange(nameof(Downloader));
                    NotifyOfPropertyChange(nameof(IsDownloaderVisible));
                    NotifyOfPropertyChange(nameof(UpdateRequired));
                }
            }
        }

        public bool IsDownloaderVisible => _downloader != null;

        public string DownloadedSizeHuman
        {
            get
            {
                return _downloadedSizeHuman;
            }
            private set
            {
                if (_downloadedSizeHuman != value)
                {
                    _downloadedSizeHuman = value;
                    NotifyOfPropertyChange(nameof(DownloadedSizeHuman));
                }
            }
        }

        public void Redownload()
        {
            // Creates a downloader through the property so the view is notified, or reuses the
            // existing one.
            if (_downloader == null)
            {
                Downloader = new VideoDownloaderViewModel(_video);
            }

            _downloader.Redownload();
        }

        public void Dispose()
        {
            Downloader = null;
            _messenger.Unsubscribe(this);
        }

        public void Handle(VideoDownloadFinishedMessage message)
        {
            // The aggregator delivers every finish message to every subscriber, so messages for
            // other routes are ignored here.
            if (_video.RouteID != message.RouteID)
            {
                return;
            }

            switch (message.Result)
            {
                case DownloadResult.Completed:
                    // Dropping the downloader hides it and re-enables UpdateRequired, and the size
                    // text is recomputed from the new download.
                    Downloader = null;
                    DownloadedSizeHuman = UnitHelper.ConvertByteToHuman(_video.DownloadedSize);
                    this.Refresh();
                    break;
                case DownloadResult.Failed:
                    _messenger.PublishOnUIThread(NotificationMessage.Error(Routes.Resources.VideoDownloadFailed, this));
                    this.Refresh();
                    break;
                case DownloadResult.Canceled:
                    this.Refresh();
                    break;
                default:
                    // Any result outside these three cases throws, with the value named in the
                    // message.
                    throw new NotImplementedException(message.Result.ToString());
            }
        }
    }
}
