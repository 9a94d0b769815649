/*
 * Tracks one route's video file on disk together with its download URL, three sizes and an
 * optional downloader that writes to the local path. Sizes start at Int64.MinValue so that the XML
 * serializer's setters can assign each one exactly once; the constructors fill them either from a
 * route overview or from a file that already exists. UpdateFromRouteOverview compares the size the
 * server now reports (expectedUpdateSize) with the size this record targets (expectedSize), and
 * then redownloads or raises VideoChanged. StartDownload creates a downloader whose failure,
 * progress and success callbacks update downloadedSize and realSize and raise the
 * VideoDownloadProgressChanged, VideoChanged and VideoDownloadFinished events.
 */
using System;
using System.Xml.Serialization;
using alroVel.Downloader;
using System.Reflection;
using System.IO;

namespace alroVel.Route.RouteVideo
{
	public class dravivioRouteVideo : dravivioEventRaiser
	{
		public delegate void dravivioRouteVideoAction(dravivioRouteVideo videoInfo);

		public event dravivioRouteVideoAction VideoDownloadFinished {
			add { _VideoDownloadFinished += value; }
			remove { _VideoDownloadFinished -= value; }
		}
		public event dravivioRouteVideoAction VideoDownloadProgressChanged {
			add { _VideoDownloadProgressChanged += value; }
			remove { _VideoDownloadProgressChanged -= value; }
		}
		public event dravivioRouteVideoAction VideoChanged {
			add { _VideoChanged += value; }
			remove { _VideoChanged -= value; }
		}
		/// <summary>
		/// Backing stores for the three public events; they are raised through CallEvent.
		/// </summary>
		private dravivioWeakEvent<dravivioRouteVideoAction> _VideoDownloadFinished;
		private dravivioWeakEvent<dravivioRouteVideoAction> _VideoDownloadProgressChanged;
		private dravivioWeakEvent<dravivioRouteVideoAction> _VideoChanged;


		/// <summary>
		/// MinValue means "not set yet": the setters of RouteID, ExpectedVideoSize,
		/// ExpectedVideoUpdateSize and RealVideoSize throw unless the field still holds it.
		/// realSize is the total reported by the downloader.
		/// </summary>
		private int routeID = Int32.MinValue;
		private long expectedSize = Int64.MinValue;
		private long realSize = Int64.MinValue;
		private long expectedUpdateSize = Int64.MinValue;

		private string videoURL;
		private long downloadedSize;
		private string localPath;

		private dravivioDownloader downloader;
		private String routeName;
		private bool _canceled;
		private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		/// <summary>
		/// Public parameterless constructor, which XmlSerializer needs in order to create
		/// instances.
		/// </summary>
		public dravivioRouteVideo()
		{
		}

		/// <summary>
		/// Create an instance of class using given route and overview info to populate m_ variables
		/// </summary>
		/// <param name="routeOverview"></param>
		/// <param name="routeFile"></param>
		public dravivioRouteVideo(dravivioRouteOverview routeOverview, bool isHd, bool isAR, FileInfo routeFile)
		{
			Preconditions.CheckArgumentNotNull(routeOverview, "routeOverview");

			this.routeID = routeOverview.ID;
			this.IsHd = isHd;
			this.IsAR = isAR;
			SetFromRouteOverview(routeOverview);

			// All three sizes equal the overview size, so UpdateRequired is false right after
			// construction.
			this.expectedSize = this.realSize = expectedUpdateSize;

			this.localPath = routeFile.FullName;
			// If a partial file already sits at routeFile, this resumes its download.
			RefreshDownloadStatus();
		}
		/// <summary>
		/// Create an instance of class using given route id
		/// </summary>
		/// <param name="routeID"></param>
		/// <param name="routeFile"></param>
		public dravivioRouteVideo(int routeID, bool isHd, bool isAR, FileInfo routeFile)
		{
			this.routeID = routeID;
			// Every size is taken from the file's length and the URL is null, so the file counts
			// as complete; an empty file still has realSize 0 and is not IsDownloaded.
			this.SetByFile(isHd, isAR, routeFile);
		}

		[XmlIgnore]
		public bool Canceled
		{
			get { return _canceled; }
			set { _canceled = value; }
		}
		public string RouteName
		{
			get { return routeName; }
			set { routeName = value; }
		}
		public bool IsHd { get; set; }
		public bool IsAR { get; set; }
		[XmlIgnore]
		public bool UpdateRequired
		{
			// True when the server's latest size differs from the size this record targets.
			get { return !(expectedSize == expectedUpdateSize); }
		}
		public string LocalFilePath
		{
			get { return localPath; }
			set
			{
				// Both constructors set the path, so a later assignment on such an instance
				// throws.
				if (localPath != null)
					throw new InvalidOperationException("LocalPath can set just one time by serializer !!!");

				localPath = value;
			}
		}

