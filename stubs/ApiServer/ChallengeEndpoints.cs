// Stands in for the Sydenor API server's challenge endpoints: list, detail with the riders' results, registration
// and invitations of friends, over the collections "challenges" (id, typeid, title, descshort, description,
// challengerules, logo, url, datefrom, dateto, segments: segmentid, segmenttypeid, routeid, targetvalue, unit;
// recommendations: type, objectid), "challengeregistrations" (challengeid, userid) and "challengeinvitations"
// (challengeid, fromid, toid). A rider's result on a segment is worked out from the rides of "activities" between
// the challenge's dates: the best ride of the segment's route, else the sums of the rides' time, distance and ascent.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class ChallengeEndpoints
    {
        const int RouteSegment = 1, DistanceSegment = 2, TimeSegment = 3;
        const int ChallengeInvitation = 18;

        public static void Map(ApiServer server)
        {
            var store = server.Store;

            server.Map("GET", "challenges/list", r => new JArray(store.All("challenges").Select(c => Info(store, c, r.Account))));

            server.Map("GET", "challenges/detail", r =>
            {
                var challenge = Challenge(store, r);
                var info = Info(store, challenge, r.Account);
                info["friends"] = new JArray(Friends(store, r.Account).Select(f => new JObject
                {
                    ["userid"] = f["userid"], ["username"] = f["username"], ["avatar"] = f["avatar"], ["careerlevel"] = f["careerlevel"],
                    ["invited"] = store.All("challengeinvitations").Any(i => (int)i["challengeid"] == (int)challenge["id"] && (int)i["fromid"] == r.UserId && (int)i["toid"] == (int)f["userid"]),
                    ["signed"] = IsSigned(store, challenge, (int)f["userid"]),
                }));
                foreach (var segment in Segments(challenge).Where(s => (int?)s["routeid"] > 0))
                {
                    var route = store.Find("routes", "id", (int)segment["routeid"]);
                    if (route != null)
                        info["segments"][(string)segment["segmentid"]]["routeinfo"] = RouteEndpoints.Overview(server, r, route);
                }
                info["recommendations"] = new JArray(((JArray)challenge["recommendations"] ?? new JArray()).Select(o => Recommendation(store, o, r.UserId)));
                var results = Results(store, challenge);
                info["results"] = new JArray(results);
                info["myresults"] = results.FirstOrDefault(o => (int)o["userid"] == r.UserId);
                info["myposition"] = results.FindIndex(o => (int)o["userid"] == r.UserId) + 1;
                return info;
            });

            server.Map("POST", "challenges/register", r =>
            {
                var challenge = Challenge(store, r);
                if (Status(challenge) == "finished")
                    throw ApiError.Invalid(4081, "The challenge is finished.");
                if (IsSigned(store, challenge, r.UserId))
                    throw ApiError.Invalid(4082, "Registered already.");
                store["challengeregistrations"].Add(new JObject { ["challengeid"] = challenge["id"], ["userid"] = r.UserId });
                return true;
            });

            // Invites a friend: records the invitation and gives the friend a notification of it.
            server.Map("POST", "challenges/invitation", r =>
            {
                var challenge = Challenge(store, r);
                int to = r.RequireInt("toid");
                if (!Friends(store, r.Account).Any(f => (int)f["userid"] == to))
                    throw ApiError.Invalid(4083, "Only a friend can be invited.");
                if (store.All("challengeinvitations").Any(i => (int)i["challengeid"] == (int)challenge["id"] && (int)i["fromid"] == r.UserId && (int)i["toid"] == to))
                    throw ApiError.Invalid(4084, "Invited already.");
                store["challengeinvitations"].Add(new JObject { ["challengeid"] = challenge["id"], ["fromid"] = r.UserId, ["toid"] = to });
                store.Add("notifications", "notificationid", new JObject
                {
                    ["userid"] = to, ["typeid"] = ChallengeInvitation, ["title"] = challenge["title"], ["created"] = DateTime.UtcNow,
                    ["text"] = r.Account["username"] + " invites you to the challenge.", ["value"] = challenge["id"].ToString(), ["isread"] = false,
                });
                return true;
            });
        }

        /// <summary>The challenge as lists send it, with the account's progress on each segment.</summary>
        internal static JObject Info(ApiStore store, JObject challenge, JObject account)
        {
            int userId = (int)account["userid"];
            var segments = new JObject();
            bool completed = true;
            foreach (var s in Segments(challenge))
            {
                var my = Result(store, challenge, s, userId);
                completed &= Completed(s, my);
                segments[(string)s["segmentid"]] = new JObject
                {
                    ["segmentid"] = s["segmentid"], ["segmenttypeid"] = s["segmenttypeid"], ["routeid"] = s["routeid"],
                    ["targetvalue"] = s["targetvalue"], ["unit"] = s["unit"], ["mytime"] = my.time, ["mydistance"] = my.distance, ["myvalue"] = my.value,
                };
            }
            string status = Status(challenge);
            return new JObject
            {
                ["id"] = challenge["id"], ["typeid"] = challenge["typeid"], ["title"] = challenge["title"], ["descshort"] = challenge["descshort"],
                ["description"] = challenge["description"], ["challengerules"] = challenge["challengerules"], ["logo"] = challenge["logo"],
                ["url"] = challenge["url"], ["datefrom"] = challenge["datefrom"], ["dateto"] = challenge["dateto"],
                ["status"] = status, ["closed"] = status == "finished",
                ["racerscount"] = store.All("challengeregistrations").Count(o => (int)o["challengeid"] == (int)challenge["id"]),
                ["issigned"] = IsSigned(store, challenge, userId),
                ["iscompleted"] = IsSigned(store, challenge, userId) && completed,
                ["friends"] = new JArray(Friends(store, account).Where(f => IsSigned(store, challenge, (int)f["userid"])).Select(f => f["userid"])),
                ["segments"] = segments,
            };
        }

        /// <summary>"planned", "actual" or "finished" by the challenge's dates.</summary>
        internal static string Status(JObject challenge)
        {
            DateTime now = DateTime.UtcNow;
            return now < (DateTime)challenge["datefrom"] ? "planned" : now <= (DateTime)challenge["dateto"] ? "actual" : "finished";
        }

        static JObject Challenge(ApiStore store, ApiRequest r) =>
            store.Find("challenges", "id", r.RequireInt("challengeid")) ?? throw ApiError.NotFound(4080, "Challenge");

        static IEnumerable<JObject> Segments(JObject challenge) => ((JArray)challenge["segments"] ?? new JArray()).OfType<JObject>();

        static IEnumerable<JObject> Friends(ApiStore store, JObject account) =>
            ((JArray)account["friends"] ?? new JArray()).Select(id => store.Account((int)id)).Where(f => f != null);

        static bool IsSigned(ApiStore store, JObject challenge, int userId) =>
            store.All("challengeregistrations").Any(o => (int)o["challengeid"] == (int)challenge["id"] && (int)o["userid"] == userId);

        /// <summary>The rider's time (ms), distance (m) and ascent (m) on the segment.</summary>
        static (long time, long distance, long value) Result(ApiStore store, JObject challenge, JObject segment, int userId)
        {
            var rides = store.All("activities").Where(a => (int?)a["userid"] == userId && a["duration"] != null
                && (DateTime)a["starttime"] >= (DateTime)challenge["datefrom"] && (DateTime)a["starttime"] <= (DateTime)challenge["dateto"]).ToList();
            if ((int?)segment["routeid"] > 0)
            {
                var best = rides.Where(a => (int?)a["routeid"] == (int)segment["routeid"]).OrderBy(a => (long)a["duration"]).FirstOrDefault();
                return best == null ? (0, 0, 0) : ((long)best["duration"], (long)(double)best["distance"], 0);
            }
            return (rides.Sum(a => (long)a["duration"]), (long)rides.Sum(a => (double?)a["distance"] ?? 0), (long)rides.Sum(a => (double?)a["ascent"] ?? 0));
        }

        static bool Completed(JObject segment, (long time, long distance, long value) result)
        {
            long target = (long?)segment["targetvalue"] ?? 0;
            switch ((int)segment["segmenttypeid"])
            {
                case RouteSegment: return result.time > 0;
                case DistanceSegment: return result.distance >= target;
                case TimeSegment: return result.time >= target;
                default: return result.value >= target;
            }
        }

        /// <summary>The results of the registered riders, best first: more segments completed, then less time on the routes.</summary>
        static List<JObject> Results(ApiStore store, JObject challenge)
        {
            var results = store.All("challengeregistrations").Where(o => (int)o["challengeid"] == (int)challenge["id"]).Select(o =>
            {
                var account = store.Account((int)o["userid"]);
                var segments = Segments(challenge).Select(s => (s, res: Result(store, challenge, s, (int)account["userid"]))).ToList();
                return new JObject
                {
                    ["userid"] = account["userid"], ["username"] = account["username"], ["gender"] = account["sex"] ?? "male",
                    ["avatarurl"] = account["avatar"], ["countrycode"] = account["countryid"],
                    ["sum_segments"] = segments.Count(x => Completed(x.s, x.res)), ["sum_time"] = segments.Where(x => (int)x.s["segmenttypeid"] == RouteSegment).Sum(x => x.res.time),
                    ["segments"] = new JObject(segments.Select(x => new JProperty((string)x.s["segmentid"], new JObject
                    {
                        ["segmentid"] = x.s["segmentid"], ["time"] = x.res.time, ["distance"] = x.res.distance, ["value"] = x.res.value,
                    }))),
                };
            }).OrderByDescending(o => (int)o["sum_segments"]).ThenBy(o => (long)o["sum_time"]).ToList();
            for (int i = 0; i < results.Count; i++)
                results[i]["sum_rank"] = i + 1;
            return results;
        }

        static JObject Recommendation(ApiStore store, JToken recommendation, int userId)
        {
            int id = (int)recommendation["objectid"];
            bool route = (string)recommendation["type"] == "route";
            var item = route ? store.Find("routes", "id", id) : store.Find("intervals", "id", id);
            return new JObject
            {
                ["type"] = recommendation["type"], ["objectid"] = id, ["title"] = item?["name"], ["countrycode"] = route ? item?["countrycode"] : null,
                ["isfinished"] = route && store.All("activities").Any(a => (int?)a["userid"] == userId && (int?)a["routeid"] == id),
            };
        }
    }
}
