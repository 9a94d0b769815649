// Stands in for the Sydenor API server's endpoints of the rides together and in 3D: online races (list, detail,
// registration, the race data each rider sends while racing and gets the others' back), the server's time, the
// multiplayer server of a 3D ride, and the Tacx licences of route files (the licence server refuses every code).
// Collections: "onlineraces" (id, name, routeid, starttime, duration in s, password, maxriders, devicefilter),
// "onlineriders" (raceid, userid, racenumber, status, distance, ridetime, speed, power, cadence, heartrate),
// "arinfo" (mpserver: the multiplayer server's "host:port") and "tacxlicences" (userid, product).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class RideEndpoints
    {
        const int RaceFull = 4059, RaceStarted = 4060, RaceFinished = 4061, WrongPassword = 4087;
        static readonly TimeSpan EnteringTime = TimeSpan.FromMinutes(10), DefaultDuration = TimeSpan.FromHours(2);
        static readonly string[] RiderFields = { "distance", "ridetime", "speed", "power", "cadence", "heartrate" };

        public static void Map(ApiServer server)
        {
            var store = server.Store;

            server.Map("GET", "ride/list", r => new JArray(store.All("onlineraces").Select(race => Race(server, r, race))));

            server.Map("GET", "ride/detail", r => Race(server, r, FindRace(store, r)));

            // Registration is open until the start.
            server.Map("POST", "ride/registration", r =>
            {
                var race = FindRace(store, r);
                CheckNotStarted(race);
                var riders = Riders(store, race).ToList();
                if (riders.Any(o => (int)o["userid"] == r.UserId))
                    return true;
                if ((string)race["password"] != null && r["password"] != (string)race["password"])
                    throw new ApiError(403, WrongPassword, "wrong_password", "The password of the race is wrong.");
                if (race["maxriders"] != null && riders.Count >= (int)race["maxriders"])
                    throw new ApiError(400, RaceFull, "race_full", "The race is full.");
                store["onlineriders"].Add(new JObject
                {
                    ["raceid"] = race["id"], ["userid"] = r.UserId, ["racenumber"] = riders.Select(o => (int)o["racenumber"]).DefaultIfEmpty(0).Max() + 1,
                    ["status"] = "registered",
                });
                return true;
            });

            server.Map("DELETE", "ride/registration", r =>
            {
                var race = FindRace(store, r);
                CheckNotStarted(race);
                foreach (var rider in Riders(store, race).Where(o => (int)o["userid"] == r.UserId).ToList())
                    rider.Remove();
                return true;
            });

            // A rider's data while racing; the answer is every rider's last data.
            server.Map("PUT", "ride/racedata", r =>
            {
                var race = FindRace(store, r);
                if (Status(store, race) == "finished")
                    throw new ApiError(400, RaceFinished, "race_finished", "The race has finished.");
                var rider = Riders(store, race).FirstOrDefault(o => (int)o["userid"] == r.UserId && (int)o["userid"] == r.RequireInt("gid"))
                    ?? throw new ApiError(403, 4032, "forbidden", "Not a rider of the race.");
                foreach (string field in RiderFields)
                    if (r[field] != null) rider[field] = double.Parse(r[field], System.Globalization.CultureInfo.InvariantCulture);
                rider["status"] = r["status"] ?? rider["status"];
                return new JObject { ["riders"] = new JArray(Riders(store, race).Select(o => Rider(store, o))) };
            });

            server.Map("GET", "server/time", r => new JObject { ["time"] = DateTime.UtcNow.ToString("o") }, ApiServer.Auth.Consumer);

            // The multiplayer server of a route's ride or a race (the same one here), or the general one.
            server.Map("GET", "ar/mpserver", r =>
            {
                if (r["routeid"] != null && store.Find("routes", "id", r.RequireInt("routeid")) == null)
                    throw ApiError.NotFound(4040, "Route");
                if (r["onlineraceid"] != null && store.Find("onlineraces", "id", r.RequireInt("onlineraceid")) == null)
                    throw ApiError.NotFound(4062, "Race");
                return new JObject { ["mpserver"] = store.All("arinfo").FirstOrDefault()?["mpserver"] };
            }, ApiServer.Auth.Consumer);

            server.Map("GET", "user/tacxlicences", r =>
                new JArray(store.All("tacxlicences").Where(l => (int)l["userid"] == r.UserId).Select(l => l["product"])));

            // The licence server: no licence code is taken.
            server.Map("POST", "user/tacxlicence", r =>
            {
                r.Require("product");
                r.Require("serialkey");
                return new JObject { ["success"] = false, ["code"] = "keyInvalid", ["message"] = "The licence code is not valid." };
            });
        }

        static JObject FindRace(ApiStore store, ApiRequest r) =>
            store.Find("onlineraces", "id", r.RequireInt("id")) ?? throw ApiError.NotFound(4062, "Race");

        static IEnumerable<JObject> Riders(ApiStore store, JObject race) =>
            store.All("onlineriders").Where(o => (int)o["raceid"] == (int)race["id"]);

        static DateTime Start(JObject race) => ((DateTime)race["starttime"]).ToUniversalTime();

        static void CheckNotStarted(JObject race)
        {
            if (DateTime.UtcNow >= Start(race))
                throw new ApiError(400, RaceStarted, "race_started", "The race has started already.");
        }

        /// <summary>Planned, entering (some minutes before the start), running, finished (its time is over or every rider finished).</summary>
        static string Status(ApiStore store, JObject race)
        {
            DateTime now = DateTime.UtcNow, start = Start(race);
            if (now < start - EnteringTime)
                return "planned";
            if (now < start)
                return "entering";
            var duration = race["duration"] != null ? TimeSpan.FromSeconds((double)race["duration"]) : DefaultDuration;
            var riders = Riders(store, race).ToList();
            bool allFinished = riders.Count > 0 && riders.All(o => (string)o["status"] == "finished" || (string)o["status"] == "dnf");
            return now < start + duration && !allFinished ? "running" : "finished";
        }

        static JObject Race(ApiServer server, ApiRequest r, JObject race)
        {
            var route = server.Store.Find("routes", "id", (int)race["routeid"]);
            return new JObject
            {
                ["id"] = race["id"], ["name"] = race["name"], ["starttime"] = Start(race).ToString("o"), ["status"] = Status(server.Store, race),
                ["passwordrequired"] = race["password"] != null && race["password"].Type != JTokenType.Null, ["devicefilter"] = race["devicefilter"] ?? 0,
                ["route"] = route == null ? null : RouteEndpoints.Overview(server, r, route),
                ["riders"] = new JArray(Riders(server.Store, race).Select(o => Rider(server.Store, o))),
            };
        }

        static JObject Rider(ApiStore store, JObject rider)
        {
            var account = store.Account((int)rider["userid"]);
            var json = new JObject
            {
                ["gid"] = rider["userid"], ["username"] = account?["username"], ["avatar"] = account?["avatar"], ["countrycode"] = account?["countryid"],
                ["racenumber"] = rider["racenumber"], ["status"] = rider["status"],
            };
            foreach (string field in RiderFields)
                json[field] = rider[field] ?? 0;
            return json;
        }
    }
}
