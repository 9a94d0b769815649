/*
 * Carries the local user whose route results are requested; set once in the constructor.
 */
using alroVel.Training.Profile;

namespace EvriNia.Routes.Messages
{
    public class RouteResultsRequestMessage
    {
        public dravivioTrainingProfileLocalUser LocalUser { get; private set; }

        public RouteResultsRequestMessage( dravivioTrainingProfileLocalUser localUser)
        {
            LocalUser = localUser;
        }
    }
}
