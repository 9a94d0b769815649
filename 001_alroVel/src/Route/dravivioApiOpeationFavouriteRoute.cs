/*
 * Builds one API call that marks or unmarks a route as a favourite for the logged-in user. The
 * chosen type picks PUT for Add and DELETE for Remove on the same path. The route id goes out as
 * the routeid query parameter, and the reply is read as a single boolean.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Route
{
    public class dravivioApiOpeationFavouriteRoute : dravivioApiOperation<bool>
    {
        public enum dravivioApiOpeationFavouriteRouteType
        {
            Add,
            Remove
        }

        /// <summary>
        /// Set once in the constructor and read by HttpMethod, so a given instance always issues
        /// the same verb.
        /// </summary>
        private dravivioApiOpeationFavouriteRouteType _type;
        private int _routeid;

        public dravivioApiOpeationFavouriteRoute(dravivioUser loggedUser, int routeID, dravivioApiOpeationFavouriteRouteType type)
            : base(loggedUser)
        {
            this._type = type;
            this._routeid = routeID;
        }

        protected override string MethodUri
        {
            get { return "/user/route/favourite"; }
        }

        protected override System.Net.Http.HttpMethod HttpMethod
        {
            get { return this._type == dravivioApiOpeationFavouriteRouteType.Add ? System.Net.Http.HttpMethod.Put : System.Net.Http.HttpMethod.Delete; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("routeid", this._routeid.ToString()));
        }

        protected override bool ParseResult(JToken json)
        {
            return dravivioJsonConvertor.GetBool(json, null, false);
        }
    }
}
