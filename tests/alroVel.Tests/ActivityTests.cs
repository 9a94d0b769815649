/*
 * Activity tests against the test API server. Record builds and saves a ride as a training would,
 * and Upload imports it and synchronizes it until the server has it. Each test signs the account
 * in through a new file-based user manager. From there the tests reload the ride, download it in a
 * second data directory, delete it locally and remotely, or import the JSON files the external
 * ride client writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Activity;
using alroVel.Activity.Sponsorship;
using alroVel.Api;
using alroVel.Device.PedalData;
using alroVel.Training;
using alroVel.User;
using Newtonsoft.Json.Linq;
using Xunit;

namespace alroVel.Tests
{
    [Collection(TestDataDir.Collection)]
    public class ActivityTests
    {
        // A ride recorded as a training records it: a value of each attribute a second, the statistics, a save.
        private static dravivioActivity Record(dravivioActivityManager manager)
        {
            dravivioActivity activity = manager.CreateNewActivity();
            activity.ActivityName = "Evening ride";
            activity.TrainingType = dravivioTrainingType.FreeRide;
            // The start time is fixed, so later comparisons of StartTime can be exact.
            activity.StartTime = new DateTime(2025, 3, 1, 18, 0, 0);
            activity.Distance = 1200;
            activity.State = dravivioActivityState.Active;
            var power = new dravivioActivityTimeseries(dravivioAttribute.Power);
            var speed = new dravivioActivityTimeseries(dravivioAttribute.Speed);
            for (int i = 0; i < 120; i++)
            {
                // There are 120 samples, one a second: 10 at zero power, then 110 at 250 W.
                // Average power is 110 × 250 / 120 ≈ 229.2 W, and work is 27,500 J, which is 27.5.
                // The ten zero seconds make up ZeroWatsTime.
                power.AddValue(i < 10 ? 0 : 250);
                // The speed stays at 10 throughout. The server stores its average as 36, ten times
                // 3.6, while the downloaded info keeps 10.
                speed.AddValue(10);
            }
            activity.Timeseries.Add(power);
            activity.Timeseries.Add(speed);
            // Refresh fills the statistics that the reloaded info and activity are checked
            // against.
            activity.Statistic.Refresh(activity, true);
            activity.Save();
            return activity;
        }

        private static async Task Upload(dravivioActivityManager manager, dravivioActivity activity)
        {
            // Importing queues the activity for upload. The loop synchronizes up to 20 times,
            // stopping once the state reaches Finished.
            manager.ImportActivity(activity);
            for (int i = 0; i < 20 && activity.State != dravivioActivityState.Finished; i++)
            {
                Assert.True(await TestApiServer.Synchronize(activity));
            }
            // Fails the test if twenty passes did not finish the upload.
            Assert.Equal(dravivioActivityState.Finished, activity.State);
        }

        [Fact]
        public async Task RecordedActivityIsSavedListedAndLoadedAgainWithItsStatistics()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                Record(new dravivioActivityFileBasedManager(user));

                var manager = new dravivioActivityFileBasedManager(user);       // the app started again
                dravivioActivityInfo info = Assert.Single(manager.ActivityInfos);
                Assert.Equal("Evening ride", info.ActivityName);
                // 120 samples, one a second, span 119 seconds between the first and the last.
                Assert.Equal(119, info.DurationPrecise);
                Assert.Equal(110 * 250 / 120.0, info.StatisticAveragePower, 3);
                dravivioActivity activity = await manager.GetOrLoadActivity(info);
                Assert.Equal(dravivioActivityState.Import, activity.State);     // not uploaded yet: it will be at the next synchronization
                Assert.Equal(120, activity.GetTimeseries(dravivioAttribute.Speed).Values.Count);
                Assert.Equal(27.5, activity.Statistic.Work, 3);
                Assert.Equal(10, activity.Statistic.ZeroWatsTime.TotalSeconds);
                Assert.InRange(activity.Statistic.NormalizedPower, 240, 250);
                Assert.Equal(250, activity.Statistic.PowerPeaks[0].PeakValue);
            }
        }

        [Fact]
        public async Task UploadedActivityIsListedOnAnotherComputerAndDownloadedWithItsSamples()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                var manager = new dravivioActivityFileBasedManager(user);
                dravivioActivity activity = Record(manager);
                // A left-pedal packet of two byte arrays, 2 and 1 bytes long, is added at the
                // start time.
                activity.PedalData.Add(true, new dravivioBlePedalDataPacket(new[] { new byte[] { 7, 8 }, new byte[] { 9 } }, activity.StartTime));
                await Upload(manager, activity);
                // Once uploaded, the activity no longer counts as created locally.
                Assert.False(activity.CreatedLocaly);
                JObject stored = api.Store.Find("activities", "activityid", activity.Id);
                // A work of 27.5 reads as 28 when converted to an integer.
                Assert.Equal(28, (int)stored["work"]);
                Assert.Equal(36, (double)stored["speedavg"], 3);
                var left = new MemoryStream();
                // The pedaldata field holds a JSON string whose left entry is Base64 text of
                // gzip-compressed bytes. It is decoded and decompressed here.
                using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)JObject.Parse((string)stored["pedaldata"])["left"])), CompressionMode.Decompress))
                    gzip.CopyTo(left);
                // After an 8-byte time, the length 3 comes as the two bytes 3, 0, then the arrays'
                // bytes 7, 8 and 9 joined as one revolution.
                Assert.Equal(new byte[] { 3, 0, 7, 8, 9 }, left.ToArray().Skip(8));      // time, length and the revolution's bytes

                // Inside a fresh data directory, the same account starts with no local activities,
                // so the list can only come from the server.
                using (new TestDataDir())       // another computer
                {
                    var there = new dravivioActivityFileBasedManager(await api.SignIn(new dravivioUserFileBasedManager(), "anna"));
                    Assert.True(await TestApiServer.Synchronize(there.ActivityInfos));
                    dravivioActivityInfo info = Assert.Single(there.ActivityInfos, i => i.Id == activity.Id);
                    Assert.Equal(activity.StartTime, info.StartTime);
                    Assert.Equal(119, info.DurationPrecise);
                    Assert.Equal(10, info.StatisticAverageSpeed, 3);
                    dravivioActivity downloaded = await there.GetOrLoadActivity(info);
                    // Power must come back exactly. Speed is compared to 10 only within three
                    // decimal places.
                    Assert.Equal(activity.GetTimeseries(dravivioAttribute.Power).SerializeValues, downloaded.GetTimeseries(dravivioAttribute.Power).SerializeValues);
                    Assert.All(downloaded.GetTimeseries(dravivioAttribute.Speed).SerializeValues, v => Assert.Equal(10, v, 3));
                    Assert.Equal(activity.Statistic.NormalizedPower, downloaded.Statistic.NormalizedPower, 3);
                    Assert.Equal(250, downloaded.Statistic.PowerPeaks[0].PeakValue);
                    // The ten zero seconds fall in the first zone, none in the second, and the 110
                    // seconds at 250 W in the third, above its 230 W lower limit.
                    Assert.Equal(new[] { 10, 0, 110 }, downloaded.Statistic.PowerZonesStatistic.TimeInZones);      // in anna's zones up to 150, 230 and 500 W
                }

                // For a free ride, the test server answers with video content of unspecified type.
                dravivioSponsorship sponsorship = await manager.GetSponsorship(dravivioTrainingType.FreeRide, activity.Id);
                Assert.Equal(dravivioContentType.Video, sponsorship.ContentType);
                Assert.Equal(dravivioTrainingType.Unspecify, sponsorship.Type);
            }
        }

        [Fact]
        public async Task DeletedActivitiesAreGoneLocallyAndOnTheServer()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                var manager = new dravivioActivityFileBasedManager(user);
                dravivioActivity uploaded = Record(manager);
                await Upload(manager, uploaded);
                // This second recording is never uploaded, so it exists only as a local file.
                dravivioActivity local = Record(manager);
                string file = Path.Combine(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Activities").FullName, local.FileName);
                Assert.True(File.Exists(file));

                // Deleting the uploaded activity removes it on the server. Deleting the local one
                // removes its file.
                await manager.DeleteActivity(uploaded);
                await manager.DeleteActivity(local);
                await Assert.ThrowsAsync<dravivioApiNotFoundException>(() => manager.DeleteActivity(uploaded));     // gone from the server already: not found, which the app passes over
                Assert.Null(api.Store.Find("activities", "activityid", uploaded.Id));
                Assert.False(File.Exists(file));
                // A new manager reading the directory finds nothing, so both deletions reached the
                // disk.
                Assert.Empty(new dravivioActivityFileBasedManager(user).ActivityInfos);
                // Synchronizing again must not bring the deleted upload back from the server.
                Assert.True(await TestApiServer.Synchronize(manager.ActivityInfos));
                Assert.DoesNotContain(manager.ActivityInfos, i => i.Id == uploaded.Id);
            }
        }

        [Fact]
        public async Task ActivityFileOfTheUnityClientIsImportedAndABrokenOneSetAside()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                var manager = new dravivioActivityFileBasedManager(user);
                // The imported activity takes its device type from this saved device info.
                manager.SaveARActivityDeviceInfo(new dravivioArActivityDeviceInfo { TrainerType = "Trainer Simulator", CurrentFormula = true });

                // the files the app hands to the Unity client for the main ride and the warm-up, written as the client writes them
                string main = manager.GetARActivityFilePath("main"), warmUp = manager.GetARActivityFilePath("warmup");
                var samples = new Dictionary<global::SampleType, global::ActivitySamples>
                {
                    [global::SampleType.Power] = new global::ActivitySamples(),
                    [global::SampleType.Altitude] = new global::ActivitySamples(),
                };
                // Sixty power samples at 200 W and altitudes 100 to 159. One invalid power sample
                // follows, so the last power value becomes NaN while the average stays 200.
                for (int i = 0; i < 60; i++)
                {
                    samples[global::SampleType.Power].Add(200);
                    samples[global::SampleType.Altitude].Add(100 + i);
                }
                samples[global::SampleType.Power].AddInvalid();
                var zones = new global::Zones { limits = new double[] { 150, 250 } };
                var ride = new global::Activity
                {
                    // Normalized power, TSS and IF are NaN here, the way the client writes them
                    // when they are not computed.
                    userID = user.Id, name = "Stelvio", trainingType = global::TrainingType.Route, startTimeUTC = new DateTime(2025, 4, 2, 7, 30, 0, DateTimeKind.Utc),
                    routeId = 1, race = false, totalTime = 61, movingTime = 61, distance = 500, climb = 60, work = 12, normalizedPower = double.NaN, TSS = double.NaN,
                    IF = double.NaN, powerZones = zones, heartRateZones = zones, laps = new List<global::Lap>(), pauses = new List<global::Pause>(), allActivitySamples = samples,
                };
                // The main ride is serialized with fastJSON from the client's own object model.
                File.WriteAllText(main, fastJSON.JSON.ToJSON(ride.SerializeToJsonObject()));
                File.WriteAllText(warmUp, "{\"userid\": 1, \"timeseries\": [{\"meta\": {\"atributeid\": 6, \"inter");   // cut off

                // Importing takes both files. The main one becomes the only activity and its file
                // is removed. The broken warm-up adds nothing and is left under its name plus
                // ".err".
                manager.ImportAllTrainings();
                dravivioActivityInfo info = Assert.Single(manager.ActivityInfos);
                dravivioActivity activity = await manager.GetOrLoadActivity(info);
                Assert.Equal(dravivioActivityState.Import, activity.State);
                Assert.Equal(dravivioTrainingType.Route, activity.TrainingType);
                // The UTC start time is stored as local time.
                Assert.Equal(new DateTime(2025, 4, 2, 7, 30, 0, DateTimeKind.Utc).ToLocalTime(), activity.StartTime);
                Assert.Equal("Trainer Simulator", activity.DeviceType);
                Assert.Equal(159, activity.GetTimeseries(dravivioAttribute.Altitude).SerializeValues.Last());
                Assert.True(float.IsNaN(activity.GetTimeseries(dravivioAttribute.Power).SerializeValues.Last()));
                Assert.Equal(200, activity.GetAverageValue(dravivioAttribute.Power));
                Assert.False(File.Exists(main));
                Assert.False(File.Exists(warmUp));
                Assert.True(File.Exists(warmUp + ".err"));
            }
        }
    }
}
