/*
 * Posts a route rating to /user/route/rate and parses the reply as a single boolean read from the
 * root token.
 */
using System.Net.Http;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Route
{
    public class dravivioApiOperationRateRoute : dravivioApiOperation<bool>
    {
        private int routeId;
        private string comment;
        private int rating;

        /// <summary>
        /// Values are only stored here; the checks happen when the parameters are built.
        /// </summary>
        public dravivioApiOperationRateRoute(dravivioUser loggedUser, int routeId, int rating, string comment) : base(loggedUser)
        {
            this.routeId = routeId;
            this.rating = rating;
            this.comment = comment;
        }

        protected override string MethodUri
        {
            get { return "/user/route/rate"; }
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("routeid", routeId.ToString()));
            // routeid is always sent. A rating outside 1 to 5, such as 0 or 6, is left out, and an
            // empty or null comment is not sent.
            if (rating > 0 && rating <= 5) parameters.Add(new QueryParameter("rating", rating.ToString()));
            if (!string.IsNullOrEmpty(comment)) parameters.Add(new QueryParameter("comment", comment));
        }
        protected override bool ParseResult(JToken json)
        {
           return  dravivioJsonConvertor.GetBool(json, null, false);
        }
    }
}
