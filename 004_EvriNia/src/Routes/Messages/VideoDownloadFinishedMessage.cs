/*
 * Reports a finished video download as a route ID and a DownloadResult. Both are held in readonly
 * fields assigned once in the constructor and exposed through getter-only properties.
 */
namespace EvriNia.Routes.Messages
{
    public class VideoDownloadFinishedMessage
    {
        private readonly int _routeID;
        private readonly DownloadResult _result;

        public int RouteID
        {
            get
            {
                return _routeID;
            }
        }

        public DownloadResult Result
        {
            get
            {
                return _result;
            }
        }

        public VideoDownloadFinishedMessage(int routeID, DownloadResult result)
        {
            _routeID = routeID;
            _result = result;
        }
    }
}
