/*
 * Requests the split results of one route from the API and turns the JSON answer into
 * dravivioRouteSplitResult objects, each holding the per-user times on one split. The constructor
 * captures the route id and the formula choice, and SetUpParameters turns them into query
 * parameters. ParseResultArray maps the returned array through ParseRouteSplit, which maps each
 * split's results array through ParseUserSplit.
 */
using alroVel.Api;
using alroVel.User;

using Newtonsoft.Json.Linq;

using System.Linq;

namespace alroVel.Route.SplitResult
{
    /// <summary>
    /// API operation to get split results of an route
    /// </summary>
    public class dravivioApiOperationRouteSplitResults : dravivioApiOperation<dravivioRouteSplitResult[]>
    {
        private int _id;
        private bool _currentFormula;

        public dravivioApiOperationRouteSplitResults(dravivioUser loggedUser, int id, bool currentFormula)
            : base(loggedUser)
        {
            _id = id;
            _currentFormula = currentFormula;
        }

        protected override string MethodUri
        {
            get { return "/route/splitresults"; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("routeid", _id.ToString()));
            // The boolean is sent as 1 or 0.
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("currentformulaonly", _currentFormula ? "1":"0"));
        }

        protected override dravivioRouteSplitResult[] ParseResultArray(JArray jsonArray)
        {
            return dravivioJsonConvertor.ParseList(jsonArray, ParseRouteSplit).ToArray();
        }

        private dravivioRouteSplitResult ParseRouteSplit(JObject json)
        {
            // A null entry yields null instead of throwing. The last argument of each converter
            // call is the fallback given for that field: null for strings and 0 for numbers.
            if (json == null)
                return null;

            // The as cast gives null when results is absent or is not an array, and that null is
            // what ParseList receives.
            return new dravivioRouteSplitResult
            {
                SplitName = dravivioJsonConvertor.GetString(json, "splitname", null),
                Distance = dravivioJsonConvertor.GetInt(json, "distance", 0),
                UserResults = dravivioJsonConvertor.ParseList(json["results"] as JArray, ParseUserSplit).ToArray()
            };
        }
        private dravivioUserSplitResult ParseUserSplit(JObject json)
        {
            if (json == null)
                return null;

            // The time value is read as milliseconds into TimeMs, which also fills the derived
            // Time span. The usercountryid value goes into UserCountryCode as a string.
            return new dravivioUserSplitResult
            {
                UserId = dravivioJsonConvertor.GetInt(json, "userid", 0),
                UserName = dravivioJsonConvertor.GetString(json, "username", null),
                TimeMs = dravivioJsonConvertor.GetInt(json, "time", 0),
                Position = dravivioJsonConvertor.GetInt(json, "position", 0),
                UserAvatarURL = dravivioJsonConvertor.GetString(json, "avatar", null),
                UserCountryCode = dravivioJsonConvertor.GetString(json, "usercountryid", null),
            };
        }
    }
}
