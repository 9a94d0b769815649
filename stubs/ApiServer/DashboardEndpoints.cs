// Stands in for the Sydenor API server's dashboard and notification endpoints, over the collections "promos"
// (id, type, title, created, activeto, imgurl, link, actionvalue), "careertasks" (taskid, tasktypeid,
// ismultitask, value, taskdescription; the user's progress is worked out from the store) and "notifications"
// (notificationid, userid, typeid, title, text, created, activeto, isread, value, weburl, logourl).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class DashboardEndpoints
    {
        const int RouteTask = 2, ChallengeTask = 4, AscentTask = 6, ChallengesTask = 9;

        public static void Map(ApiServer server)
        {
            var store = server.Store;

            server.Map("GET", "user/dashboard", r => new JObject
            {
                ["promo"] = new JArray(store.All("promos").Where(Active)),
                ["challenges"] = new JArray(store.All("challenges").Where(c => ChallengeEndpoints.Status(c) == "actual").Select(c => ChallengeEndpoints.Info(store, c, r.Account))),
                ["career"] = new JObject { ["tasks"] = new JArray(store.All("careertasks").Select(t => Task(store, t, r.UserId))) },
                ["notifications"] = new JArray(Notifications(store, r.UserId).Where(n => !(bool)n["isread"])),
            });

            server.Map("GET", "user/notifications/all", r => new JArray(Notifications(store, r.UserId)));

            server.Map("PUT", "user/notifications/read", r =>
            {
                var notification = Notifications(store, r.UserId).FirstOrDefault(n => (int)n["notificationid"] == r.RequireInt("notificationid") && (int)n["typeid"] == r.RequireInt("typeid"))
                    ?? throw ApiError.NotFound(4090, "Notification");
                notification["isread"] = true;
                return true;
            });
        }

        static bool Active(JObject item) => item["activeto"] == null || (DateTime)item["activeto"] > DateTime.UtcNow;

        static IEnumerable<JObject> Notifications(ApiStore store, int userId) =>
            store.All("notifications").Where(n => (int)n["userid"] == userId && Active(n));

        /// <summary>A career task with the user's progress: routes ridden, challenges joined, metres climbed.</summary>
        static JObject Task(ApiStore store, JObject task, int userId)
        {
            var rides = store.All("activities").Where(a => (int?)a["userid"] == userId).ToList();
            int value = (int)task["value"], progress;
            switch ((int)task["tasktypeid"])
            {
                case RouteTask: progress = rides.Any(a => (int?)a["routeid"] == value) ? value : 0; break;
                case ChallengeTask:
                case ChallengesTask: progress = store.All("challengeregistrations").Count(o => (int)o["userid"] == userId); break;
                case AscentTask: progress = (int)rides.Sum(a => (double?)a["ascent"] ?? 0); break;
                default: progress = 0; break;
            }
            var result = (JObject)task.DeepClone();
            result["uservalue"] = progress;
            result["isfinished"] = progress >= value;
            return result;
        }
    }
}
