/*
 * Pairs a map viewport with the find request it answers; both are set once in the constructor.
 */
using alroVel.Route;
using EvriNia.Routes.GoogleMapsComponent;

namespace EvriNia.Routes.Messages
{
    public class CurrentViewportResponseMessage
    {
        public MapBounds Viewport { get; private set; }
        public dravivioRouteFindRequest Request { get; private set; }

        public CurrentViewportResponseMessage(MapBounds viewport, dravivioRouteFindRequest request)
        {
            Viewport = viewport;
            Request = request;
        }
    }
}