		/// <summary>
		/// Update instance of class using given route
		/// </summary>
		/// <param name="routeOverview"></param>
		public void UpdateFromRouteOverview(dravivioRouteOverview routeOverview)
		{
			Preconditions.CheckArgumentNotNull(routeOverview, "routeOverview");
			Preconditions.CheckArgument(routeID == routeOverview.ID, "ID has to be the same for update!");



			SetFromRouteOverview(routeOverview);

			// A stored size of 0 is replaced by the length of the existing file, or by the server
			// size when there is no file.
			if (expectedSize == 0)
			{
				FileInfo file = new FileInfo(localPath);
				if (file.Exists)
				{
					expectedSize = file.Length;
					downloadedSize = file.Length;
				}
				else
				{
					expectedSize = expectedUpdateSize;
					downloadedSize = 0;
				}
				CallEvent(_VideoChanged, this);
			}

			// While a downloader exists, a size change restarts the download from zero with the
			// new size.
			if (expectedUpdateSize != expectedSize && downloader != null)
			{
				expectedSize = expectedUpdateSize;
				Redownload();
			}

			// properly update before downloading
			if (!IsDownloaded && expectedSize != expectedUpdateSize) {
				expectedSize = expectedUpdateSize;
				CallEvent(_VideoChanged, this);
			}
			// A finished file with a different server size only triggers a notification;
			// expectedSize is left as it is, so UpdateRequired stays true.
			if (IsDownloaded && expectedSize != expectedUpdateSize) {
				CallEvent(_VideoChanged, this);
			}
		}

		public void UpdateByFile(bool isHd, bool isAR, FileInfo routeFile)
		{
			String filePath = routeFile.FullName;

			// Same path: nothing to do.
			if (filePath == LocalFilePath)
				return;

			FileInfo rf = new FileInfo(localPath);

			// Same file under a different spelling of the path; only the stored path is replaced.
			if (filePath == Path.GetFullPath(localPath))
			{
				localPath = filePath;
				return;
			}
			// An existing local file is kept; only when it is gone is the record rebound to the
			// file that was found.
			if (File.Exists(localPath))
				return;

			SetByFile(isHd, isAR, routeFile);

			return;
		}

		private void SetFromRouteOverview(dravivioRouteOverview routeOverview)
		{
			routeName = routeOverview.Name;
			// The overview picks the variant from IsHd and IsAR, so these must be set before this
			// call, as the constructor does.
			dravivioRouteVideoOverview video = routeOverview.CreateVideoOverview(IsHd, IsAR);
			videoURL = video.VideoURL;
			expectedUpdateSize = video.VideoSize;
		}

		private void SetByFile(bool isHd, bool isAR, FileInfo routeFile)
		{
			IsHd = isHd;
			IsAR = isAR;
			localPath = routeFile.FullName;
			videoURL = null;
			// Example: a 1000-byte file sets all four sizes to 1000, so IsDownloaded is true and
			// UpdateRequired is false.
			expectedSize = expectedUpdateSize = realSize = downloadedSize = routeFile.Length;
		}

		public void StartDownload()
		{
			// A paused downloader is resumed rather than recreated.
			if (downloader != null) {
				downloader.Resume();
				return;
			}

			// Nothing is missing when the downloaded size already equals the target.
			if (expectedSize == downloadedSize)
				return;

			// The download always targets the latest server size.
			expectedSize = expectedUpdateSize;
			_canceled = false;
			downloader = new dravivioDownloaderToFile(videoURL, this.localPath, expectedSize);
			downloader.DownloadFailed += downloader_DownloadFailed;
			downloader.DownloadStatusChanged += downloader_DownloadStatusChanged;
			downloader.DownloadSuccess += downloader_DownloadSuccess;
		}

		public static String GetArVideoUrl(String normalVideoUrl)
		{
			if (!String.IsNullOrEmpty(normalVideoUrl))
			{
				// The whole URL is lowercased. For example, "Videos/Route12.MP4" becomes
				// "videos/route12_ar.mp4".
				return normalVideoUrl.ToLower().Replace(".mp4", "_ar.mp4");
			}
			else
				return null;
		}

		public void DeleteVideo()
		{
			// While a downloader exists, the file is not deleted here and no finished event is
			// raised here.
			if (downloader != null)
			{
				downloader.CancelDownload();
			}
			else
			{
				DeleteVideoInner();
				CallEvent(_VideoDownloadFinished, this);
			}
		}
		public void Redownload()
		{
			// stop downloader
			if (downloader != null)
			{
				// Detaches the normal handlers so that cancelling does not delete the file or
				// raise finished; instead, a failure reported by the old downloader calls
				// Redownload again.
				downloader.DownloadFailed -= downloader_DownloadFailed;
				downloader.DownloadStatusChanged -= downloader_DownloadStatusChanged;
				downloader.DownloadSuccess -= downloader_DownloadSuccess;
				downloader.DownloadFailed += (d) => Redownload();
				downloader.CancelDownload();
				downloader = null;
			}

			// throw away
			DeleteVideoInner();
			CallEvent(_VideoChanged, this);
			// downloadedSize is now 0, so StartDownload builds a new downloader that starts from
			// the beginning.
			StartDownload();
		}
		private void DeleteVideoInner()
		{
			FileInfo file = new FileInfo(this.localPath);
			if (file.Exists)
			{
				try
				{
					file.Delete();

				}
				catch (Exception e)
				{
					log.Error("Cannot delete video file.", e);
				}
			}
			// Reset even when the delete failed.
			this.downloadedSize = 0;
		}

