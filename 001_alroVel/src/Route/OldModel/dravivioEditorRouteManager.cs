/*
 * Scans the editor folder, where each subfolder may hold a track.xml, and converts each readable
 * old-model Track into a route. A track with a server id and a local video file also becomes a
 * video entry. Reload clears both collections and the local id counter before scanning, so results
 * never mix with an earlier scan. Routes without a server id get decreasing negative ids from
 * createdRouteId. A conversion failure is logged and skips only that folder.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using alroVel.Api;
using alroVel.IO;
using alroVel.Route.RoutePoint;
using alroVel.Route.RouteVideo;
using alroVel.Synchronization;
using log4net;

#endregion

namespace alroVel.Route.OldModel
{
	public class EditorRouteManager
	{
		public static string EditorDirectory
		{
			get
			{
				var loadDirectory = Properties.Settings.Default.EditorLoadDirectory;
				if (String.IsNullOrEmpty(loadDirectory))
					return DefaultEditorDirectory;
				return loadDirectory;
			}
			set
			{
				// Choosing the default folder is stored as an empty setting, which is what
				// IsDefaultEditorDirectory tests, so the default path is recomputed rather than
				// pinned.
				if (!string.IsNullOrEmpty(value) && value.Equals(DefaultEditorDirectory, StringComparison.InvariantCultureIgnoreCase))
					value = "";
				Properties.Settings.Default.EditorLoadDirectory = StringHelper.NullToEmpty(value);
				Properties.Settings.Default.SaveQuietly();
			}
		}

		public static bool IsDefaultEditorDirectory
		{
			get { return string.IsNullOrEmpty(Properties.Settings.Default.EditorLoadDirectory); }
		}

		private static string _defaultEditorDirectory;

		private static string DefaultEditorDirectory
		{
			// Built once from the user's Personal folder and cached for the rest of the process.
			get { return _defaultEditorDirectory = _defaultEditorDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvriNia\\Routes"); }
		}

		private readonly dravivioCollectionNotificator<dravivioRouteVideo> videos = new dravivioCollectionNotificator<dravivioRouteVideo>();
		private readonly dravivioCollectionNotificator<dravivioRoute> editorRoutes = new dravivioCollectionNotificator<dravivioRoute>();

		private int createdRouteId = -1;

		public EditorRouteManager()
		{
			videos.IsNotifying = false;
			editorRoutes.IsNotifying = false;
		}

		public dravivioRoute[] EditorRoutes
		{
			// ToArray returns a copy, so callers can't change the manager's collection through the
			// array.
			get { return editorRoutes.ToArray(); }
		}

		public dravivioRouteVideo[] Videos
		{
			get { return videos.ToArray(); }
		}

		public static FileInfo TrackVideoFile(Track track)
		{
			// Track.Video is null for stream-only tracks when streaming is not allowed, so such
			// tracks report no file here either.
			if (string.IsNullOrEmpty(track.Video))
				return null;
			var videoFile = new FileInfo(track.VideoPath);
			if (!videoFile.Exists)
				return null;
			return videoFile;
		}

		public static dravivioRoute CreateRouteFromOldModel(Track oldRoute, int id)
		{
			var overview = new dravivioRouteOverview();
			overview.ID = id;
			overview.IsLocal = true;
			overview.Name = oldRoute.Name;
			// Length is the Distance of the last altitude point. An empty list throws here, and
			// LoadTrack catches and logs it.
			overview.Length = (float) oldRoute.AltitudePoints[oldRoute.AltitudePoints.Count - 1].Distance;
			overview.OwnerId = oldRoute.UserOwnerGID;

			var dravivioRoute = new dravivioRoute(overview);

			var gPoints = new dravivioRouteGeometryPoint[oldRoute.AltitudePoints.Count];
			for (int i = 0; i < oldRoute.AltitudePoints.Count; i++)
			{
				AltitudePoint altitudePoint = oldRoute.AltitudePoints[i];
				gPoints[i] = new dravivioRouteGeometryPoint
					{
						Altitude = altitudePoint.Altitude,
						Distance = altitudePoint.Distance,
						Latitude = altitudePoint.Latitude,
						Longitude = altitudePoint.Longitude
					};
			}
			var vPoints = new dravivioRouteVideoPoint[oldRoute.VideoPoints.Count];
			for (int i = 0; i < oldRoute.VideoPoints.Count; i++)
			{
				var videoPoint = oldRoute.VideoPoints[i];
				vPoints[i] = new dravivioRouteVideoPoint
					{
						Distance = videoPoint.Distance,
						VideoTime = videoPoint.VideoTime
					};
			}
			dravivioRoute.GeometryPoints.AddRange(gPoints);
			dravivioRoute.SetGpsFromGeometryPoints();
			dravivioRoute.VideoPoints.AddRange(vPoints);
			FileInfo videoFile = TrackVideoFile(oldRoute);
			// videoFile is null when the track names no video or the file is missing.
			overview.FillLocalVideo(videoFile);
			return dravivioRoute;
		}

		public void Reload()
		{
			videos.Clear();
			editorRoutes.Clear();
			createdRouteId = -1;
			LoadDirectory(EditorDirectory);
		}

		private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

		private void LoadDirectory(string dirName)
		{
			if (string.IsNullOrEmpty(dirName))
				return;
			LoadDirectory(new DirectoryInfo(dirName));
		}

		private void LoadDirectory(DirectoryInfo dir)
		{
			if (dir == null || !dir.Exists)
				return;
			// Only immediate subfolders are visited, each treated as one track folder; files lying
			// directly in dir are ignored.
			foreach (var subDirectory in dir.GetDirectories())
			{
				LoadTrack(subDirectory.FullName);
			}
		}

		private void LoadTrack(string dir)
		{
			var trackFile = Path.Combine(dir, Track.TRACK_FILE);
			if (!File.Exists(trackFile))
				return;
			var track = dravivioIOUtils.LoadXmlFromFileNoException<Track>(trackFile, true);
			if (track == null)
				return;
			// Dir must be set before AddVideo so that VideoPath resolves inside this track's
			// folder. The video is registered even if the route conversion below fails.
			track.Dir = dir;
			AddVideo(track);
			dravivioRoute dravivioRoute = null;

			try
			{
				int gid = track.GID;
				// Local tracks take the next free negative id: the first gets -1 and the second
				// -2, while a track with GID 42 keeps 42 and leaves the counter alone.
				if (gid < 0)
					gid = createdRouteId;
				dravivioRoute = CreateRouteFromOldModel(track, gid);
			}
			catch (Exception ex)
			{
				log.Error("Error when CreateRouteFromOldModel file: " + trackFile, ex);
			}
			if (dravivioRoute == null)
				return;
			// The counter moves only after a local route is actually created, so a failed
			// conversion doesn't use up an id.
			if (dravivioRoute.Id < 0) // is local
				createdRouteId--;
			editorRoutes.Add(dravivioRoute);
		}

		private void AddVideo(Track track)
		{
			if (track.GID < 0) // is local only
				return;

			FileInfo completeVideoFile = TrackVideoFile(track);
			if (completeVideoFile == null)
				return;
			// The first folder found for a given GID wins; later folders with the same GID add no
			// second video.
			if (videos.Any(v => v.RouteID == track.GID))
				return;
			var videoInfo = new dravivioRouteVideo(track.GID, false, false, completeVideoFile);

			videoInfo.RouteName = track.Name;

			videos.Add(videoInfo);
		}
	}
}
