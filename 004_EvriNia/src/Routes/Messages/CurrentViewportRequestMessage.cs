/*
 * Carries a route find request; it is set once and read-only afterwards.
 */
using alroVel.Route;

namespace EvriNia.Routes.Messages
{
    public class CurrentViewportRequestMessage
    {
        public dravivioRouteFindRequest Request { get; private set; }

        public CurrentViewportRequestMessage(dravivioRouteFindRequest request)
        {
            Request = request;
        }
    }
}
