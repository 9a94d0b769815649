// Stands in for the Sydenor API server's workout (interval) endpoints over the "intervals" collection
// (items: intervalid, name, ...).
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class WorkoutEndpoints
    {
        public static void Map(ApiServer server)
        {
            var store = server.Store;

            server.Map("POST", "interval/rename", r =>
            {
                var interval = store.Find("intervals", "intervalid", r.RequireInt("intervalid")) ?? throw ApiError.NotFound(4058, "Interval");
                interval["name"] = r.Require("name");
                return true;
            });
        }
    }
}
