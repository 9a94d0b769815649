/*
 * Route payload for the AR side: race flag, video source and optical-flow flag, asset file path,
 * route identity and slopes, geometry and video points. The online-race id and start text are
 * filled only by CreateOnlineRaceRouteData.
 */
using System;
using alroVel.Route.RoutePoint;

namespace EvriNia.AR.Shared.Data
{
    public class SetRouteData
    {
        public bool race;
        public string videoUrl;
        public bool useOpticalFlow;
        public string routeAssetFilePath;
        public int routeID;
        public string routeName;
        public float maxSlope;
        public float avgSlope;
        public RoutePoint[] points;
        public VideoPoint[] videoPoints;
        public int onlineRaceId;
        public string onlineRaceStart;
    }

    public class RoutePoint
    {
        public double latitude;
        public double longitude;
        public double altitude;
        public double distance;
    }

    [Serializable]
    public class VideoPoint
    {
        public double distance;
        public double time;
    }
}
