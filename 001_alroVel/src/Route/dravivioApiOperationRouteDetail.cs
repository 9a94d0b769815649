/*
 * Fetches the full detail of one route. The id given at construction goes out as the routeid query
 * parameter, and the route factory turns the returned JSON object into a route.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Route
{
    public class dravivioApiOperationRouteDetail : dravivioApiOperation<dravivioRoute>
    {
        private int routeID;

        public dravivioApiOperationRouteDetail(dravivioUser loggedUser, int routeID)
            : base(loggedUser)
        {
            this.routeID = routeID;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("routeid", this.routeID.ToString()));
        }

        protected override dravivioRoute ParseResult(JObject json)
        {
            return dravivioRouteFactory.CreateRouteFromApiResult(json);
        }

        protected override string MethodUri
        {
            get { return "/route/detail"; }
        }
    }
}
