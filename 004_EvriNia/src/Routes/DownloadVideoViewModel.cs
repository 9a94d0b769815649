/*
 * View model for downloading one route video, exposing sizes in GB, a percentage, and start,
 * pause, cancel and redownload commands. The work goes through a holder: StaticVideoHolder wraps a
 * video object that already exists, while DynamicVideoHolder starts from a route and may have no
 * video until Start asks the video manager to begin a download. The video's progress and finish
 * events are bound on load or when Start first creates the video, and unbound on unload. Each
 * event calls Refresh, and a finished download is announced as a VideoDownloadFinishedMessage.
 */
#region Using

using System;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using EvriNia.Helper;
using EvriNia.Routes.Messages;

#endregion

namespace EvriNia.Routes
{
	public class VideoDownloaderViewModel : SubscribedViewModelBase
	{
		#region Inner Classes

		/// <summary>
		/// Common surface of both holders. The base Start resumes an existing video and returns
		/// false, meaning no new video was created and no events need binding.
		/// </summary>
		private abstract class VideoHolderBase
		{
			public abstract dravivioRouteVideo Video { get; }

			public abstract bool HasVideo { get; }

			public abstract long TotalSize { get; }

			public abstract bool DownloadInProgress { get; }

			public abstract long DownloadedSize { get; }

			public virtual bool Start()
			{
				Video.StartDownload();
				return false;
			}

			public void Redownload()
			{
				Video.Redownload();
			}

			public void Pause()
			{
				Video.PauseDownload();
			}

			public void Cancel()
			{
				Video.CancelDownload();
			}
		}

		private class StaticVideoHolder : VideoHolderBase
		{
			#region Construction & Destruction

			/// <summary>
			/// Rejecting null here is what lets HasVideo return true unconditionally.
			/// </summary>
			public StaticVideoHolder(dravivioRouteVideo video)
			{
				if (video == null)
				{
					throw new ArgumentNullException("video");
				}
				_video = video;
			}

			#endregion

			#region Properties

			public override dravivioRouteVideo Video
			{
				get { return _video; }
			}

			public override bool HasVideo
			{
				get { return true; }
			}

			public override long TotalSize
			{
				get { return _video.RealVideoSize; }
			}

			public override bool DownloadInProgress
			{
				get { return _video.DownloadInProgress; }
			}

			public override long DownloadedSize
			{
				get { return _video.DownloadedSize; }
			}

			#endregion

			#region Fields

			private readonly dravivioRouteVideo _video;

			#endregion
		}

		private class DynamicVideoHolder : VideoHolderBase
		{
			#region Construction & Destruction

			/// <summary>
			/// The video overview fixes size, HD and AR for this route; _video is whatever the
			/// manager already has for the route and may be null.
			/// </summary>
			public DynamicVideoHolder(dravivioRouteOverview route, bool isHd, bool isAr)
			{
				Preconditions.CheckArgumentNotNull(route, "route");

				_route = route;
				_routeVideo = route.CreateVideoOverview(isHd, isAr);
				_manager = IoC.Get<dravivioRouteVideoManager>();
				_video = _manager.GetVideoInfoForRoute(_route);
			}

			#endregion

			/// <summary>
			/// With no video yet, the manager begins a new download, and true is returned when it
			/// produced one so the view model binds events to it; otherwise the existing video is
			/// resumed through the base.
			/// </summary>
			public override bool Start()
			{
				if (_video == null)
				{
					_video = _manager.BeginDownloadRoute(_route, _routeVideo.IsHd, _routeVideo.IsAR);
					return _video != null;
				}
				else
				{
					return base.Start();
				}
			}

			#region Properties

			/// <summary>
			/// Throws while no video exists; callers check HasVideo first.
			/// </summary>
			public override dravivioRouteVideo Video
			{
				get
				{
					if (_video == null)
					{
						throw new NullReferenceException("_video");
					}
					return _video;
				}
			}

			public override bool HasVideo
			{
				get { return _video != null; }
			}

			/// <summary>
			/// Taken from the overview, so the size is known before any download exists.
			/// </summary>
			public override long TotalSize
			{
				get { return _routeVideo.VideoSize; }
			}

