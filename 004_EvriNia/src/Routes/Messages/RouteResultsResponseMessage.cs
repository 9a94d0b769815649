/*
 * Returns route results together with one result singled out as the user's and the local user they
 * belong to. The constructor takes them in a different order from the property declarations; all
 * three are read-only afterwards.
 */
using alroVel.Training.Profile;
using System.Collections.Generic;
using EvriNia.Routes.Training;

namespace EvriNia.Routes.Messages
{
    public class RouteResultsResponseMessage
    {
        public IEnumerable<RouteResult> Results { get; private set; }
        public dravivioTrainingProfileLocalUser LocalUser { get; private set; }
        public RouteResult UserResult { get; private set; }

        public RouteResultsResponseMessage(IEnumerable<RouteResult> results, RouteResult userResult, dravivioTrainingProfileLocalUser localUser)
        {
            Results = results;
            UserResult = userResult;
            LocalUser = localUser;
        }
    }
}
