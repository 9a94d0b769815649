/*
 * Builds an RlvRoute from a route file by trying four readers in turn and keeping the first result
 * that is not null: an XML file read as RlvDeRoute, the same XML read as an old-model Track, a
 * pgmf and rlv pair, and a tts file. Each reader drops the extension from the given name and
 * derives sibling names (xml, rlv, pgmf, tts, gpx, avi), so any one file of a set can be passed
 * in, and it searches nearby folders through FindFile when a file is not beside it. The
 * RlvDeRoute, pgmf and tts readers make a route with CreateRoute, copy in geometry and video
 * points and call FinishRoute; the pgmf and tts readers then merge a gpx track through LoadGpx
 * when no GPS resulted. The local avi is attached last.
 */
using alroVel.IO;
using alroVel.Route.OldModel;
using alroVel.Route.RoutePoint;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace alroVel.Route.Rlv
{
    public static class RlvLoader
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

        /// <summary>
        /// Every route built here gets this id, both through CreateRoute and when passed to
        /// CreateRouteFromOldModel.
        /// </summary>
        private const int RLV_ROUTE_ID = Int32.MinValue;

        /// <summary>
        /// Returns null for a null or empty name or when every reader returns null. Order matters:
        /// both XML readers open the same .xml, so the Track reader only runs when the RlvDeRoute
        /// reader returned null.
        /// </summary>
        public static RlvRoute LoadAnyRlv(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            var route = LoadRlvDeXmlRoute(fileName);
            if (route == null)
                route = LoadBikeLabRlvRoute(fileName);
            if (route == null)
                route = LoadPgmfRlvRoute(fileName);
            if (route == null)
                route = LoadTtsRoute(fileName);
            return route;
        }

        public static RlvRoute LoadRlvDeXmlRoute(string fileName)
        {
            // Passing null to ChangeExtension strips the extension, e.g. "D:\rides\Alps.rlv"
            // becomes "D:\rides\Alps", so the .xml is found from whichever sibling file was given.
            fileName = Path.ChangeExtension(fileName, null);
            var rlvFileInfo = CreateFileInfo(fileName, "xml");
            if (rlvFileInfo == null || !rlvFileInfo.Exists)
                return null;

            try
            {
                var rlvRoute = dravivioIOUtils.LoadXmlFromFileNoException<RlvDeRoute>(rlvFileInfo.FullName, true);
                if (rlvRoute == null)
                    return null;
                var dravivioRoute = CreateRoute();
                dravivioRoute.OverView.Name = rlvRoute.Title.GetText(null);
                var size = rlvRoute.AltitudePoints.Count;
                // The throw is caught below, logged, and turned into a null return, so LoadAnyRlv
                // moves on to the next reader.
                if (size <= 0)
                    throw new ArgumentException("No altitudes.");
                dravivioRouteGeometryPoint[] points = new dravivioRouteGeometryPoint[size];
                for (int i = 0; i < size; i++)
                {
                    var point = rlvRoute.AltitudePoints[i];
                    double distance = point.Distance;
                    double lat, lon;
                    // Each altitude point gets coordinates from the RlvDeRoute at that point's
                    // distance.
                    rlvRoute.GetLatLonAtPosition(distance, out lat, out lon);
                    points[i] = new dravivioRouteGeometryPoint { Distance = distance, Altitude = point.Altitude, Latitude = lat, Longitude = lon };
                }
                dravivioRoute.GeometryPoints.AddRange(points);

                var frameRate = rlvRoute.FrameRate;
                size = rlvRoute.VideoMappingPoints.Count;
                var videPoints = new dravivioRouteVideoPoint[size];
                for (int i = 0; i < rlvRoute.VideoMappingPoints.Count; i++)
                {
                    var vp = rlvRoute.VideoMappingPoints[i];
                    double distance = vp.Distance;
                    // VideoTime is the frame number divided by the frame rate, e.g. frame 750 at
                    // 25 gives 30.
                    videPoints[i] = new dravivioRouteVideoPoint { Distance = distance, VideoTime = vp.Frame / frameRate };
                }
                dravivioRoute.VideoPoints.AddRange(videPoints);

                // FinishRoute reads the last geometry point; the size check above ensures there is
                // one.
                FinishRoute(dravivioRoute);

                // A depth of 0 searches only the xml's own folder, for an avi with the same base
                // name.
                var videoFileInfo = FindFile(rlvFileInfo.Directory, FileName(fileName, "avi"), 0);
                dravivioRoute.OverView.FillLocalVideo(videoFileInfo);

                return new RlvRoute(dravivioRoute);
            }
            catch (Exception e)
            {
                log.Error("LoadRlvDeXmlRoute file:" + rlvFileInfo, e);
                return null;
            }
        }

        public static RlvRoute LoadBikeLabRlvRoute(string fileName)
        {
            fileName = Path.ChangeExtension(fileName, null);
            var rlvFileInfo = CreateFileInfo(fileName, "xml");
            if (rlvFileInfo == null || !rlvFileInfo.Exists)
                return null;

            try
            {
                var rlvRoute = dravivioIOUtils.LoadXmlFromFileNoException<Track>(rlvFileInfo.FullName, true);
                if (rlvRoute == null)
                    return null;
                // The throw is caught below and null returned, so LoadAnyRlv goes on to the next
                // reader.
                if (rlvRoute.GID > 0)
                    throw new ArgumentException("Old track already loaded in VT API.");

                var dravivioRoute = EditorRouteManager.CreateRouteFromOldModel(rlvRoute, RLV_ROUTE_ID);

                if (dravivioRoute == null)
                    return null;
                // This path skips FinishRoute, so only GPS is set here and OverView.Length is left
                // as the conversion made it.
                dravivioRoute.SetGpsFromGeometryPoints();

                var videoFileInfo = FindFile(rlvFileInfo.Directory, FileName(fileName, "avi"), 0); ;
                dravivioRoute.OverView.FillLocalVideo(videoFileInfo);

                return new RlvRoute(dravivioRoute);
            }
            catch (Exception e)
            {
                log.Error("LoadBikeLabRlvRoute file:" + rlvFileInfo, e);
                return null;
            }
        }

        private static RlvRoute LoadPgmfRlvRoute(string fileName)
        {
            fileName = Path.ChangeExtension(fileName, null);
            var rlvFileInfo = CreateFileInfo(fileName, "rlv");
            var rlmSchFileInfo = CreateFileInfo(fileName, "pgmf");
            // With depth 1 the search covers the parent of the pgmf's folder and that parent's
            // direct subfolders.
            if (!rlvFileInfo.Exists)
                rlvFileInfo = FindFile(rlmSchFileInfo.Directory.Parent, FileName(fileName, "rlv"), 1);
            // Mirrors the step above: the pgmf is sought around the parent of the folder where the
            // rlv was found.
            if (!rlmSchFileInfo.Exists && rlvFileInfo != null && rlvFileInfo.Exists)
                rlmSchFileInfo = FindFile(rlvFileInfo.Directory.Parent, FileName(fileName, "pgmf"), 1);
            // Both files are required; a missing one in either place ends this reader with null.
            if (rlmSchFileInfo == null || !rlmSchFileInfo.Exists || rlvFileInfo == null || !rlvFileInfo.Exists)
                return null;

            var pgmfRoute = new PgmfRlvRoute();
            pgmfRoute.Load(rlmSchFileInfo, rlvFileInfo);
            if (!pgmfRoute.IsLoaded)
                return null;

            var dravivioRoute = CreateRoute();
            dravivioRoute.OverView.Name = pgmfRoute.Name;
            dravivioRoute.GeometryPoints.AddRange(pgmfRoute.GeometryPoints);
            dravivioRoute.VideoPoints.AddRange(pgmfRoute.VideoPoints);

            FinishRoute(dravivioRoute);

            // The gpx is sought first around the pgmf's folder, then around the rlv's folder, each
            // to depth 1.
            if (!dravivioRoute.OverView.HasGps)
            {
                var gpxFileInfo = FindFile(rlmSchFileInfo.Directory, FileName(fileName, "gpx"), 1);
                if (gpxFileInfo == null)
                    gpxFileInfo = FindFile(rlvFileInfo.Directory, FileName(fileName, "gpx"), 1);
                LoadGpx(dravivioRoute, gpxFileInfo);
            }

            var videoFileInfo = FindFile(rlvFileInfo.Directory, FileName(fileName, "avi"), 1);
            dravivioRoute.OverView.FillLocalVideo(videoFileInfo);

            return new RlvRoute(dravivioRoute);
        }

        public static RlvRoute LoadTtsRoute(string fileName)
        {
            fileName = Path.ChangeExtension(fileName, null);
            var ttsFileInfo = CreateFileInfo(fileName, "tts");
            if (!ttsFileInfo.Exists)
            {
                // A depth of 0 looks only in the parent folder itself, not in its subfolders.
                ttsFileInfo = FindFile(ttsFileInfo.Directory.Parent, FileName(fileName, "tts"), 0);
                if (ttsFileInfo == null)
                    return null;
            }

            var ttsRoute = new TtsRoute();
            ttsRoute.Load(ttsFileInfo);
            // IsLoaded requires a name and at least one geometry and one video point, so
            // FinishRoute below has a last point to read.
            if (!ttsRoute.IsLoaded)
                return null;

            var dravivioRoute = CreateRoute();
            dravivioRoute.OverView.Name = ttsRoute.Name;
            dravivioRoute.GeometryPoints.AddRange(ttsRoute.GeometryPoints);
            dravivioRoute.VideoPoints.AddRange(ttsRoute.VideoPoints);

            FinishRoute(dravivioRoute);

            if (!dravivioRoute.OverView.HasGps)
            {
                var gpxFileInfo = FindFile(ttsFileInfo.Directory, FileName(fileName, "gpx"), 1);
                LoadGpx(dravivioRoute, gpxFileInfo);
            }

            var videoFileInfo = FindFile(ttsFileInfo.Directory, FileName(fileName, "avi"), 1);
            dravivioRoute.OverView.FillLocalVideo(videoFileInfo);

            // The TtsRoute is passed along with the built route.
            return new RlvRoute(dravivioRoute, ttsRoute);
        }

        private static dravivioRoute CreateRoute()
        {
            var overview = new dravivioRouteOverview { ID = RLV_ROUTE_ID, IsLocal = true };
            return new dravivioRoute(overview);
        }

        /// <summary>
        /// Length is the distance of the last geometry point, e.g. points at 0, 120.5 and 980 give
        /// 980. An empty list makes the index -1 and throws.
        /// </summary>
        private static void FinishRoute(dravivioRoute route)
        {
            int size = route.GeometryPoints.Count;
            route.OverView.Length = (float)route.GeometryPoints[size - 1].Distance;
            route.SetGpsFromGeometryPoints();
        }

        /// <summary>
        /// Updates routePoints in place: each point gets coordinates interpolated from points at
        /// its own distance, and its altitude is raised by the first gpx altitude. Empty or null
        /// lists leave everything unchanged.
        /// </summary>
        public static void FillGpxToRoute(IList<dravivioRouteGeometryPoint> routePoints, IList<dravivioRouteGeometryPoint> points)
        {
            if (routePoints == null || routePoints.Count <= 0 || points == null || points.Count <= 0)
                return;

            // This offset never changes inside the loop. A route altitude of 15 with a first gpx
            // elevation of 312 becomes 327, which turns altitudes counted from 0, as
            // TtsRoute.ProgramData builds them, into absolute ones.
            var lastAlt = points[0].Altitude;

            foreach (var p in routePoints)
            {
                double lat, lon;
                if (dravivioRouteMath.GetLatLonFromDest(points, p.Distance, out lat, out lon))
                {
                    p.Latitude = lat;
                    p.Longitude = lon;
                }
                else
                {
                    // When no position is found the point keeps its old coordinates, but its
                    // altitude is still shifted below.
                    log.Warn(string.Format("Cannot compute lat, lon for distance: {0}", p.Distance));
                }

                p.Altitude += lastAlt;
            }
        }

        /// <summary>
        /// Does nothing when the file is missing, does not parse, or has no tracks; parsing errors
        /// after that are logged and not rethrown.
        /// </summary>
        private static void LoadGpx(dravivioRoute route, FileInfo file)
        {
            if (file == null || !file.Exists)
                return;
            Gpx11 gpxTrack = dravivioIOUtils.LoadXmlFromFileNoException<Gpx11>(file.FullName, false);
            if (gpxTrack == null || gpxTrack.trk == null || gpxTrack.trk.Length == 0)
                return;

            try
            {
                // Capacity is the total number of trkpt over all segments of all tracks, which are
                // flattened in order into one list.
                var points = new List<dravivioRouteGeometryPoint>(
                    gpxTrack.trk.Sum(s => s.trkseg.Sum(p => p.trkpt.Length)));
                foreach (var trk in gpxTrack.trk)
                    foreach (var trkseg in trk.trkseg)
                        foreach (var p in trkseg.trkpt)
                            points.Add(new dravivioRouteGeometryPoint
                            {
                                Latitude = p.lat,
                                Longitude = p.lon,
                                Altitude = p.ele
                            });

                // Distances must be on the gpx points before FillGpxToRoute looks up positions by
                // distance.
                dravivioRouteMath.FillDistance(points);

                FillGpxToRoute(route.GeometryPoints, points);

                // Runs again so the route's GPS reflects the newly copied coordinates.
                route.SetGpsFromGeometryPoints();
            }
            catch (Exception e)
            {
                log.Error("Parsing GPX file: " + file, e);
            }
        }

        /// <summary>
        /// Throws through Preconditions on an empty name or extension; otherwise it never returns
        /// null, only a FileInfo that may not exist.
        /// </summary>
        private static FileInfo CreateFileInfo(string name, string ext)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(name), "name empty");
            Preconditions.CheckArgument(!string.IsNullOrEmpty(ext), "ext empty");
            name = Path.ChangeExtension(name, ext);
            return new FileInfo(name);
        }

        /// <summary>
        /// Keeps only the file name, e.g. "D:\rides\Alps" with "avi" gives "Alps.avi", for FindFile
        /// to match against.
        /// </summary>
        private static string FileName(string name, string ext)
        {
            return Path.ChangeExtension(Path.GetFileName(name), ext);
        }

        /// <summary>
        /// Depth-first search for a file name, matched without regard to case. The folder's own
        /// files come first, then each subfolder with one less depth, so depth 0 checks only d and
        /// depth 1 adds its direct subfolders. A negative depth gives null. An error in a folder,
        /// such as denied access, is logged and counts as not found, and the search goes on through
        /// the remaining sibling folders.
        /// </summary>
        private static FileInfo FindFile(DirectoryInfo d, string name, int maxDepth)
        {
            if (maxDepth < 0)
                return null;
            try
            {
                var result = d.GetFiles().FirstOrDefault(f=>name.Equals(f.Name, StringComparison.InvariantCultureIgnoreCase));
                if (result != null || maxDepth <= 0)
                    return result;
                foreach (var dd in d.GetDirectories())
                {
                    var f = FindFile(dd, name, maxDepth - 1);
                    if (f != null)
                        return f;
                }
                return null;
            }
            catch (Exception e)
            {
                log.Warn("FindFile Error dir:" + d + ", name:" + name, e);
                return null;
            }
        }
    }
}
