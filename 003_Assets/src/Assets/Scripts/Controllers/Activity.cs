/*
 * Turns the ride data held in the public fields into a tree of dictionaries and lists that a JSON
 * serializer can write. SerializeToJsonObject is the entry point. It copies the scalar fields and
 * then calls the section builders for laps, time series, pauses, totals and zones, each of which
 * returns a list of dictionaries. The fields are filled in before serialization. Laps, pauses,
 * allActivitySamples and both zone sets are dereferenced without null checks, so a caller must set
 * each of them.
 */
using System;
using System.Collections.Generic;

public class Activity {
    private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

    public int userID;
    public string name;
    public ActivityType activityType;
    public TrainingType trainingType;
    public DateTime startTimeUTC;
    public int routeId;
    public bool race;
    public double totalTime;
    public double movingTime;
    public double distance;
    public double climb;
    public double work; //kJ
    public double normalizedPower;
    public double TSS;//Training Stress Score
    public double IF;//Intensity Factor
    public Zones powerZones;
    public Zones heartRateZones;
    public List<Lap> laps;
    public List<Pause> pauses;
    public Dictionary<SampleType, ActivitySamples> allActivitySamples;

    /// <summary>
    /// Key names and their spelling are the output format, so renaming a key changes the written
    /// file. The sportid value is a fixed constant and does not come from any field.
    /// </summary>
    public Dictionary<string, object> SerializeToJsonObject() {
        Dictionary<string, object> json = new Dictionary<string, object>();
        json.Add("userid", userID);
        json.Add("sportid", 8);
        // The start time is stored in UTC but written as local time of the machine running the
        // code. The offset on the next lines is taken from that same local value, so the two stay
        // consistent.
        DateTime startTimeLocal = startTimeUTC.ToLocalTime();
        json.Add("starttime", startTimeLocal.ToString(DateTimeFormat));
        TimeSpan timeSpan = new DateTimeOffset(startTimeLocal).Offset;
        // Only the whole-hour part of the offset is written, so an offset of +05:30 is written as
        // 5.
        json.Add("timezoneoffset", timeSpan.Hours);
        json.Add("distance", distance);
        json.Add("virtualrouteid", routeId);
        json.Add("title", name);
        json.Add("activitysourcetype", (int) trainingType);
        json.Add("duration", totalTime);
        json.Add("duration_moving", movingTime);
        // The count is read from the same list that SerializeLapsToApiJsonObject walks, so
        // lapcount matches the number of lap entries.
        json.Add("lapcount", laps.Count);
        json.Add("laps", SerializeLapsToApiJsonObject());
        json.Add("timeseries", SerializeSamplesToApiJsonObject());
        json.Add("trainingPauses", SerializePausesToJsonObject());
        json.Add("raceMode", race);
        json.Add("totals", SerializeTotalsToApiJsonObject());
        json.Add("zones", SerializeZonesToApiJsonObject());
        return json;
    }

    /// <summary>
    /// Builds one time-series entry per sample type present in allActivitySamples. An empty
    /// dictionary gives an empty list.
    /// </summary>
    public List<object> SerializeSamplesToApiJsonObject() {
        List<object> json = new List<object>();
        var allKeys = allActivitySamples.Keys;
        foreach (SampleType key in allKeys) {
            ActivitySamples activitySamples = allActivitySamples[key];
            //meta = "{ 'atributeid'=6, 'interval'=1000, 'valuescount'=67}"
            Dictionary<string, object> meta = new Dictionary<string, object>();
            // The attribute id is the numeric value of the SampleType key.
            meta.Add("atributeid", (int)key);
            // The interval is a fixed 1000 for every series and is not derived from the samples
            // themselves.
            meta.Add("interval", 1000);
            meta.Add("valuescount", activitySamples.Count);
            Dictionary<string, object> timeSeriesEntry = new Dictionary<string, object>();
            timeSeriesEntry.Add("meta", meta);
            //data = "[0, 0, 0, 0, 0, 3, 129, 134...]"
            timeSeriesEntry.Add("data", activitySamples.Data);
            json.Add(timeSeriesEntry);
        }
        return json;
        /*==================================================================
        * timeseries = "[
            {
            'data': [0, 0, 0, 0, 0],
            'meta': {
                'atributeid': 6,
                'interval': 1000,
                'valuescount': 67
                }
            }
        ]"      
        */
    }

    /// <summary>
    /// Produces one entry per lap, in list order, with the lap's time and distance bounds and one
    /// aggregate per sample type that has statistics. A lap with no statistics gets an empty
    /// aggregates list.
    /// </summary>
    public List<object> SerializeLapsToApiJsonObject() {
        List<object> json = new List<object>();
        foreach (Lap lap in this.laps) {
            Dictionary<string, object> jsonLap = new Dictionary<string, object>();
            jsonLap.Add("starttime", lap.StartTime);
            jsonLap.Add("endtime", lap.EndTime);
            jsonLap.Add("startdist", lap.StartDistance);
            jsonLap.Add("enddist", lap.EndDistance);
            jsonLap.Add("laptitle", lap.Name);
            List<Dictionary<string, object>> jsonAggregates = new List<Dictionary<string, object>>();
            foreach (SampleType key in lap.SamplesStatistics.Keys) {
                SamplesStatistics statistics = lap.SamplesStatistics[key];
                Dictionary<string, object> aggregate = new Dictionary<string, object>();
                // The aggregate id is the numeric SampleType value, the same numbering that
                // atributeid uses in the time series.
                aggregate.Add("aggregateid", (int)key);
                aggregate.Add("min", statistics.minimum);
                aggregate.Add("max", statistics.maximum);
                aggregate.Add("avg", statistics.average);
                jsonAggregates.Add(aggregate);
            }
            jsonLap.Add("aggregates", jsonAggregates);
            json.Add(jsonLap);
        }
        return json;
        /*==================================================================
        * laps = "[
            {
                'starttime': 3, 
                'endtime': 60, 
                'startdist': 0, 
                'enddist': 0.0, 
                'laptitle': '', 
                'aggregates': [
                    {'aggregateid': 5, 'min': 82.0, 'max': 85.0, 'avg': 84.0},
                    {'aggregateid': 6, 'min': 0.0, 'max': 131.0, 'avg': 105.0}
                ]
            }
        ]"
        */
    }

