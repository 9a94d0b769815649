/*
 * Builds the route payloads for the AR side from a route and the user's video choice.
 * CreateRouteData fills in route identity and slopes, chooses between a downloaded local video
 * file and the streaming URL, and converts geometry and video points. CreateOnlineRaceRouteData
 * wraps it for a race, adding an id and a UTC start time. CreateRouteSplitsData converts split
 * results. The video manager and AR data manager are taken from the IoC container at construction.
 */
using System.Linq;

using log4net;

using alroVel;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.AR;

using EvriNia.AR.Shared.Data;
using alroVel.Route.RoutePoint;
using alroVel.Route.SplitResult;
using EvriNia.Routes;
using Caliburn.Micro;
using EvriNia.AR.Shared;

namespace EvriNia.AR
{
    public class RouteDataFactory
    {
        public RouteDataFactory()
        {
            // Resolved through Caliburn.Micro's IoC, so the container must be set up before a
            // factory is created.
            videoManager = IoC.Get<dravivioRouteVideoManager>();
            arDataManager = IoC.Get<dravivioARDataManager>();
        }
        
        public SetRouteData CreateRouteData(dravivioRoute route, VideoTypeSelection videoTypeSelection, bool race)
        {
            SetRouteData routeData = new SetRouteData();

            routeData.race = race;

            routeData.routeID = route.Id;
            routeData.routeName = route.OverView.Name;
            routeData.maxSlope = route.OverView.MaxSlope;
            routeData.avgSlope = route.OverView.AverageSlope;

            dravivioRouteOverview overView = route.OverView;

            // With no video selected, videoUrl stays null and useOpticalFlow stays false; the
            // asset file path and points are still set.
            if (videoTypeSelection.IsSelected())
            {
                dravivioRouteVideo videoInfo = videoManager.GetVideoInfoForRoute(overView);
                dravivioRouteVideoOverview videoOverview = overView.CreateVideoOverview(videoTypeSelection.IsHd(), route.OverView.HasARVideo);

                // Local playback survives only if three checks pass in turn, and each failure
                // falls back to the stream URL with a logged error. The route must not require
                // streaming, the video must be downloaded, and a downloaded non-AR video is
                // rejected when the route's video is AR. For example, a local selection with a
                // downloaded non-AR file on an AR route ends up streaming.
                bool useLocalVideo = videoTypeSelection.IsLocal();
                if (useLocalVideo && overView.VideoStreamRequired)
                {
                    useLocalVideo = false;
                    log.Error("Local video selected, but route VideoStreamRequired.");
                }

                if (useLocalVideo)
                {
                    if (videoInfo == null || !videoInfo.IsDownloaded)
                    {
                        useLocalVideo = false;
                        log.Error("Local video selected, but video not downloaded yet.");
                    }
                }

                if (useLocalVideo && videoInfo != null && !videoInfo.IsAR && videoOverview.IsAR)
                {
                    useLocalVideo = false;
                    log.Error("Local video selected, but old version without optical flow.");
                }

                if (useLocalVideo)
                {
                    routeData.videoUrl = videoInfo.LocalFilePath;
                }
                else
                {
                    routeData.videoUrl = videoOverview.VideoURL;
                }
                
                // Optical flow follows the route's video overview, whichever source was chosen.
                routeData.useOpticalFlow = videoOverview.IsAR;
            }

            routeData.routeAssetFilePath = arDataManager.GetARFile(overView);
            
            // Points keep their original order and are converted eagerly by ToArray.
            routeData.points = route.GeometryPoints.Select(p => CreateRoutePoint(p)).ToArray();
            routeData.videoPoints = route.VideoPoints.Select(p => CreateVideoPoint(p)).ToArray();

            return routeData;
        }

        public SetRouteData CreateOnlineRaceRouteData(dravivioOnlineRace onlineRace, dravivioRoute route, VideoTypeSelection videoTypeSelection)
        {
            // Online races are always sent with race set to true.
            SetRouteData s = CreateRouteData(route, videoTypeSelection, true);

            s.onlineRaceId = onlineRace.Id;
            // The start time is converted to UTC before formatting, because the text format
            // carries no time zone.
            s.onlineRaceStart = TimeFormatter.Format(onlineRace.StartTime.ToUniversalTime());

            return s;

        }

        /// <summary>
        /// Each split carries its users' results, converted one by one in the route's order.
        /// </summary>
        public RouteSplitsData CreateRouteSplitsData(dravivioRoute route)
        {
            RouteSplitsData data = new RouteSplitsData()
            {
                splits = route.Splits.Select(s => CreateSplitResult(s)).ToArray()
            };

            return data;
        }

        private static RoutePoint CreateRoutePoint(dravivioRouteGeometryPoint p)
        {
            RoutePoint rp = new RoutePoint
            {
                altitude = p.Altitude,
                distance = p.Distance,
                latitude = p.Latitude,
                longitude = p.Longitude
            };
            return rp;
        }

        private static VideoPoint CreateVideoPoint(dravivioRouteVideoPoint p)
        {
            VideoPoint vp = new VideoPoint
            {
                distance = p.Distance,
                time = p.VideoTime
            };
            return vp;
        }

        private static SplitResult CreateSplitResult(dravivioRouteSplitResult s)
        {
            SplitResult sr = new SplitResult()
            {
                name = s.SplitName,
                distance = s.Distance,
                results = s.UserResults.Select(r => CreateUserSplitResult(r)).ToArray()
            };
            return sr;
        }

        private static UserSplitResult CreateUserSplitResult(dravivioUserSplitResult s)
        {
            // TimeMs is turned into seconds, for example 65432 ms → 65.432.
            UserSplitResult sr = new UserSplitResult()
            {
                userId = s.UserId,
                name = s.UserName,
                country = s.UserCountryCode,
                avatarUrl = s.UserAvatarURL,
                time = (double)s.TimeMs / 1000.0,
                position = s.Position
            };
            return sr;
        }

        private readonly dravivioRouteVideoManager videoManager;
        private readonly dravivioARDataManager arDataManager;

        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

    }
}
