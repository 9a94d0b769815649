using alroVel.Activity;
using alroVel.Route.RouteRecords;

namespace alroVel.Training.VirtualPartner
{
    /// <summary>
    /// A virtual partner chosen for a ride: a record of the route and its recorded ride.
    /// </summary>
    public class VirtualPartnerHolder
    {
        public VirtualPartnerHolder(dravivioRouteRecord routeRecord, dravivioActivity activity)
        {
            RouteRecord = routeRecord;
            Activity = activity;
        }

        public dravivioRouteRecord RouteRecord { get; private set; }

        public dravivioActivity Activity { get; private set; }
    }
}