    /// <summary>
    /// Each pause becomes an entry with its start time and duration. An empty pause list writes an
    /// empty array.
    /// </summary>
    public List<object> SerializePausesToJsonObject() {
        List<object> json = new List<object>();
        foreach (Pause pause in this.pauses) {
            Dictionary<string, object> entry = new Dictionary<string, object>();
            entry.Add("startTime", pause.StartTime);
            entry.Add("duration", pause.Duration);
            json.Add(entry);
        }
        return json;
        /*==================================================================
        * "trainingPauses" : "[
            {
                'startTime'=10,
                'duration'=30, 
            }
        ]"
        */
    }

    /// <summary>
    /// Gathers the five scalar totals this class holds, keyed by the Total enum, and emits only
    /// those that are not NaN. For example, if TSS is NaN, no entry with totalid 56 appears.
    /// </summary>
    public List<object> SerializeTotalsToApiJsonObject() {
        List<object> json = new List<object>();
        // Only five of the eight Total values are assigned here, so Calories, Descent and
        // ZeroWattsTime never reach the output.
        Dictionary<Total, double> totals = new Dictionary<Total, double>();
        totals[Total.Climb] = climb;
        totals[Total.Work] = work;
        totals[Total.NormalizedPower] = normalizedPower;
        totals[Total.TSS] = TSS;
        totals[Total.IF]= IF;
        foreach (Total key in totals.Keys) {
            double value = totals[key];
            if (!double.IsNaN(value)) //Only existing values should be appended to json array
            {
                Dictionary<string, object> entry = new Dictionary<string, object>();
                // totalid is the enum's numeric value, so Work is written as 52 and IF as 57.
                entry.Add("totalid", (int)key);
                entry.Add("value", totals[key]);
                json.Add(entry);
            }
        }
        return json;
        /*==================================================================
        * totals= "[
            {
                'totalid': 2,
                'value': 3
            },
            {
                'totalid': 1,
                'value': 80
            }
        ]"

        TotalIds: 
            Climb = 2, Descent = 3, Work = 52, NormalizedPower = 53, ZeroWattsTime = 54, TSS = 56, IF = 57
        */
    }

    /// <summary>
    /// The output always holds exactly two entries: the power zones under "watt" first and the
    /// heart-rate zones under "heart" second.
    /// </summary>
    public List<object> SerializeZonesToApiJsonObject() {
        List<object> json = new List<object>();
        json.Add(SerializeZonesToApiJsonObject("watt", this.powerZones));
        json.Add(SerializeZonesToApiJsonObject("heart", this.heartRateZones));
        return json;
        /*==================================================================
        * zones="[
            {
            'zoneid': 'watt',
            'profiles': [
                {
                'id': 1,
                'threshold': 80,
                'time': 47
                },
                {
                'id': 3,
                'threshold': 198,
                'time': 127
                },
                {
                'id': 5,
                'threshold': 367,
                'time': 41
                }
                ]
            },
            {
            'zoneId': 'heart',
            'profiles': [
                {
                'id': 1,
                'threshold': 103,
                'time': 201
                },
                {
                'id': 2,
                'threshold': 123,
                'time': 14
                },
                {
                'id': 5,
                'threshold': 183,
                'time': 0
                }
                ]
            }
            ]"
        */
    }

    /// <summary>
    /// Builds one zone block with ZoneCount - 1 profiles, numbered from 1, each carrying
    /// UpperLimit(i) as its threshold. The last profile gets the time of the last two zones added
    /// together. With ZoneCount 6, i runs from 0 to 4, ids 1 to 5 are written, and profile 5 gets
    /// TimeInZone(4) + TimeInZone(5). A ZoneCount of 1 or less gives an empty profile list.
    /// </summary>
    public static Dictionary<string, object> SerializeZonesToApiJsonObject(string zoneID, Zones zones) {
        Dictionary<string, object> json = new Dictionary<string, object>();
        json.Add("zoneid", zoneID);
        List<object> profiles = new List<object>();
        for (int i = 0; i < zones.ZoneCount - 1; i++) {
            Dictionary<string, object> profile = new Dictionary<string, object>();
            profile.Add("id", i + 1);
            profile.Add("threshold", zones.UpperLimit(i));
            // Every profile except the last carries only its own zone's time.
            if (i < zones.ZoneCount - 2) {
                profile.Add("time", zones.TimeInZone(i));
            } else {
                //Add the 5th and 6th Zone time as time for 5th Zone when zones are defined as 5
                profile.Add("time", zones.TimeInZone(i) + zones.TimeInZone(i + 1));
            }
            profiles.Add(profile);
        }
        json.Add("profiles", profiles);
        return json;
    }

    /// <summary>
    /// Each member's numeric value is the totalid written to the JSON, so changing a value changes
    /// the output.
    /// </summary>
    private enum Total {
        Calories = 1,
        Climb = 2,
        Descent = 3,
        Work = 52,
        NormalizedPower = 53,
        ZeroWattsTime = 54,
        TSS = 56,
        IF = 57,
    }
}
