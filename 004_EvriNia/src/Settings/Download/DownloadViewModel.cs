/*
 * Backs a download settings page that lists stored route videos and their total size. Load copies
 * the manager's save directory, wraps each manager video in a VideoViewModel, sums their sizes and
 * subscribes to the manager's add and remove events. Unload detaches those handlers and disposes
 * the wrappers, so the two calls are meant to be paired. Directory changes go through the manager,
 * and a dialog reports a change while videos are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using Caliburn.Micro;

using EvriNia.Controls;
using EvriNia.Helper;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;

namespace EvriNia.Settings.Download
{
	public class DownloadViewModel : PropertyChangedBase
	{
		private DirectoryInfo _saveDirectory;
		private float _totalVideoSize;
		private bool _isDefaultSaveDirectory;
		private readonly dravivioRouteVideoManager _videoManager;
		private readonly dravivioRouteManager _routeManager;
		private readonly DialogService _dialogService;
		private ObservableCollection<VideoViewModel> _videos = new ObservableCollection<VideoViewModel>();

		public DownloadViewModel(dravivioRouteVideoManager videoManager, DialogService dialogService)
		{
			_routeManager = IoC.Get<dravivioRouteManager>();
			_videoManager = videoManager;
			_dialogService = dialogService;
		}

		public bool IsDefaultSaveDirectory
		{
			get { return _videoManager.IsDefaultSaveDirectory; }
		}

		public DirectoryInfo SaveDirectory
		{
			get { return _saveDirectory; }
			private set 		
			{
				DirectoryInfo oldDirectory = _saveDirectory;
				_videoManager.SaveDirectory = value;
				// Reads the directory back from the manager rather than keeping value, so after
				// DefaultStorage passes null the property holds whatever the manager reports.
				_saveDirectory = _videoManager.SaveDirectory;
				this.NotifyOfPropertyChange("SaveDirectory");
				this.NotifyOfPropertyChange("IsDefaultSaveDirectory");

				// The notice follows only a real change: the first assignment, or a FullName
				// different from before. Picking the same folder again stays silent.
				if (oldDirectory == null || oldDirectory.FullName != _saveDirectory.FullName)
				{
					this.SaveDirectoryChanged();
				}
			}
		}

		public float TotalVideoSize
		{
			get { return _totalVideoSize; }
			set { _totalVideoSize = value; this.NotifyOfPropertyChange("TotalVideoSize"); }
		}

		public ObservableCollection<VideoViewModel> Videos
		{
			get { return _videos; }
		}

		#region Manage Page Load/Unload

		public void Load()
		{
			_isDefaultSaveDirectory = _videoManager.IsDefaultSaveDirectory;
			_saveDirectory = _videoManager.SaveDirectory;
			// Refresh raises notifications for every property, so bindings see the directory
			// written straight into the field without the setter running SaveDirectoryChanged.
			this.Refresh();
			this.LoadVideos();

			// Subscribing after LoadVideos means the list starts from the manager's current set,
			// and later changes arrive only as events.
			_videoManager.VideoAdded += this.VideoManager_VideoAdded;
			_videoManager.VideoRemoved += this.VideoManager_VideoRemoved;
		}

		public void Unload()
		{
			// Handlers are detached before the wrappers are disposed and cleared, so no event
			// changes the list during teardown.
			_videoManager.VideoAdded -= this.VideoManager_VideoAdded;
			_videoManager.VideoRemoved -= this.VideoManager_VideoRemoved;
			this.UnloadVideos();
		}

		#endregion

		#region Commands

		public void ChooseStorage()
		{
			// A null result leaves the directory unchanged.
			var directoryPath = _dialogService.OpenFolderDialog(this.SaveDirectory.FullName);
			if (directoryPath == null)
				return;

			var directory = new DirectoryInfo(directoryPath);
			this.SaveDirectory = directory;
		}

		public void DefaultStorage()
		{
			this.SaveDirectory = null;
		}

		public void DeleteVideo(VideoViewModel videoVM)
		{
			videoVM.Video.DeleteVideo();
		}

		public void UpdateVideo(VideoViewModel videoModel)
		{
			videoModel.Redownload();
		}

		#endregion

		#region Videos Management

		private void LoadVideos()
		{
			_videos.Clear();
			foreach (var video in _videoManager.Videos)
			{
				_videos.Add(new VideoViewModel(video));
			}
			this.RefreshTotalVideoSize();
		}

		private void UnloadVideos()
		{
			foreach (var videoVM in _videos)
			{
				videoVM.Dispose();
			}
			_videos.Clear();
		}

		private void VideoManager_VideoRemoved(dravivioRouteVideo videoInfo)
		{
			var videoVM = this.GetVideoViewModel(videoInfo);
			if (videoVM != null)
			{
				videoVM.Dispose();
				_videos.Remove(videoVM);
			}
			// The total is recomputed from the manager's list, not from _videos, so it is
			// refreshed even when no wrapper matched.
			this.RefreshTotalVideoSize();
		}

		private void VideoManager_VideoAdded(dravivioRouteVideo videoInfo)
		{
			_videos.Add(new VideoViewModel(videoInfo));
			this.RefreshTotalVideoSize();
		}

		private VideoViewModel GetVideoViewModel(dravivioRouteVideo videoInfo)
		{
			// Returns null when no wrapper holds this video, which the removal handler checks for.
			return _videos.FirstOrDefault(v => v.Video == videoInfo);
		}

		private void RefreshTotalVideoSize()
		{
			long totalSize = 0;
			foreach (var videoInfo in _videoManager.Videos)
			{
				totalSize += videoInfo.DownloadedSize;
			}

			float totalSizeGb = totalSize.ConvertByteToGb();
			// Rounds up to one decimal place: 1.23 GB becomes ceil(12.3) / 10 = 1.3, and 0 bytes
			// stays 0.
			this.TotalVideoSize = (float)(Math.Ceiling(totalSizeGb * 10f) / 10.0);
		}

		#endregion

		private void SaveDirectoryChanged()
		{
			// The notice is skipped while the list is empty.
			if (_videos.Count <= 0)
				return;

			_dialogService.ShowOkDialog(Resources.txtStorageChanged, Resources.txtRoutesStorage);
		}
	}
}