			public override bool DownloadInProgress
			{
				get
				{
					// The field is read once into a local so the null check and the use see the
					// same object.
					var video = _video;
					return video != null && video.DownloadInProgress;
				}
			}

			public override long DownloadedSize
			{
				get
				{
					var video = _video;
					return video != null ? video.DownloadedSize : 0;
				}
			}

			#endregion

			#region Fields

			private readonly dravivioRouteOverview _route;
			private readonly dravivioRouteVideoOverview _routeVideo;
			private readonly dravivioRouteVideoManager _manager;
			private dravivioRouteVideo _video;

			#endregion
		}

		#endregion

		#region Construction & Destruction

		public VideoDownloaderViewModel(dravivioRouteOverview route, bool isHd, bool isAR)
		{
			_holder = new DynamicVideoHolder(route, isHd, isAR);
		}

		public VideoDownloaderViewModel(dravivioRouteVideo video)
		{
			_holder = new StaticVideoHolder(video);
		}

		#endregion

		#region Properties

		public float TotalSizeInGB
		{
			get { return UnitHelper.ConvertByteToGb(_holder.TotalSize); }
		}

		public bool DownloadInProgress
		{
			get { return _holder.DownloadInProgress; }
		}

		/// <summary>
		/// Percentage of DownloadedSize over TotalSize, e.g. 250 of 1000 bytes gives 25. The
		/// division is done in doubles, so a TotalSize of 0 gives NaN or infinity instead of
		/// throwing.
		/// </summary>
		public float DownloadProgress
		{
			get { return Convert.ToSingle((double)_holder.DownloadedSize / (double)_holder.TotalSize * 100.0); }
		}

		public float DownloadedSizeInGB
		{
			get { return UnitHelper.ConvertByteToGb(_holder.DownloadedSize); }
		}

		#endregion

		private void video_ProgressChanged(dravivioRouteVideo video)
		{
			Refresh();
		}

		/// <summary>
		/// The outcome is Completed if the video is downloaded, else Canceled if it was canceled,
		/// else Failed; it is published on the UI thread with the route id.
		/// </summary>
		private void video_DownloadFinished(dravivioRouteVideo video)
		{
			Refresh();
			var result = DownloadResult.Failed;
			if (video.IsDownloaded)
			{
				result = DownloadResult.Completed;
			}
			else if (video.Canceled)
			{
				result = DownloadResult.Canceled;
			}
			_messenger.PublishOnUIThread(new VideoDownloadFinishedMessage(video.RouteID, result));
		}

		private void BindEvents(dravivioRouteVideo video)
		{
			video.VideoDownloadProgressChanged += video_ProgressChanged;
			video.VideoDownloadFinished += video_DownloadFinished;
		}

		private void UnbindEvents(dravivioRouteVideo video)
		{
			video.VideoDownloadProgressChanged -= video_ProgressChanged;
			video.VideoDownloadFinished -= video_DownloadFinished;
		}

		/// <summary>
		/// Binds only if a video already exists; a video created later by Start is bound there.
		/// </summary>
		protected override void DoLoad()
		{
			base.DoLoad();

			if (_holder.HasVideo)
			{
				BindEvents(_holder.Video);
			}
			Refresh();
		}

		protected override void DoUnload()
		{
			if (_holder.HasVideo)
			{
				UnbindEvents(_holder.Video);
			}
			base.DoUnload();
		}

		#region Public Methodes

		/// <summary>
		/// Events are bound only when Start created a new video; an existing one was already bound
		/// in DoLoad if the view model was loaded.
		/// </summary>
		public void Start()
		{
			var adding = _holder.Start();
			if (adding)
			{
				BindEvents(_holder.Video);
			}
			Refresh();
		}

		public void Pause()
		{
			if (_holder.HasVideo)
			{
				_holder.Pause();
				Refresh();
			}
		}

		public void Cancel()
		{
			if (_holder.HasVideo)
			{
				_holder.Cancel();
				Refresh();
			}
		}

		/// <summary>
		/// Without a video there is nothing to redownload, so it falls back to Start.
		/// </summary>
		public void Redownload()
		{
			if (_holder.HasVideo)
			{
				_holder.Redownload();
				Refresh();
			}
			else
			{
				Start();
			}
		}

		#endregion

		#region Fields

		private readonly VideoHolderBase _holder;

		#endregion
	}
}
