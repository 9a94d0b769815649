/*
 * Keeps the list of route video records, filling it from persistent storage and from .mp4 files in
 * the save and default directories. It subscribes to each record's events, saves the list on
 * changes, re-raises them as VideoChanged, and drops records whose download ended without a file.
 * Videos of editor routes go in a separate list, and only for IDs the main list lacks.
 * BeginDownloadRoute creates a record with a new file path when none exists, then starts its
 * download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using alroVel.Api;
using alroVel.IO;
using alroVel.Route.OldModel;
using alroVel.Properties;
using alroVel.Synchronization;

namespace alroVel.Route.RouteVideo
{
	public abstract class dravivioRouteVideoManager : dravivioSynchronizationContainer
	{

		public event dravivioRouteVideo.dravivioRouteVideoAction VideoChanged
		{
			add { _VideoChanged += value; }
			remove { _VideoChanged -= value; }
		}
		public event dravivioRouteVideo.dravivioRouteVideoAction VideoAdded
		{
			add { _VideoAdded += value; }
			remove { _VideoAdded -= value; }
		}
		public event dravivioRouteVideo.dravivioRouteVideoAction VideoRemoved
		{
			add { _VideoRemoved += value; }
			remove { _VideoRemoved -= value; }
		}
		/// <summary>
		/// Backing stores for the manager's public events.
		/// </summary>
		private dravivioWeakEvent<dravivioRouteVideo.dravivioRouteVideoAction> _VideoChanged;
		private dravivioWeakEvent<dravivioRouteVideo.dravivioRouteVideoAction> _VideoAdded;
		private dravivioWeakEvent<dravivioRouteVideo.dravivioRouteVideoAction> _VideoRemoved;

		/// <summary>
		/// Must be assigned by a SetupContainer override, because the constructor calls
		/// LoadPersistantStorage on it right after SetupContainer.
		/// </summary>
		protected dravivioStorageManager<dravivioRouteVideo> videoStorage;
		protected dravivioRouteVideoList videos;
		private DirectoryInfo saveDirectory;
		private EditorRouteManager _editorManager;
		protected dravivioRouteVideoList _editorVideos;

		/// <summary>
		/// Directories that are scanned for video files.
		/// </summary>
		private dravivioCollectionNotificator<DirectoryInfo> loadDirectories = new dravivioCollectionNotificator<DirectoryInfo>();
		
		private const String HD_SUFFIX = "_hd";
		private const String AR_SUFFIX = "_ar";

		#region Properties
		
		public dravivioRoute[] EditorRoutes { get { return _editorManager.EditorRoutes; } }

		public DirectoryInfo[] LoadDirectories
		{
			get { return loadDirectories.ToArray(); }
		}

		public DirectoryInfo SaveDirectory
		{
			get { return saveDirectory; }
			set
			{
				// The comparison ignores case, so choosing the same directory again does not
				// rescan it.
				if (saveDirectory != null && value != null
					&& saveDirectory.FullName.ToLower() == value.FullName.ToLower())
					return;

				saveDirectory = value;
				if (saveDirectory != null)
				{
					Settings.Default.VideoSaveDirectory = saveDirectory.FullName;
					LoadDirectoryVideos(saveDirectory);
					ReloadEditorRoutes();
				}
				else
				{
					// Null selects the default directory and clears the setting, so
					// IsDefaultSaveDirectory becomes true; this branch does not scan.
					saveDirectory = GetDefaultVideoDirectory();
					Settings.Default.VideoSaveDirectory = null;
				}
				Settings.Default.SaveQuietly();
			}
		}

		public bool IsDefaultSaveDirectory
		{
			get
			{
				return String.IsNullOrEmpty(Settings.Default.VideoSaveDirectory);
			}
		}

		#endregion

		#region Construct/Destruct
		public dravivioRouteVideoManager()
		{
			videos = new dravivioRouteVideoList(null);
			_editorVideos = new dravivioRouteVideoList(null);
			_editorVideos.IsNotifying = false;
			loadDirectories.IsNotifying = false;
			// Must run before videoStorage is used on the next line.
			SetupContainer();

			videoStorage.LoadPersistantStorage(videos);

			// setup save directory

			if (string.IsNullOrEmpty(Settings.Default.VideoSaveDirectory))
			{
				SaveDirectory = null;
			}
			else
			{
				// Sets the field directly, skipping the setter's settings save and scan; the scan
				// happens in the loop below.
				saveDirectory = new DirectoryInfo(Settings.Default.VideoSaveDirectory);

				if (!saveDirectory.Exists)
				{
					try
					{
						saveDirectory.Create();
					}
					catch (Exception e)
					{
						dravivioLogger.GetLogger(this).Error("Cannot create SaveDirectory " + saveDirectory, e);
						SaveDirectory = null;
					}
				}
			}

			// If creating a custom directory failed, the setter switched to the default,
			// IsDefaultSaveDirectory is now true, and the default directory is not added twice.
			loadDirectories.Add(saveDirectory);
			if (!IsDefaultSaveDirectory)
				loadDirectories.Add(GetDefaultVideoDirectory());

			foreach (var dir in loadDirectories)
				LoadDirectoryVideos(dir);

			// Records loaded from storage or the scan are hooked up by hand, because the ItemAdded
			// handler is attached only after this loop.
			foreach (dravivioRouteVideo rv in videos)
				videos_ItemAdded(rv, null);

			videos.ItemAdded += new EventHandler(videos_ItemAdded);
			videos.ItemRemoved += new EventHandler(videos_ItemRemoved);

			// Created last; ReloadEditorRoutes locks on this instance.
			_editorManager = new EditorRouteManager();
			ReloadEditorRoutes();
		}

		void videos_ItemRemoved(object sender, EventArgs e)
		{
			dravivioRouteVideo rv = (dravivioRouteVideo)sender;
			// Each handler is removed by passing a new delegate for the same method that was added
			// in videos_ItemAdded.
			rv.VideoDownloadFinished -= new dravivioRouteVideo.dravivioRouteVideoAction(video_VideoDownloadFinished);
			rv.VideoDownloadProgressChanged -= new dravivioRouteVideo.dravivioRouteVideoAction(VideoItemAction);
			rv.VideoChanged -= new dravivioRouteVideo.dravivioRouteVideoAction(video_VideoChanged);

			CallEvent(_VideoRemoved, rv);
		}
		void videos_ItemAdded(object sender, EventArgs e)
		{
			dravivioRouteVideo rv = (dravivioRouteVideo)sender;
			rv.VideoDownloadFinished += new dravivioRouteVideo.dravivioRouteVideoAction(video_VideoDownloadFinished);
			rv.VideoDownloadProgressChanged += new dravivioRouteVideo.dravivioRouteVideoAction(VideoItemAction);
			rv.VideoChanged +=new dravivioRouteVideo.dravivioRouteVideoAction(video_VideoChanged);

			CallEvent(_VideoAdded, sender);
		}
		void video_VideoChanged(dravivioRouteVideo videoInfo)
		{
			// The save is skipped while a synchronization runs, because the synchronizer saves the
			// list when it finishes.
			if (!videos.SynchronizationRunning)
				videos.SaveWithoutSynchronization();
			CallEvent(_VideoChanged, videoInfo);
		}
		void video_VideoDownloadFinished(dravivioRouteVideo videoInfo)
		{
			// A record that is neither downloaded nor downloading (failed, cancelled or deleted)
			// is removed and the list is saved; any other finish counts as a change.
			if (!videoInfo.IsDownloaded && !videoInfo.DownloadInProgress)
			{
				videos.Remove(videoInfo);
				videos.SaveWithoutSynchronization();
			}
			else
			{
				CallEvent(_VideoChanged, videoInfo);
			}
		}

		void VideoItemAction(dravivioRouteVideo videoInfo)
		{
			CallEvent(_VideoChanged, videoInfo);
		}
		#endregion


		

		private void LoadDirectoryVideos(DirectoryInfo dir)
		{
			if (dir == null || !dir.Exists)
				return;

			foreach (FileInfo f in dir.GetFiles("*.mp4"))
			{
				string name = Path.GetFileNameWithoutExtension(f.Name);

				// skip files with extra suffixes (like 10_ar.mp4.123)
				if (name.Contains("."))
					continue;

				// The suffixes are cut from the end by length, and both are three characters:
				// "12_hd_ar" becomes "12_hd" and then "12".
				bool isHd = name.Contains(HD_SUFFIX);
				bool isAR = name.Contains(AR_SUFFIX);
				if (isHd)
					name = name.Substring(0, name.Length - HD_SUFFIX.Length);
				if (isAR)
					name = name.Substring(0, name.Length - AR_SUFFIX.Length);

				int routeID = 0;
				// Files whose remaining name is not an integer are skipped.
				if (!int.TryParse(name, out routeID))
					continue;

				// Matched by route ID only; for an existing record, UpdateByFile keeps its own
				// file if that file still exists.
				dravivioRouteVideo rv = videos.FirstOrDefault(rv1 => rv1.RouteID == routeID);
				if (rv == null)
				{
					rv = new dravivioRouteVideo(routeID, isHd, isAR, f);
					videos.Add(rv);
				}
				else
				{
					rv.UpdateByFile(isHd, isAR, f);
				}
			}
		}
		public static DirectoryInfo GetDefaultVideoDirectory()
		{
			return dravivioApplicationBackend.CreateDataSubdir("Video");
		}

		#region Access methods
		public dravivioRouteVideo GetVideoInfoForRoute(int routeID)
		{
			// The main list is searched first, then the editor list.
			var result = videos.FirstOrDefault(obj => obj.RouteID == routeID);
			if (result == null)
			{
				result = _editorVideos.FirstOrDefault(obj => obj.RouteID == routeID);
			}
			return result;
		}
		public dravivioRouteVideo GetVideoInfoForRoute(dravivioRouteOverview routeOverView)
		{
			return GetVideoInfoForRoute(routeOverView.ID);
		}

		public dravivioRoute GetEditorRoute(int id)
		{
			return this._editorManager.EditorRoutes.FirstOrDefault(r => r.Id == id);
		}
		#endregion

		public void ReloadEditorRoutes()
		{
			// The editor list was just cleared, so this lookup also skips repeated IDs among the
			// editor videos.
			lock (_editorManager)
			{
				_editorVideos.Clear();
				_editorManager.Reload();

				foreach (var rv in _editorManager.Videos)
				{
					if (GetVideoInfoForRoute(rv.RouteID) == null)
						_editorVideos.Add(rv);
				}
			}
		}

		private FileInfo GetNewLocalVideoFileForRoute(int routeID, bool isHd, bool isAr)
		{
			String hdSuffix = isHd ? HD_SUFFIX : "";
			String arSuffix = isAr ? AR_SUFFIX : "";
			// For example, route 12 in HD and AR gives "12_hd_ar.mp4", which LoadDirectoryVideos
			// parses back to 12.
			return saveDirectory.CreateFileInfo(String.Format("{0}{1}{2}.mp4", routeID, hdSuffix, arSuffix));
		}

		protected virtual void SetupContainer()
		{
		}

		/// <summary>
		/// Begins dravivioDownloader for specified route. Does all the logic needed
		/// </summary>
		/// <param name="routeOverView"></param>
		public dravivioRouteVideo BeginDownloadRoute(dravivioRouteOverview routeOverView, bool isHd, bool isAr)
		{
			// check if video present for route
			if (!routeOverView.HasVideoType(isHd, isAr))
				return null;

			// Looked up by ID only, so an existing record is reused whatever its HD and AR flags.
			dravivioRouteVideo videoInfo = GetVideoInfoForRoute(routeOverView);
			if (videoInfo == null)
			{
				videoInfo = new dravivioRouteVideo(routeOverView, isHd, isAr, GetNewLocalVideoFileForRoute(routeOverView.ID, isHd, isAr));
				videos.Add(videoInfo);
				// Saved at once so the new record is persisted before the download runs.
				videos.SaveWithoutSynchronization();
			}
			videoInfo.StartDownload();
			return videoInfo;
		}

		public dravivioRouteVideo[] Videos { get { return videos.ToArray(); } }
		/// <summary>
		/// Main list first, then the editor videos.
		/// </summary>
		public dravivioRouteVideo[] AllVideos { get { return videos.ToArray().Concat(_editorVideos.ToArray()).ToArray(); } }

		
		public override void Save()
		{
			videos.SaveWithoutSynchronization();
			base.Save();
		}

		public override dravivioISynchronizable[] SubSyncObjects
		{
			get
			{
				// Only the main list is synchronized; the editor videos are not.
				return new dravivioISynchronizable[] { videos };
			}
		}
	}
}
