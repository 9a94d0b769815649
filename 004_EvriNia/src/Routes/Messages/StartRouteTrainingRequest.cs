/*
 * Requests a route training start, with a race flag fixed at construction.
 */
namespace EvriNia.Routes.Messages
{
    public class StartRouteTrainingRequest
    {
        public bool Race { get; private set; }

        public StartRouteTrainingRequest(bool race)
        {
            Race = race;
        }
    }
}
