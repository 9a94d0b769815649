/*
 * Split results sent to the AR side: each split has a name, a distance and its users' results,
 * with time in seconds and a finishing position.
 */
using alroVel.Route.RoutePoint;

namespace EvriNia.AR.Shared.Data
{
    public class RouteSplitsData
    {
        public SplitResult[] splits;
    }

    public class SplitResult
    {
        public string name;
        public double distance;
        public UserSplitResult[] results;
    }

    public class UserSplitResult
    {
        public int userId;
        public string name;
        public string country;
        public string avatarUrl;
        public double time;
        public int position;
    }
}
