/*
 * Runs a warm-up ride to its finish on a clock the test moves, then checks the activity JSON the
 * controller writes to the rider's warmupFilePath. One frame runs before the rider is added, so
 * Start has installed the clocked Training. Then 40 steps each advance the clock by one second and
 * feed a 200 W power sample. After FinishRide the file is parsed, deleted and checked for user,
 * title, duration, power series, totals and time in the power zones.
 */
using System.IO;
using System.Linq;
using Assets.Scripts.Messaging.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ActivityTests
{
    /// <summary>
    /// It is static so that the controller's Training and the sample loop share it; each step adds
    /// one second, so 40 steps give the duration of 40 checked at the end.
    /// </summary>
    private static double now;

    // the warm-up controller on a clock the test moves
    private class ClockedFreeRideController : FreeRideTrainingController
    {
        protected override void Start()
        {
            base.Start();
            Training = new Training(() => now);
        }
    }

    private static Zones Zones(params double[] limits)
    {
        return new Zones { limits = limits };
    }

    [Fact]
    public void ActivityFileIsWrittenAtTheFinish()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
        var controller = new GameObject("WarmUp").AddComponent<ClockedFreeRideController>();
        controller.settingsController = new GameObject("Settings").AddComponent<SettingsController>();
        controller.activityType = ActivityType.Warmup;
        controller.RouteName = "Stelvio";
        PlayerLoop.RunFrame(0.02f);

        var rider = new FreeRideRealRider(new AddRiderData { ID = 42, name = "Ann", ftp = 200, warmupFilePath = path, powerZones = Zones(150, 250), heartRateZones = Zones(120, 160) });
        Assert.True(controller.AddRealRider(rider));
        controller.StartRide();
        for (int i = 0; i < 40; i++)
        {
            now += 1;
            controller.UpdateRealRider(rider.ID, new[] { new Sample(SampleType.Power, 200, now) });
            rider.LateUpdate();
        }
        controller.FinishRide();

        JObject json = JObject.Parse(File.ReadAllText(path));
        File.Delete(path);
        Assert.Equal(42, (int)json["userid"]);
        Assert.Equal("Warm Up - Stelvio", (string)json["title"]);
        Assert.Equal(0, (int)json["activitysourcetype"]);
        Assert.Equal(40, (double)json["duration"], 6);
        JToken power = json["timeseries"].Single(t => (int)t["meta"]["atributeid"] == (int)SampleType.Power);
        Assert.Equal(40, (int)power["meta"]["valuescount"]);
        Assert.All(power["data"].Skip(1), v => Assert.Equal(200, (double)v));
        Assert.Contains(json["totals"], t => (int)t["totalid"] == 53 && (double)t["value"] > 190);
        JToken watt = json["zones"].Single(z => (string)z["zoneid"] == "watt");
        Assert.Equal(39, (double)watt["profiles"][1]["time"], 6);      // 200 W lies in the second zone
    }
}
