using System.Collections.Generic;
using System.Threading.Tasks;
using alroVel.Route.RouteRecords;
using alroVel.User;

namespace alroVel.Training.VirtualPartner
{
    /// <summary>
    /// The records of a route that can ride with the user as virtual partners.
    /// </summary>
    public class dravivioVirtualPartnerManager
    {
        private readonly int routeId;
        private readonly dravivioUser user;

        public dravivioVirtualPartnerManager(int routeId, dravivioUser user)
        {
            this.routeId = routeId;
            this.user = user;
        }

        /// <summary>
        /// A page of the route's records that pass the filter, in its order; null when the server could not give them.
        /// </summary>
        public async Task<IList<dravivioRouteRecord>> SearchAsync(dravivioApiOperationGetRouteRecords.Filter filter, int offset, int limit)
        {
            var op = new dravivioApiOperationGetRouteRecords(user, routeId, filter, limit, offset);
            await op.Start();
            return op.Success ? op.Result : null;
        }
    }
}
