// Stands in for the Sydenor API server's activity (workout) endpoints: the import of a ride sent as the app's
// training-record XML, run as a process of the user in the background (its state in "processes": processid,
// userid, state, statedetail, result), the user's list, the detail with the time series and the statistics worked
// out from them, delete, and the sponsor's content shown after a ride ("sponsorships": activitytype, contenttype,
// content: a file of the data dir, sponsorurl, text). An imported ride joins "activities" with the fields the
// other endpoints read (userid, routeid, intervalid, starttime, duration in ms, distance, work, ascent, averages,
// tss, if) and what was uploaded: samples (atributeid, interval, data), laps, pauses, pedal data, device statistics.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class ActivityEndpoints
    {
        const int Speed = 2, HeartRate = 5, Power = 6;
        static readonly string[] SourceTypes = { "freeride", "route", "workout", "ftptest", "onlinerace", "outdoor" };
        static readonly (int seconds, string name)[] Peaks =
            { (5, "5 second PP"), (30, "30 second PP"), (60, "1 minute PP"), (300, "5 minute PP"), (1200, "20 minute PP"), (1800, "30 minute PP"), (3600, "60 minute PP") };
        static readonly int[] SurgeLimits = { 4, 6, 8, 10, 1000 };      // W/kg

        public static void Map(ApiServer server)
        {
            var store = server.Store;

            server.Map("POST", "workout/import", r =>
            {
                if (r.Require("ftype") != "native")
                    throw ApiError.Invalid(4031, "Unknown file type.");
                var process = new JObject { ["processid"] = ApiStore.NewSecret(), ["userid"] = r.UserId, ["state"] = "waiting" };
                store["processes"].Add(process);
                var upload = (file: r.Require("file"), compressed: r["compressed"] == "1", hours: int.TryParse(r["hoursoffset"], out int h) ? h : 0,
                    pedal: r["pedal_data"], statistics: r["statisticdata"]);
                JObject account = r.Account;
                Task.Run(() =>
                {
                    lock (store.Lock) process["state"] = "running";
                    try
                    {
                        XElement record;
                        using (var data = new MemoryStream(Convert.FromBase64String(upload.file)))
                        using (Stream xml = upload.compressed ? new GZipStream(data, CompressionMode.Decompress) : data)
                            record = XElement.Load(xml);
                        JObject activity = FromRecord(record, account, upload.hours);
                        activity["pedaldata"] = upload.pedal;
                        activity["statisticdata"] = upload.statistics;
                        lock (store.Lock)
                        {
                            store.Add("activities", "activityid", activity);
                            process["state"] = "succeeded";
                            process["result"] = new JObject { ["workoutid"] = activity["activityid"] };
                        }
                    }
                    catch (Exception e)
                    {
                        lock (store.Lock)
                        {
                            process["state"] = "failed";
                            process["statedetail"] = e.Message;
                        }
                    }
                });
                return process["processid"];
            });

            server.Map("GET", "user/workout/list", r => new JArray(store.All("activities").Where(a => (int)a["userid"] == r.UserId).Select(Info)));

            // Any ride: the app also downloads other riders' rides of a route record as virtual partners.
            server.Map("GET", "workout/detail", r =>
            {
                var activity = Activity(store, r);
                var detail = Info(activity);
                foreach (string field in new[] { "userid", "routeid", "intervalid", "devicename", "currentweight", "currentftp", "raceMode", "onlineraceid", "laps" })
                    detail[field] = activity[field];
                detail["sportid"] = 8;
                detail["virtualrouteid"] = activity["routeid"];
                detail["devicetype"] = activity["devicename"];
                var ids = (r["timeseriesids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                var series = ((JArray)activity["samples"] ?? new JArray()).Where(s => ids.Count == 0 || ids.Contains((int)s["atributeid"]));
                detail["timeseries"] = Encode(new JArray(series.Select(s => new JObject
                {
                    ["meta"] = new JObject { ["atributeid"] = s["atributeid"], ["interval"] = s["interval"], ["valuescount"] = s["data"].Count() },
                    ["data"] = (int)s["atributeid"] == Speed ? new JArray(s["data"].Select(v => (double)v * 3.6)) : s["data"],
                })));
                double[] power = Values(activity, Power);
                double step = (double?)((JArray)activity["samples"])?.FirstOrDefault(s => (int)s["atributeid"] == Power)?["interval"] / 1000 ?? 1;   // s between two values
                detail["peakPower"] = new JArray(Peaks.Select(p => new JObject
                {
                    [p.name] = (int)Math.Round(Averages(power, (int)Math.Ceiling(p.seconds / step)).DefaultIfEmpty(0).Max()) + " W",
                }));
                double weight = (double?)activity["currentweight"] ?? 0;
                detail["surge"] = new JArray(SurgeLimits.Zip(SurgeLimits.Skip(1), (from, to) => new JObject
                {
                    [from + "-" + to + " W/kg"] = Surges(power, from * weight, to * weight, step),
                }));
                var zones = store.Account((int)activity["userid"])?["zones"];
                detail["zones"] = new JObject { ["power"] = TimeInZones(activity, Power, zones?["power"]), ["hr"] = TimeInZones(activity, HeartRate, zones?["hr"]) };
                return detail;
            });

            server.Map("DELETE", "workout/detail", r =>
            {
                var activity = Activity(store, r);
                if ((int)activity["userid"] != r.UserId)
                    throw new ApiError(403, 4032, "forbidden", "Not your activity.");
                store["activities"].Remove(activity);
                return true;
            });

            // The sponsor's content for a kind of ride, or the default one.
            server.Map("GET", "workout/sponsorship", r =>
            {
                var sponsorship = store.All("sponsorships").Where(s => (string)s["activitytype"] == r["activitytype"] || (string)s["activitytype"] == "default")
                    .OrderBy(s => (string)s["activitytype"] == "default").FirstOrDefault() ?? throw ApiError.NotFound(4033, "Sponsorship");
                return new JObject
                {
                    ["activitytype"] = sponsorship["activitytype"], ["contenttype"] = sponsorship["contenttype"],
                    ["contenturl"] = server.FileUrl((string)sponsorship["content"]), ["sponsorurl"] = sponsorship["sponsorurl"], ["text"] = sponsorship["text"],
                };
            });
        }

        static JObject Activity(ApiStore store, ApiRequest r) =>
            store.Find("activities", "activityid", r.RequireInt("workoutid")) ?? throw ApiError.NotFound(404, "Activity");

        /// <summary>A stored ride from the app's training record; its start comes in the app's local time and is kept in UTC.</summary>
        static JObject FromRecord(XElement record, JObject account, int hoursOffset)
        {
            var samples = new JArray(record.Element("samples").Elements("Sample").Select(s => new JObject
            {
                ["atributeid"] = (int)s.Attribute("attribute"),
                ["interval"] = (int)s.Attribute("interval"),
                ["data"] = new JArray(s.Elements("v").OrderBy(v => (int)v.Attribute("i")).Select(v => XmlConvert.ToDouble(v.Value))),
            }));
            double raceTime = (double?)record.Element("racetime") ?? 0;
            double seconds = raceTime > 0 ? raceTime : samples.Select(s => (s["data"].Count() - 1) * (int)s["interval"] / 1000.0).DefaultIfEmpty(0).Max();
            var activity = new JObject
            {
                ["userid"] = account["userid"],
                ["starttime"] = DateTimeOffset.Parse((string)record.Element("start"), CultureInfo.InvariantCulture).UtcDateTime,
                ["hoursoffset"] = hoursOffset,
                ["duration"] = (long)Math.Round(seconds * 1000),
                ["distance"] = (double?)record.Element("dist") ?? 0,
                ["ascent"] = (double?)record.Element("ascent") ?? 0,
                ["work"] = (long?)record.Element("WorkKJ") ?? 0,
                ["title"] = (string)record.Element("trainingName"),
                ["activitysourcetype"] = Array.IndexOf(SourceTypes, (string)record.Element("ActivityBaseType")),
                ["activitytype"] = (string)record.Element("ActivityType"),
                ["devicename"] = (string)record.Element("device"),
                ["raceMode"] = raceTime > 0,
                ["onlineraceid"] = Math.Max(0, (int?)record.Element("NetRaceID") ?? 0),
                ["currentweight"] = account["weight"],
                ["currentftp"] = account["ftp"],
                ["samples"] = samples,
                ["laps"] = new JArray(record.Element("Sections")?.Elements("Section").Select(l => new JObject
                {
                    ["starttime"] = (double)l.Element("Start"), ["endtime"] = (double)l.Element("End"), ["laptitle"] = (string)l.Element("Name"),
                    ["startdist"] = (double)l.Element("DistanceStart"), ["enddist"] = (double)l.Element("DistanceEnd"),
                })),
                ["pauses"] = new JArray(record.Element("TrainingPauses")?.Elements("Pause").Select(p => new JObject
                {
                    ["start"] = (double)p.Element("Start"), ["duration"] = (double)p.Element("Duration"),
                })),
            };
            foreach (var (field, element) in new[] { ("routeid", "track"), ("intervalid", "workoutid") })
                if (((int?)record.Element(element) ?? 0) > 0)
                    activity[field] = (int)record.Element(element);
            var valid = new Func<int, double[]>(id => Values(activity, id).Where(v => !double.IsNaN(v)).ToArray());
            foreach (var (field, values) in new[] { ("speedavg", valid(Speed).Select(v => v * 3.6).ToArray()), ("heartavg", valid(HeartRate)), ("poweravg", valid(Power)) })
                if (values.Length > 0)
                    activity[field] = values.Average();
            if (valid(Power).Length > 0)
            {
                activity["powermax"] = valid(Power).Max();
                activity["powermin"] = valid(Power).Min();
            }
            double ftp = (double?)account["ftp"] ?? 0;
            double intensity = ftp > 0 ? NormalizedPower(Values(activity, Power)) / ftp : 0;
            activity["if"] = intensity;
            activity["tss"] = seconds / 3600 * 100 * intensity * intensity;
            return activity;
        }

        /// <summary>A ride as the list gives it: its duration in s, its start in the rider's local time, averages and totals.</summary>
        static JObject Info(JObject activity)
        {
            var samples = (JArray)activity["samples"];
            var aggregates = samples != null
                ? samples.Select(s =>
                {
                    var values = s["data"].Select(v => (double)v).Where(v => !double.IsNaN(v)).DefaultIfEmpty(0).ToList();
                    double unit = (int)s["atributeid"] == Speed ? 3.6 : 1;
                    return new JObject { ["aggregateid"] = s["atributeid"], ["min"] = values.Min() * unit, ["max"] = values.Max() * unit, ["avg"] = values.Average() * unit };
                })
                : new[] { (Power, "poweravg"), (HeartRate, "heartavg"), (Speed, "speedavg") }.Where(a => activity[a.Item2] != null)
                    .Select(a => new JObject { ["aggregateid"] = a.Item1, ["avg"] = activity[a.Item2] });
            double[] power = Values(activity, Power);
            int zeroTime = power.Count(p => p <= 0);
            return new JObject
            {
                ["workoutid"] = activity["activityid"],
                ["title"] = activity["title"],
                ["starttime"] = ((DateTime)activity["starttime"]).AddHours((int?)activity["hoursoffset"] ?? 0).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["duration"] = (long)activity["duration"] / 1000.0,
                ["distance"] = activity["distance"] ?? 0,
                ["activitysourcetype"] = activity["activitysourcetype"],
                ["aggregates"] = new JArray(aggregates),
                ["totals"] = new JArray(new[] { (52, activity["work"] ?? 0), (53, NormalizedPower(power)), (54, zeroTime), (55, power.Length > 0 ? (double)zeroTime / power.Length : 0),
                    (56, activity["tss"] ?? 0), (57, activity["if"] ?? 0) }.Select(t => new JObject { ["totalid"] = t.Item1, ["value"] = t.Item2 })),
            };
        }

        static double[] Values(JObject activity, int attribute) =>
            ((JArray)activity["samples"])?.Where(s => (int)s["atributeid"] == attribute).SelectMany(s => s["data"]).Select(v => (double)v).ToArray() ?? new double[0];

        /// <summary>The averages over each window of the given length (a missing value counts as 0).</summary>
        static double[] Averages(double[] values, int window) =>
            Enumerable.Range(0, Math.Max(0, values.Length - window + 1)).Select(i => values.Skip(i).Take(window).Sum(v => double.IsNaN(v) ? 0 : v) / window).ToArray();

        /// <summary>The mean of the 30 s average power to the 4th, to the 1/4th.</summary>
        static double NormalizedPower(double[] power) =>
            power.Length < 30 ? 0 : Math.Pow(Averages(power, 30).Average(v => Math.Pow(v, 4)), 0.25);

        /// <summary>How often the power (a value each <paramref name="step"/> s) stayed within [from, to) for 3 s or more.</summary>
        static int Surges(double[] power, double from, double to, double step) =>
            string.Concat(power.Select(p => p >= from && p < to ? '1' : '0')).Split('0').Count(run => run.Length * step >= 3);

        /// <summary>The seconds in each of the rider's zones: a value is in the first zone whose threshold it does not pass, or in the last.</summary>
        static JArray TimeInZones(JObject activity, int attribute, JToken zones)
        {
            if (zones == null || !zones.Any())
                return null;
            var limits = zones.Select(z => (double)z["abs"]).ToList();
            var seconds = new double[limits.Count];
            foreach (var s in ((JArray)activity["samples"] ?? new JArray()).Where(s => (int)s["atributeid"] == attribute))
                foreach (double v in s["data"].Select(v => (double)v).Where(v => !double.IsNaN(v)))
                    seconds[Math.Min(limits.TakeWhile(l => l < v).Count(), limits.Count - 1)] += (int)s["interval"] / 1000.0;
            return new JArray(seconds.Select(t => (int)Math.Round(t)));
        }

        /// <summary>JSON gzipped in base64 without the first 8 bytes of the gzip header, which the app puts back itself.</summary>
        static string Encode(JToken json)
        {
            using (var mem = new MemoryStream())
            {
                using (var gzip = new GZipStream(mem, CompressionLevel.Optimal, true))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(mem.ToArray(), 8, (int)mem.Length - 8);
            }
        }
    }
}
