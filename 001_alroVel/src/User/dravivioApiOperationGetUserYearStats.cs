/*
 * Requests the logged user's yearly totals from /user/yearstats with no query parameters and maps
 * the reply into a year-stats object.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.User
{
    public class dravivioApiOperationGetUserYearStats : dravivioApiOperation<dravivioUserYearStats>
    {
        public dravivioApiOperationGetUserYearStats(dravivioUser loggedUser):base(loggedUser)
        {
        }

        protected override string MethodUri
        {
            get
            {
                return "/user/yearstats";
            }
        }

        protected override void SetUpParameters()
        {
        }

        /// <summary>
        /// Work is read as a long and distance and ascent as floats, with zero passed as the
        /// default for each key.
        /// </summary>
        protected override dravivioUserYearStats ParseResult(JObject json)
        {
            return new dravivioUserYearStats(LoggedUser)
            {
                Work = dravivioJsonConvertor.GetLong(json, "work", 0L),
                Distance = dravivioJsonConvertor.GetFloat(json, "distance", 0f),
                Ascent = dravivioJsonConvertor.GetFloat(json, "ascent", 0f)
            };
        }
    }
}
