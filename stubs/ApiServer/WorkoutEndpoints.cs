// Stands in for the Sydenor API server's workout (interval) endpoints: categories, lists and search, detail,
// favourites, passes, import of ERG/MRC files, rename and the TrainingPeaks workouts of the day, over the
// collections "intervalcategories" (id, order, name, picture), "intervals" (id, name, description, userid,
// intervaltypeid, rating, certification, categories, videourl, segments: duration, value, value2, text, mediatime;
// instructions: timefromstart, showtime, text; the imported ones also source or tpwodid), "favouriteintervals"
// (userid, intervalid), the rides of "activities" on a workout (intervalid, userid, starttime, duration, work, tss,
// if, poweravg, powermax, powermin, devicename) and "tpwods" (id, userid, completed, name, intervaltypeid, segments:
// a workout of the day of an account linked to TrainingPeaks, whose "tplink" holds the FTP set there).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class WorkoutEndpoints
    {
        const int Created = 2, Favourites = 3, TrainingPeaks = 11;
        const int TypePower = 0, TypePowerWeight = 1, TypeFtp = 2;

        public static void Map(ApiServer server)
        {
            var store = server.Store;

            server.Map("GET", "interval/categories", r => new JArray(store.All("intervalcategories").OrderBy(c => (int)c["order"])));

            server.Map("GET", "interval/list", r =>
            {
                IEnumerable<JObject> intervals = store.All("intervals");
                int category = int.TryParse(r["category"], out int c) ? c : 0;
                if (category == Favourites)
                    intervals = intervals.Where(o => IsFavourite(store, r, o));
                else if (category == Created || category == TrainingPeaks)
                    intervals = intervals.Where(o => (int?)o["userid"] == r.UserId && (o["tpwodid"] != null) == (category == TrainingPeaks));
                else if (category > 0)
                    intervals = intervals.Where(o => ((JArray)o["categories"] ?? new JArray()).Any(i => (int)i == category));
                var list = intervals.Select(o => Workout(store, r, o)).Where(o =>
                    RouteEndpoints.Contains(o["name"], r["name"]) && RouteEndpoints.Contains(o["username"], r["owner"])
                    && (r["video"] == null || o["videourl"].Type != JTokenType.Null)
                    && (r["intervaltypeid"] == null || (string)o["intervaltypeid"] == r["intervaltypeid"])
                    && RouteEndpoints.Within(o["duration"], r["durationfrom"], r["durationto"]) && RouteEndpoints.Within(o["tss"], r["tssfrom"], r["tssto"])
                    && RouteEndpoints.Within(o["rating"], r["rating"], null));
                return new JArray(list.Take(int.TryParse(r["limit"], out int limit) ? limit : 100));
            });

            server.Map("GET", "interval/detail", r => Workout(store, r, Interval(store, r)));

            server.Map("POST", "interval/link", r =>
            {
                var interval = Interval(store, r);
                if (!IsFavourite(store, r, interval))
                    store["favouriteintervals"].Add(new JObject { ["userid"] = r.UserId, ["intervalid"] = interval["id"] });
                return true;
            });

            server.Map("DELETE", "interval/link", r =>
            {
                var interval = Interval(store, r);
                foreach (var f in store.All("favouriteintervals").Where(f => (int)f["userid"] == r.UserId && (int)f["intervalid"] == (int)interval["id"]).ToList())
                    f.Remove();
                return true;
            });

            // The rides of a workout (of one rider when userid is given), by date.
            server.Map("GET", "interval/passes", r =>
            {
                var interval = Interval(store, r);
                var rides = store.All("activities").Where(a => (int?)a["intervalid"] == (int)interval["id"] && (r["userid"] == null || (int)a["userid"] == r.RequireInt("userid")));
                rides = r["orderdir"] == "desc" ? rides.OrderByDescending(a => (DateTime)a["starttime"]) : rides.OrderBy(a => (DateTime)a["starttime"]);
                return new JArray(rides.Take(int.TryParse(r["limit"], out int limit) ? limit : 100).Select(a =>
                {
                    var account = store.Account((int)a["userid"]);
                    return new JObject
                    {
                        ["workoutid"] = a["activityid"], ["userid"] = a["userid"], ["nickname"] = account?["username"], ["useravatar"] = account?["avatar"],
                        ["usercountryid"] = account?["countryid"], ["work"] = a["work"], ["tss"] = a["tss"], ["if"] = a["if"],
                        ["poweravg"] = a["poweravg"], ["powermax"] = a["powermax"], ["powermin"] = a["powermin"],
                        ["duration"] = (long)a["duration"] / 1000, ["device"] = a["devicename"],
                        ["date"] = ((DateTime)a["starttime"]).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    };
                }));
            });

            // A workout file (ERG in watts, MRC in percent of FTP), gzipped and in base64; the same file again gives the workout it made before.
            server.Map("POST", "interval/import", r =>
            {
                string text;
                try
                {
                    using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(r.Require("file"))), CompressionMode.Decompress))
                    using (var reader = new StreamReader(gzip, Encoding.UTF8))
                        text = reader.ReadToEnd();
                }
                catch (Exception e) when (e is FormatException || e is InvalidDataException)
                {
                    throw ApiError.Invalid(4060, "The file is not gzipped base64.");
                }
                string source = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
                var existing = store.All("intervals").FirstOrDefault(o => (int?)o["userid"] == r.UserId && (string)o["source"] == source);
                var interval = existing ?? ParseWorkoutFile(text, Path.GetFileNameWithoutExtension(r["filename"] ?? "Workout"))
                    ?? throw ApiError.Invalid(4061, "The file is not a workout file (ERG or MRC).");
                if (existing == null)
                {
                    interval["userid"] = r.UserId;
                    interval["source"] = source;
                    store.Add("intervals", "id", interval);
                }
                return new JObject { ["isnew"] = existing == null, ["interval"] = Workout(store, r, interval) };
            });

            server.Map("POST", "interval/rename", r =>
            {
                var interval = store.Find("intervals", "id", r.RequireInt("intervalid")) ?? throw ApiError.NotFound(4058, "Interval");
                interval["name"] = r.Require("name");
                interval["lastupdate"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                return true;
            });

            // The workouts of the day planned in the linked TrainingPeaks account; one that is no ride has no interval.
            server.Map("GET", "user/interval/tpwodlist", r => new JArray(TpWods(store, r).Where(w => r["include_unsupported"] == "1" || w["segments"] != null).Select(w => new JObject
            {
                ["id"] = w["id"], ["completed"] = w["completed"] ?? false, ["ftp_tp"] = r.Account["tplink"]["ftp"],
                ["interval"] = w["segments"] == null ? null : Workout(store, r, TpInterval(store, r, w) ?? FromWod(w)),
            })));

            server.Map("GET", "user/interval/tpwodimport", r =>
            {
                var wod = TpWods(store, r).FirstOrDefault(w => (long)w["id"] == long.Parse(r.Require("wodid"), CultureInfo.InvariantCulture)) ?? throw ApiError.NotFound(4059, "Workout of the day");
                if (wod["segments"] == null)
                    throw ApiError.Invalid(4062, "The workout of the day is no ride.");
                var interval = TpInterval(store, r, wod);
                if (interval == null)
                {
                    interval = FromWod(wod);
                    interval["userid"] = r.UserId;
                    interval["tpwodid"] = wod["id"];
                    store.Add("intervals", "id", interval);
                }
                return new JObject { ["interval"] = Workout(store, r, interval) };
            });
        }

        static JObject Interval(ApiStore store, ApiRequest r) =>
            store.Find("intervals", "id", r.RequireInt("intervalid")) ?? throw ApiError.NotFound(4058, "Interval");

        static bool IsFavourite(ApiStore store, ApiRequest r, JObject interval) =>
            store.All("favouriteintervals").Any(f => (int)f["userid"] == r.UserId && (int)f["intervalid"] == (int)interval["id"]);

        static IEnumerable<JObject> TpWods(ApiStore store, ApiRequest r)
        {
            if (r.Account["tplink"] == null)
                throw new ApiError(403, 5010, "not_authorized", "The account is not linked to TrainingPeaks.");
            return store.All("tpwods").Where(w => (int)w["userid"] == r.UserId);
        }

        static JObject TpInterval(ApiStore store, ApiRequest r, JObject wod) =>
            store.All("intervals").FirstOrDefault(o => (int?)o["userid"] == r.UserId && (long?)o["tpwodid"] == (long)wod["id"]);

        static JObject FromWod(JObject wod) =>
            new JObject { ["name"] = wod["name"], ["description"] = wod["description"], ["intervaltypeid"] = wod["intervaltypeid"], ["segments"] = wod["segments"].DeepClone() };

        /// <summary>
        /// The workout as the server sends it: its owner's name, duration, and intensity factor and TSS for the asking rider
        /// (from the quadratic mean of the segments' share of the rider's FTP).
        /// </summary>
        static JObject Workout(ApiStore store, ApiRequest r, JObject interval)
        {
            var segments = ((JArray)interval["segments"] ?? new JArray()).OfType<JObject>().ToList();
            double duration = segments.Sum(s => (double)s["duration"]);
            int type = (int)interval["intervaltypeid"];
            double ftp = (double?)r.Account["ftp"] ?? 0, weight = (double?)r.Account["weight"] ?? 0;
            Func<double, double> share = type == TypeFtp ? v => v / 100 : ftp <= 0 ? null : type == TypePower ? v => v / ftp : type == TypePowerWeight ? v => v * weight / ftp : (Func<double, double>)null;
            double intensity = share == null || duration <= 0 ? 0 : Math.Sqrt(segments.Sum(s => (double)s["duration"] * Math.Pow(share((double)s["value"]), 2)) / duration);
            return new JObject
            {
                ["id"] = interval["id"] ?? 0, ["name"] = interval["name"], ["description"] = interval["description"], ["intervaltypeid"] = type,
                ["userid"] = interval["userid"], ["username"] = interval["userid"] == null ? null : store.Account((int)interval["userid"])?["username"],
                ["rating"] = interval["rating"] ?? 0, ["certification"] = interval["certification"], ["videourl"] = interval["videourl"],
                ["lastupdate"] = interval["lastupdate"] ?? 0, ["isfavourite"] = interval["id"] != null && IsFavourite(store, r, interval),
                ["duration"] = duration, ["if"] = Math.Round(intensity, 3), ["tss"] = Math.Round(duration / 3600 * intensity * intensity * 100, 1),
                ["segments"] = new JArray(segments.Select((s, i) => new JObject
                {
                    ["id"] = i + 1, ["order"] = i, ["duration"] = s["duration"], ["value"] = s["value"], ["value2"] = s["value2"] ?? 0,
                    ["text"] = s["text"], ["mediatime"] = s["mediatime"] ?? 0,
                })),
                ["instructions"] = new JArray(((JArray)interval["instructions"] ?? new JArray()).Select((s, i) => new JObject
                {
                    ["id"] = i + 1, ["timefromstart"] = s["timefromstart"], ["showtime"] = s["showtime"], ["text"] = s["text"],
                })),
            };
        }

        /// <summary>
        /// An ERG (MINUTES WATTS) or MRC (MINUTES PERCENT) file: a header, then the course data as "minutes value" points;
        /// each step between two points becomes a segment at their mean value. Null when it is no such file.
        /// </summary>
        static JObject ParseWorkoutFile(string text, string fileName)
        {
            var lines = text.Split('\n').Select(l => l.Trim()).ToList();
            int data = lines.FindIndex(l => l.Equals("[COURSE DATA]", StringComparison.OrdinalIgnoreCase));
            string units = lines.FirstOrDefault(l => l.StartsWith("MINUTES ", StringComparison.OrdinalIgnoreCase))?.Substring(8).Trim().ToUpperInvariant();
            if (data < 0 || (units != "WATTS" && units != "PERCENT"))
                return null;
            var points = new List<(double minutes, double value)>();
            foreach (string line in lines.Skip(data + 1).TakeWhile(l => !l.StartsWith("[", StringComparison.Ordinal)).Where(l => l.Length > 0))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double minutes)
                    || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return null;
                points.Add((minutes, value));
            }
            var segments = points.Zip(points.Skip(1), (p, q) => (p, q)).Where(s => s.q.minutes > s.p.minutes)
                .Select(s => new JObject { ["duration"] = Math.Round((s.q.minutes - s.p.minutes) * 60, 1), ["value"] = (s.p.value + s.q.value) / 2 }).ToList();
            if (segments.Count == 0)
                return null;
            string description = lines.Where(l => l.StartsWith("DESCRIPTION", StringComparison.OrdinalIgnoreCase) && l.Contains('='))
                .Select(l => l.Substring(l.IndexOf('=') + 1).Trim()).FirstOrDefault(d => d.Length > 0);
            return new JObject
            {
                ["name"] = fileName, ["description"] = description, ["intervaltypeid"] = units == "WATTS" ? TypePower : TypeFtp, ["segments"] = new JArray(segments),
            };
        }
    }
}
