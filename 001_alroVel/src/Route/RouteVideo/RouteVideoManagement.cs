/*
 * Video manager variant whose SetupContainer override backs the videos collection with a file
 * storage manager built over it.
 */
using alroVel.Route.RouteVideo;
using alroVel.User;

namespace alroVel.Route.RouteVideo
{
    public class dravivioRouteFileBasedVideoManager : dravivioRouteVideoManager
    {

        protected override void SetupContainer()
        {
            this.videoStorage = new dravivioRouteVideosFileStorageManager(this.videos);
        }

    }
}