		public void RefreshDownloadStatus()
		{
			if (String.IsNullOrEmpty(localPath))
				return;

			FileInfo file = new FileInfo(localPath);
			if (!file.Exists)
				downloadedSize = 0;
			else
			{
				downloadedSize = file.Length;
			}

			// if something downloaded yet start dowload this piece....
			if (downloadedSize <= 0)
				return;

			// Example: realSize 5000 and a 2000-byte file resumes the download; while realSize is
			// still MinValue, the check fails and nothing starts.
			if (downloadedSize < RealVideoSize)
			{
				StartDownload();
			}
		}

		void downloader_DownloadSuccess(dravivioDownloader downloadTask)
		{
			// Reads the field, not the parameter; clearing the field afterwards makes
			// DownloadInProgress false and makes the next StartDownload build a new downloader.
			downloadedSize = downloader.CurrectSize;
			downloader = null;

			CallEvent(_VideoDownloadFinished, this);
		}
		void downloader_DownloadStatusChanged(dravivioDownloader downloadTask)
		{
			downloadedSize = downloadTask.CurrectSize;

			// Only a non-negative total that differs from the known one is adopted, and this
			// raises VideoChanged.
			if (downloadTask.TotalSize >= 0 && realSize != downloadTask.TotalSize)
			{
				realSize = downloadTask.TotalSize;
				CallEvent(_VideoChanged, this);
			}
			CallEvent(_VideoDownloadProgressChanged, this);
		}
		void downloader_DownloadFailed(dravivioDownloader downloadTask)
		{
			log.Warn(String.Format("Video download failed, route id: {0}, reason: ", routeID) + StringHelper.StrictExceptionToString(downloadTask.DownloadException));
			// The partial file is deleted, so a later start begins from zero.
			downloader = null;

			DeleteVideoInner();
			CallEvent(_VideoDownloadFinished, this);
		}

		[XmlIgnore]
		public dravivioDownloader Downloader
		{
			get { return downloader; }
		}
		[XmlIgnore]
		public bool DownloadInProgress
		{
			get { return (downloader != null && !downloader.IsPaused); }
		}
		[XmlIgnore]
		public long DownloadedSize
		{
			get
			{
				return downloadedSize;
			}
		}
		[XmlIgnore]
		public bool IsDownloaded
		{
			// A realSize of 0 or MinValue never counts as downloaded.
			get { return (downloadedSize >= realSize && realSize > 0); }
		}
		[XmlElement]
		public long ExpectedVideoSize
		{
			get { return expectedSize; }
			set
			{
				if (expectedSize != Int64.MinValue)
					throw new InvalidOperationException("Video size can set just one time by serializer !!!");

				expectedSize = value;
			}
		}

		#region ICVTVideoLoader Members

		public bool PauseDownload()
		{
			// The local copy keeps the null check and the call on the same instance even if a
			// callback clears the field.
			dravivioDownloader d = downloader;
			if (d == null)
				return false;

			d.Pause();
			return true;
		}

		public bool ResumeDownload()
		{
			dravivioDownloader d = downloader;
			if (d == null)
				return false;

			d.Resume();
			return true;
		}
		public bool CancelDownload()
		{
			// The flag is set before DeleteVideo so that handlers of the finished event can read
			// it.
			this._canceled = true;
			DeleteVideo();
			return true;
		}

		#endregion
		#region ICVTVideoDescriptor Members

		[XmlElement]
		public long ExpectedVideoUpdateSize
		{
			get
			{
				return expectedUpdateSize;
			}
			set
			{
				if (expectedUpdateSize != Int64.MinValue)
					throw new InvalidOperationException("Video size can set just one time by serializer !!!");

				expectedUpdateSize = value;
			}
		}

		[XmlElement]
		public long RealVideoSize
		{
			get
			{
				return realSize;
			}
			set
			{
				if (realSize != Int64.MinValue)
					throw new InvalidOperationException("Real size can set just one time by serializer !!!");

				realSize = value;
			}
		}

		[XmlElement]
		public int RouteID
		{
			get
			{
				return routeID;
			}
			set
			{
				if (routeID != Int32.MinValue)
					throw new InvalidOperationException("ID can set just one time by serializer !!!");

				routeID = value;
			}
		}
		[XmlElement]
		public String URL
		{
			get
			{
				return videoURL;
			}
			set
			{
				if (videoURL != null)
					throw new InvalidOperationException("VideoURL can set just one time by serializer !!!");

				videoURL = value;
			}
		}

		#endregion

		public override string ToString()
		{
			// Falls back to the numeric ID when there is no name.
			if (!String.IsNullOrEmpty(routeName))
				return routeName;

			return routeID.ToString();
		}
	}
}
