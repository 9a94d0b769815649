/*
 * Requests overviews for several route ids in one call. All ids are formatted into a single ids
 * query parameter, and one overview is built for each element of the returned JSON array.
 */
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Route
{
    public class dravivioApiOperationRouteEnum : dravivioApiOperation<dravivioRouteOverview[]>
    {
        private int[] _ids;

        public dravivioApiOperationRouteEnum(dravivioUser loggedUser, int[] ids)
            : base(loggedUser)
        {
            _ids = ids;
        }

        protected override string MethodUri
        {
            get { return "/route/enum"; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("ids", dravivioJsonConvertor.FormatArray(_ids)));
        }

        protected override dravivioRouteOverview[] ParseResultArray(JArray jsonArray)
        {
            List<dravivioRouteOverview> overviews = new List<dravivioRouteOverview>();
            // Keeps the reply's order and count. Each element is cast to a JSON object, so an
            // element that is not an object makes the cast throw.
            foreach (JObject json in jsonArray)
            {
                dravivioRouteOverview overview = dravivioRouteFactory.CreateRouteOverviewFromApiResult(json);
                overviews.Add(overview);
            }
            return overviews.ToArray();
        }
    }
}
