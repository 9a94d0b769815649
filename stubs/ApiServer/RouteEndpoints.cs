// Stands in for the Sydenor API server's route endpoints: categories, lists and search, detail, favourites,
// ratings, records and split results, over the collections "routecategories" (id, order, name, picture),
// "routes" (id, name, countrycode, ownerid, categories, certification, video, arfile, location, geometry, videopoints,
// splits), "favouriteroutes" (userid, routeid), "routeratings" (userid, routeid, rating, comment) and the rides
// of "activities" on a route (routeid, userid, starttime, duration, speedavg, poweravg, heartavg, devicename,
// splits: the time at each split of the route).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class RouteEndpoints
    {
        const int Created = 2, Favourites = 3;

        public static void Map(ApiServer server)
        {
            var store = server.Store;

            server.Map("GET", "route/categories", r => new JArray(store.All("routecategories").OrderBy(c => (int)c["order"])));

            server.Map("GET", "route/list", r =>
            {
                IEnumerable<JObject> routes = store.All("routes");
                int category = int.TryParse(r["category"], out int c) ? c : 0;
                if (category == Favourites)
                    routes = routes.Where(o => IsFavourite(store, r, o));
                else if (category == Created)
                    routes = routes.Where(o => (int?)o["ownerid"] == r.UserId);
                else if (category > 0)
                    routes = routes.Where(o => ((JArray)o["categories"] ?? new JArray()).Any(i => (int)i == category));
                var list = routes.Select(o => Overview(server, r, o)).Where(o =>
                    Contains(o["name"], r["name"]) && Contains(o["owner"], r["owner"]) && Contains(o["countrycode"], r["countrycode"])
                    && (r["video"] == null || o["video"].Type != JTokenType.Null)
                    && (r["certification"] == null || (string)o["certification"] == r["certification"])
                    && Within(o["length"], r["lengthfrom"], r["lengthto"]) && Within(o["upclimb"], r["climbfrom"], r["climbto"])
                    && Within(o["avgslope"], r["avgslopefrom"], r["avgslopeto"]) && Within(o["maxslope"], r["maxslopefrom"], r["maxslopeto"])
                    && Within(o["location"]?["latitude"], r["swlatitude"], r["nelatitude"]) && Within(o["location"]?["longitude"], r["swlongitude"], r["nelongitude"])
                    && Within(o["rating"], r["rating"], null));
                return new JArray(list.Take(int.TryParse(r["limit"], out int limit) ? limit : 100));
            });

            server.Map("GET", "route/enum", r => new JArray(r.Require("ids").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(id => store.Find("routes", "id", long.Parse(id))).Where(o => o != null).Select(o => Overview(server, r, o))), ApiServer.Auth.Consumer);

            server.Map("GET", "route/detail", r =>
            {
                var route = Route(store, r);
                var detail = Overview(server, r, route);
                var rides = Rides(store, route).ToList();
                detail["record"] = rides.Select(a => (long?)a["duration"]).Min() ?? 0;
                detail["userrecord"] = rides.Where(a => (int)a["userid"] == r.UserId).Select(a => (long?)a["duration"]).Min() ?? 0;
                detail["geometry"] = route["geometry"];
                detail["videopoints"] = route["videopoints"] ?? new JArray();
                return detail;
            });

            server.Map("PUT", "user/route/favourite", r =>
            {
                var route = Route(store, r);
                if (!IsFavourite(store, r, route))
                    store["favouriteroutes"].Add(new JObject { ["userid"] = r.UserId, ["routeid"] = route["id"] });
                return true;
            });

            server.Map("DELETE", "user/route/favourite", r =>
            {
                var route = Route(store, r);
                foreach (var f in store.All("favouriteroutes").Where(f => (int)f["userid"] == r.UserId && (int)f["routeid"] == (int)route["id"]).ToList())
                    f.Remove();
                return true;
            });

            // One rating and comment of a user for a route; a new one replaces the old.
            server.Map("POST", "user/route/rate", r =>
            {
                var route = Route(store, r);
                int rating = int.TryParse(r["rating"], out int v) ? v : 0;
                if (rating < 1 || rating > 5)
                    throw ApiError.Invalid(4000, "Rating must be 1 to 5.");
                foreach (var old in store.All("routeratings").Where(o => (int)o["userid"] == r.UserId && (int)o["routeid"] == (int)route["id"]).ToList())
                    old.Remove();
                store["routeratings"].Add(new JObject { ["userid"] = r.UserId, ["routeid"] = route["id"], ["rating"] = rating, ["comment"] = r["comment"] });
                return true;
            });

            // The best ride of each rider on the route.
            server.Map("GET", "route/records", r =>
            {
                var records = Rides(store, Route(store, r)).GroupBy(a => (int)a["userid"]).Select(g => g.OrderBy(a => (long)a["duration"]).First())
                    .Select(a => Record(store, a)).Where(o => Contains(o["username"], r["username"]));
                bool desc = r["orderdir"] == "desc";
                Func<JObject, object> key = r["orderby"] == "username" ? (o => (string)o["username"]) : (Func<JObject, object>)(o => (long)o["duration"]);
                records = desc ? records.OrderByDescending(key) : records.OrderBy(key);
                int offset = int.TryParse(r["offset"], out int off) ? off : 0, limit = int.TryParse(r["limit"], out int lim) ? lim : 100;
                return new JArray(records.Skip(offset).Take(limit));
            });

            // For each split of the route, the riders' best times to it.
            server.Map("GET", "route/splitresults", r =>
            {
                var route = Route(store, r);
                var rides = Rides(store, route).ToList();
                return new JArray(((JArray)route["splits"] ?? new JArray()).Select((split, i) => new JObject
                {
                    ["splitname"] = split["name"],
                    ["distance"] = split["distance"],
                    ["results"] = new JArray(rides.Where(a => ((JArray)a["splits"])?.Count > i).GroupBy(a => (int)a["userid"])
                            .Select(g => (userid: g.Key, time: g.Min(a => (long)a["splits"][i]))).OrderBy(t => t.time)
                            .Select((t, position) =>
                            {
                                var account = store.Account(t.userid);
                                return new JObject
                                {
                                    ["userid"] = t.userid, ["username"] = account?["username"], ["time"] = t.time, ["position"] = position + 1,
                                    ["avatar"] = account?["avatar"], ["usercountryid"] = account?["countryid"],
                                };
                            })),
                }));
            });
        }

        static JObject Route(ApiStore store, ApiRequest r) =>
            store.Find("routes", "id", r.RequireInt("routeid")) ?? throw ApiError.NotFound(4040, "Route");

        static IEnumerable<JObject> Rides(ApiStore store, JObject route) =>
            store.All("activities").Where(a => (int?)a["routeid"] == (int)route["id"] && a["duration"] != null);

        static bool IsFavourite(ApiStore store, ApiRequest r, JObject route) =>
            r.Account != null && store.All("favouriteroutes").Any(f => (int)f["userid"] == r.UserId && (int)f["routeid"] == (int)route["id"]);

        /// <summary>The overview of a route as lists send it: its lengths and slopes worked out from its geometry.</summary>
        internal static JObject Overview(ApiServer server, ApiRequest r, JObject route)
        {
            var points = ((JArray)route["geometry"] ?? new JArray()).Select(p => (d: (double)p["distance"], a: (double)p["altitude"])).ToList();
            var slopes = points.Zip(points.Skip(1), (p, q) => q.d > p.d ? (q.a - p.a) / (q.d - p.d) * 100 : 0).ToList();
            var ratings = server.Store.All("routeratings").Where(o => (int)o["routeid"] == (int)route["id"]).Select(o => (int)o["rating"]).ToList();
            string video = (string)route["video"];
            string file = video == null ? null : Path.Combine(server.Store.DataDir, video);
            return new JObject
            {
                ["id"] = route["id"], ["name"] = route["name"], ["countrycode"] = route["countrycode"],
                ["ownerid"] = route["ownerid"], ["owner"] = server.Store.Account((int)route["ownerid"])?["username"],
                ["length"] = points.Count > 0 ? points[points.Count - 1].d : 0,
                ["upclimb"] = (int)Math.Round(points.Zip(points.Skip(1), (p, q) => Math.Max(0, q.a - p.a)).Sum()),
                ["maxslope"] = slopes.DefaultIfEmpty(0).Max(),
                ["avgslope"] = points.Count > 1 && points[points.Count - 1].d > 0 ? (points[points.Count - 1].a - points[0].a) / points[points.Count - 1].d * 100 : 0,
                ["video"] = video == null ? JValue.CreateNull() : server.FileUrl(video), ["videosize"] = file != null && File.Exists(file) ? new FileInfo(file).Length : 0,
                ["certification"] = route["certification"] ?? "new",
                ["rating"] = ratings.Count == 0 ? 0 : (int)Math.Round(ratings.Average()),
                ["favourite"] = IsFavourite(server.Store, r, route),
                ["location"] = route["location"], ["arfileurl"] = server.FileUrl((string)route["arfile"]),
            };
        }

        static JObject Record(ApiStore store, JObject ride)
        {
            var account = store.Account((int)ride["userid"]);
            return new JObject
            {
                ["workoutid"] = ride["activityid"], ["userid"] = ride["userid"], ["username"] = account?["username"],
                ["date"] = ((DateTime)ride["starttime"]).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), ["duration"] = ride["duration"],
                ["speedavg"] = (double?)ride["speedavg"] / 3.6, ["poweravg"] = ride["poweravg"], ["heartavg"] = ride["heartavg"], ["devicename"] = ride["devicename"],
                ["useravatar"] = account?["avatar"], ["usersex"] = account?["sex"], ["usercountryid"] = account?["countryid"],
                ["careerlevel_name"] = account?["careerlevel"]?["name"], ["userweight"] = account?["weight"],
            };
        }

        internal static bool Contains(JToken value, string part) =>
            part == null || ((string)value ?? "").IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;

        internal static bool Within(JToken value, string from, string to)
        {
            double v = value == null || value.Type == JTokenType.Null ? 0 : (double)value;
            return (from == null || v >= double.Parse(from, CultureInfo.InvariantCulture)) && (to == null || v <= double.Parse(to, CultureInfo.InvariantCulture));
        }
    }
}
