/*
 * Payloads of the set_route and route_splits messages. They name the route's asset, its video and
 * its points, and carry the splits of the route.
 */
using System;

namespace Assets.Scripts.Messaging.Data
{
    [Serializable]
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

    [Serializable]
    public class RouteSplitsData
    {
        /// <summary>
        /// MessagingController turns a null array into an empty one before passing it on.
        /// </summary>
        public SplitResult[] splits;
    }
}
