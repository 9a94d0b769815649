/*
 * Drives each kind of ride end to end against the local API server replacement. Each test signs a
 * user in through TestApiServer, which also gives it a fresh data dir, then downloads what the
 * ride needs (a route, workout, route record or race). It builds the training with its members and
 * steps it through start, pause, skip and end, polling changing values with WaitFor. Assertions
 * then check the members' values, the saved activity or the server's store. The backend's
 * configuration is static and shared, so the class sits in the data dir collection, which keeps
 * xUnit from running it in parallel with the other tests there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Activity;
using alroVel.AR;
using alroVel.Device;
using alroVel.OnlineRace;
using alroVel.Route;
using alroVel.Route.RouteRecords;
using alroVel.Route.Rlv;
using alroVel.Synchronization;
using alroVel.Tacx;
using alroVel.Training;
using alroVel.Training.FTPTest;
using alroVel.Training.Freeride;
using alroVel.Training.NetRace;
using alroVel.Training.Profile;
using alroVel.Training.VirtualPartner;
using alroVel.Training.Workout;
using alroVel.User;
using alroVel.Workout;
using Kettler;
using Newtonsoft.Json.Linq;
using Xunit;
using static alroVel.Tests.DeviceTests;
using static alroVel.Tests.DeviceTransportTests;

namespace alroVel.Tests
{
    /// <summary>
    /// Rides as the app starts them, of a signed-in user on the simulator trainer.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class TrainingTests
    {
        /// <summary>
        /// Signs in the fixed account with a new file-based users manager, enables the device
        /// manager the simulator is connected to, and connects it. MockDeviceAsReal is raised only
        /// around ConnectSimulator and set back to false in the finally, so the global setting does
        /// not reach later tests, even when connecting throws.
        /// </summary>
        private static async Task<dravivioUser> SignInOnSimulator(TestApiServer api, bool sensors = false)
        {
            dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
            user.SetDeviceManagerEnable(true);
            dravivioApplicationBackendConfig.MockDeviceAsReal = sensors;     // the simulator's power meter and heart rate strap too
            try
            {
                ConnectSimulator(user.DeviceManager);
            }
            finally
            {
                dravivioApplicationBackendConfig.MockDeviceAsReal = false;
            }
            return user;
        }

        /// <summary>
        /// With the extra sensors on, the rider has the trainer and a separate power meter. The
        /// test checks that the member's power comes from the meter alone. It then rides route 1
        /// through a lap, a pause, a skip near the end and the finish, and checks the saved
        /// activity and its timeseries.
        /// </summary>
        [Fact]
        public async Task RouteIsRiddenOnItsSlopesWithALapPauseAndFinishAndTheActivityIsSaved()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await SignInOnSimulator(api, true);
                // Single picks the one device that is not the trainer and reports power, so the
                // test fails if the simulator adds none or more than one.
                dravivioDevice powerMeter = user.DeviceManager.Devices.Single(d => !d.DeviceInfo.IsTrainer && d.DeviceInfo.SupportedAttributes.Contains(dravivioAttribute.Power));
                dravivioRoute route = await new dravivioRouteFileBasedManager(user).GetOrDownloadRoute(1);
                var activities = new dravivioActivityFileBasedManager(user);
                var training = new dravivioTrainingProfile(route, false);
                var rider = new dravivioTrainingProfileLocalUser(training, user, activities);
                training.AddMember(rider);
                Assert.True(training.Start());

                // Past 20 m the rider is well inside the first 500 m, where 30 / 500 gives the 6 %
                // asserted next.
                WaitFor(() => rider.Distance, d => d > 20);
                Assert.Equal(6, rider.Slope, 3);            // 30 m up on the first 500 m
                var powers = new List<dravivioDevice>();
                // The handler is added after the start, so it only records values from the running
                // ride. The list is locked because the handler and the WaitFor poll on the test's
                // thread can touch it at the same time.
                rider.ValueChanged += (member, value) => { if (value.Attribute == dravivioAttribute.Power) lock (powers) powers.Add(((dravivioDeviceAttributeValue)value).Device); };
                WaitFor(() => { lock (powers) return powers.Count; }, n => n >= 8);
                lock (powers)
                    Assert.All(powers, device => Assert.Same(powerMeter, device));      // the trainer's power beside it is not the rider's
                // CreateLap closes the first lap; the lap still open at the end becomes the
                // second, which is why the activity has two.
                Assert.True(rider.CreateLap());

                // Pause is followed by a 500 ms sleep so a tick already under way lands before the
                // distance is read; a full second later it must not have moved.
                Assert.True(training.Pause());
                Thread.Sleep(500);
                double paused = rider.Distance;
                Thread.Sleep(1000);
                Assert.Equal(paused, rider.Distance);
                Assert.True(training.Resume());

                // Skipping to 980 m of the 1000 m route lands past the 500 m slope change and
                // leaves only 20 m, so the finish comes within seconds.
                Assert.True(rider.SkipToDistance(980));
                Assert.Equal(4, rider.Slope, 3);            // 20 m up on the last 500 m
                WaitFor(() => rider.InFinish, finished => finished);
                // At the finish the distance is held at exactly the route's 1000 m, with no
                // overshoot from the last tick.
                Assert.Equal(1000, rider.Distance);
                Assert.True(rider.FinishTime > TimeSpan.Zero);
                Assert.True(training.End());

                dravivioActivity activity = rider.Activity;
                Assert.Equal(dravivioActivityState.Import, activity.State);
                Assert.Equal(1, activity.VirtualRouteId);
                Assert.Equal(dravivioTrainingType.Route, activity.TrainingType);
                Assert.Equal(2, activity.Laps.Count);
                Assert.True(activity.Laps[0].EndDistance > 0);
                // The pause runs from Pause to Resume across both sleeps, 0.5 s + 1 s, so it lasts
                // at least 1.5 s.
                Assert.True(Assert.Single(activity.Pauses).Duration >= 1.5);
                // For example, 37.8 s elapsed gives 37 whole seconds of samples and a duration of
                // 37 s.
                Assert.Equal(Math.Floor(training.ElapsedTime), activity.DurationPrecise.TotalSeconds);     // a sample at each second ridden from 0
                float[] distances = activity.GetTimeseries(dravivioAttribute.Distance).SerializeValues;
                float[] slopes = activity.GetTimeseries(dravivioAttribute.Slope).SerializeValues;
                Assert.Equal(distances.Length, slopes.Length);
                // For example, a sample at 420 m must show a slope of 6, one at 620 m a slope of
                // 4, and the first sample at 0 m a slope of 0.
                for (int i = 0; i < distances.Length; i++)
                    Assert.Equal(distances[i] == 0 ? 0 : distances[i] <= 500 ? 6 : 4, slopes[i], 3);   // the route's start has no slope before it
                Assert.InRange(activity.GetAverageValue(dravivioAttribute.Power), 100, 200);
                Assert.True(activity.Statistic.Work > 0);
                // The manager lists exactly one activity, and it is the same info object the
                // activity holds. The activity's file lies in the user's Activities subdir of the
                // test's data dir.
                dravivioActivityInfo info = Assert.Single(activities.ActivityInfos);
                Assert.Same(activity.Info, info);
                Assert.True(File.Exists(Path.Combine(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Activities").FullName, activity.FileName)));
                // The training is disposed inside the using block, before the API server and data
                // dir are disposed.
                training.Dispose();
            }
        }

        /// <summary>
        /// The Kettler trainer on a test COM port is made the trainer in place of the simulator. On
        /// a route the training must set its power from slope and speed, so raising the cadence on
        /// the same slope must raise the power it sets.
        /// </summary>
        [Fact]
        public async Task ErgTrainersPowerOnARouteFollowsTheSpeedOnOneSlope()
        {
            using (var api = new TestApiServer())
            using (var kettler = new KettlerTrainer { Cadence = 50 })       // it takes power only
            {
                // ComPortNames limits the port list to the Kettler's. It is set back to null in
                // the finally so the setting does not reach later tests.
                dravivioApplicationBackendConfig.ComPortNames = new[] { kettler.PortName };
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                user.SetDeviceManagerEnable(true);
                var manager = user.DeviceManager;
                try
                {
                    // The Kettler is found on its port and created as a device, then made the
                    // trainer by its type, all before the ride starts.
                    var info = FindKettler(manager);
                    manager.CreateDevice(info);
                    manager.Trainer = new dravivioDeviceTrainer(KettlerType, manager);
                    dravivioRoute route = await new dravivioRouteFileBasedManager(user).GetOrDownloadRoute(1);
                    var training = new dravivioTrainingProfile(route, false);
                    var rider = new dravivioTrainingProfileLocalUser(training, user, new dravivioActivityFileBasedManager(user));
                    training.AddMember(rider);
                    Assert.True(training.Start());

                    // WaitFor gives back the first power above 25, and that value is the baseline
                    // the faster cadence has to beat.
                    int slow = WaitFor(() => kettler.Power, p => p > 25, 30);
                    kettler.Cadence = 80;                   // faster on the same 6 %: it takes more power
                    WaitFor(() => kettler.Power, p => p > slow, 30);
                    // The slope has not changed, so the rise in power comes from the speed alone.
                    Assert.Equal(6, rider.Slope, 3);        // still on the first 500 m
                    Assert.True(training.End());
                    training.Dispose();
                }
                finally
                {
                    // The finally runs before the using disposes the Kettler, so the device
                    // manager is disposed first, even when an assertion fails.
                    manager.Dispose();
                    dravivioApplicationBackendConfig.ComPortNames = null;
                }
            }
        }

        /// <summary>
        /// Another user's route record is replayed on route 1 as a virtual partner. The partner's
        /// position must follow the pace of the recorded ride, and the partner must carry that
        /// ride's power and the recording user's name.
        /// </summary>
        [Fact]
        public async Task VirtualPartnerFromARouteRecordIsWhereItsRecordedRideWas()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                dravivioRoute route = await new dravivioRouteFileBasedManager(user).GetOrDownloadRoute(1);
                IList<dravivioRouteRecord> records = await new dravivioVirtualPartnerManager(1, user).SearchAsync(new dravivioApiOperationGetRouteRecords.Filter(), 0, 10);
                dravivioRouteRecord record = records.First();       // ben's best ride: the first 500 m in 150 s
                Assert.Equal("ben", record.UserName);
                // The partner is built from the record and the recorded activity itself,
                // downloaded by the record's ActivityID.
                dravivioActivity ride = await new dravivioActivityFileBasedManager(user).DownloadVirtualPartnerActivity(record.ActivityID);
                var training = new dravivioTrainingProfile(route, false);
                var partner = new dravivioTrainingProfileVirtualPartner(training, new VirtualPartnerHolder(record, ride));
                training.AddMember(partner);

                Assert.True(training.Start());
                WaitFor(() => training.ElapsedTime, t => t > 3);
                // 500 m in 150 s is 3.33 m/s, so after t seconds the partner should be at t × 500
                // / 150. For example, 3.6 s gives 12 m, accepted within 1.5 m.
                Assert.Equal(training.ElapsedTime * 500 / 150, partner.Distance, 1.5);
                Assert.Equal(250, partner.GetLastActivityValueByAttribute(dravivioAttribute.Power).Value);
                Assert.Equal("ben", partner.MemberName);
                training.Dispose();
            }
        }

        /// <summary>
        /// Downloads workout 1 and rides it on the simulator. Skipping segments changes the target,
        /// and the test checks the resistance offset, the lap a skip closes, the skip to the end,
        /// the cool-down and the saved activity's workout id.
        /// </summary>
        [Fact]
        public async Task WorkoutTargetFollowsItsSegmentsAndASkippedSegmentEndsItsLap()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await SignInOnSimulator(api);
                dravivioWorkout workout = await new dravivioWorkoutFileBaseManager(user).DownloadWorkoutById(1);      // 55 % then 90 % of the FTP
                var training = new dravivioTrainingWorkout(workout);
                var rider = new dravivioTrainingWorkoutLocalUser(training, user, new dravivioActivityFileBasedManager(user));
                training.AddMember(rider);

                Assert.True(training.Start());
                // Target is a percentage of the FTP. Waiting for 55 finds the first segment, and
                // TargetPower is that share of user.FTP; an FTP of 200 would give 110 W.
                WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Target)?.Value, v => v == 55);
                Assert.Equal(0.55f * user.FTP, rider.TargetPower, 3);
                training.SkipSegment();
                WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Target)?.Value, v => v == 90);
                Assert.Equal(0.9f * user.FTP, rider.TargetPower, 3);
                // The offset adds five percentage points: 90 % becomes 95 %, so an FTP of 200
                // would go from 180 W to 190 W.
                rider.ChangeResistanceOffset(5);
                Assert.Equal(0.95f * user.FTP, rider.TargetPower, 3);
                // Skipping the first segment closed its lap, so there are two laps and the open
                // one is the second.
                Assert.Equal(2, rider.Activity.Laps.Count);
                Assert.Same(rider.Activity.Laps[1], rider.CurrentLap);
                // Each poll skips one more segment until the workout reports it is finished, so it
                // ends however many segments are left.
                WaitFor(() => { training.SkipSegment(); return training.IsFinished; }, finished => finished);     // skipped to its end
                // The cool-down can start only once the workout has finished; the sleep lets it
                // run a few ticks before End.
                Assert.True(training.StartCoolDown());
                Thread.Sleep(600);          // a few ticks of the cool-down
                Assert.True(training.CoolDownActive);
                Assert.True(training.End());
                // IntervalId carries the downloaded workout's id, 1, into the activity.
                Assert.Equal(1, rider.Activity.IntervalId);
                Assert.Equal(dravivioTrainingType.Workout, rider.Activity.TrainingType);
                training.Dispose();
            }
        }

        /// <summary>
        /// Two rides run in one test and share one activity manager: a free ride in slope mode,
        /// then an FTP test with its estimated result.
        /// </summary>
        [Fact]
        public async Task FreeRideHoldsTheRidersSlopeAndTheFtpTestsResultComesFromItsPower()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await SignInOnSimulator(api);
                var activities = new dravivioActivityFileBasedManager(user);
                var freeride = new dravivioTrainingFreeride();
                var rider = new dravivioTrainingFreerideLocalUser(freeride, user, activities);
                freeride.AddMember(rider);
                // Slope mode has to be available and is switched on before the rider's slope of 5
                // is set and the ride starts.
                Assert.True(freeride.CanSlopeMode);
                freeride.SlopeMode = true;
                rider.ResistanceSlope = 5;
                Assert.True(freeride.Start());
                // Distance has no value before the first tick; ?? 0 keeps the poll going instead
                // of comparing null.
                WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Distance)?.Value ?? 0, d => d > 10);
                Assert.True(freeride.End());
                Assert.Equal(dravivioTrainingType.FreeRide, rider.Activity.TrainingType);
                Assert.True(rider.Activity.Distance > 10);
                freeride.Dispose();

                // The 250 is the FTP the test is ridden for: the target set on the first tick is
                // 250 / 0.95 ≈ 263.2 W.
                var test = new dravivioTrainingFTPTest(250, TimeSpan.Zero, TimeSpan.Zero);
                var tested = new dravivioTrainingFTPTestLocalUser(test, user, activities);
                test.AddMember(tested);
                Assert.True(test.Start());
                WaitFor(() => tested.TargetPower, p => p > 0);
                Assert.Equal(250 / 0.95f, tested.TargetPower, 3);        // held, it estimates the target FTP
                WaitFor(() => test.ElapsedTime, t => t > 4);
                Assert.True(test.End());
                dravivioActivityFTPResult result = tested.Activity.FTPResult;
                Assert.False(result.Success);                           // not the whole 20 minutes
                // The new FTP is 95 % of the average power; a 200 W average would give 190,
                // accepted within 10.
                Assert.Equal(0.95 * tested.Activity.GetAverageValue(dravivioAttribute.Power), result.NewValue, 10.0);
                Assert.Equal(dravivioTrainingType.FTPTest, tested.Activity.TrainingType);
                test.Dispose();
            }
        }

        /// <summary>
        /// Seeds the store with a race that starts 4 s from now and lasts 600 s, plus another
        /// rider, user 2, already at 30 m and running. The test then checks registering and
        /// unregistering, the race number, updates to the other rider, and the user's end reported
        /// as dnf.
        /// </summary>
        [Fact]
        public async Task OnlineRaceRegistrationAndRaceDataGoToTheServerAndTheOtherRidersComeBack()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await SignInOnSimulator(api);
                // Store.Add gives the stored object back with its new id, which the rider row and
                // every later lookup use.
                JObject stored = api.Store.Add("onlineraces", "id", new JObject { ["name"] = "Test race", ["routeid"] = 3, ["starttime"] = DateTime.UtcNow.AddSeconds(4), ["duration"] = 600 });
                int id = (int)stored["id"];
                // User 2 holds race number 1, so the signed-in user's registration gets number 2.
                api.Store["onlineriders"].Add(new JObject { ["raceid"] = id, ["userid"] = 2, ["racenumber"] = 1, ["status"] = "running", ["distance"] = 30 });
                var manager = new dravivioOnlineRaceManager(user);
                // Synchronizing loads the race list. With the start still 4 s away, the race is
                // Entering, the state that allows registering.
                Assert.True(await TestApiServer.Synchronize(manager));
                dravivioOnlineRace race = Assert.Single(manager.OnlineRaces, r => r.Id == id);
                Assert.Equal(dravivioOnlineRaceStatus.Entering, race.Status);

                // After registering and unregistering, a refresh reads the server's state, which
                // must no longer list the user.
                await manager.RegisterToRace(id, null);
                await manager.UnregisterFromRace(id);
                Assert.True(await manager.RefreshRaceAsync(id));
                Assert.False(race.IsRiderRegistered(user.Id));
                await manager.RegisterToRace(id, null);
                Assert.True(await manager.RefreshRaceAsync(id));
                Assert.Equal(2, race.GetRiderById(user.Id).RaceNumber);

                dravivioRoute route = await new dravivioRouteFileBasedManager(user).GetOrDownloadRoute(race.Route.ID);
                var training = new dravivioTrainingNetRace(manager, race, route, await manager.GetServerTimeDiff());
                training.AddMember(new dravivioTrainingProfileNetLocalRacer(training, user, new dravivioActivityFileBasedManager(user)));
                // The race's members include the other registered rider as a net racer showing the
                // 30 m stored for it.
                var ben = Assert.IsType<dravivioTrainingProfileNetRacer>(Assert.Single(training.Members, m => m.MemberName == "ben"));
                Assert.Equal(30, ben.Distance);
                // Waits out the 4 s until the race starts.
                WaitFor(() => training.IsStarted, started => started);

                JObject stand = api.Store.All("onlineriders").Single(o => (int)o["raceid"] == id && (int)o["userid"] == 2);
                // The distance is changed under Store.Lock; the poll then shows the new 120 m
                // reaching the member through the race's updates.
                lock (api.Store.Lock)
                    stand["distance"] = 120;
                WaitFor(() => ben.Distance, d => d == 120);
                // The user's own rider row on the server reads running while the race is ridden.
                JObject mine = api.Store.All("onlineriders").Single(o => (int)o["raceid"] == id && (int)o["userid"] == user.Id);
                Assert.Equal("running", (string)mine["status"]);

                // mine is the live store object, so after the end is confirmed it shows the status
                // the app sent: dnf, because the race ended long before its 600 s.
                Assert.True(training.End());
                WaitFor(() => training.EndConfirmed, confirmed => confirmed);
                Assert.Equal("dnf", (string)mine["status"]);
                await Assert.ThrowsAsync<Api.dravivioApiException>(() => manager.UnregisterFromRace(id));       // started: too late
                training.Dispose();
            }
        }

        /// <summary>
        /// Route 2 has an AR file and a multiplayer server, route 1 has neither. The file is
        /// downloaded when first asked for and then found locally. The server info is returned and
        /// kept, so a new manager reads it.
        /// </summary>
        [Fact]
        public async Task ARouteIn3DGetsItsARFileOnceAndTheMultiplayerServerOfItsRide()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                var routes = new dravivioRouteFileBasedManager(user);
                dravivioRouteOverview lake = (await routes.GetOrDownloadRoute(2)).OverView;
                var manager = new dravivioARDataManager();
                // Before the download, GetARFile finds no local file and returns null.
                Assert.Null(manager.GetARFile(lake));
                string file = await manager.GetOrDownloadARFileAsync(lake);
                Assert.True(File.Exists(file));
                Assert.Equal(file, manager.GetARFile(lake));
                Assert.Null(await manager.GetOrDownloadARFileAsync((await routes.GetOrDownloadRoute(1)).OverView));     // no 3D route

                Assert.Equal("127.0.0.1:14325", (await manager.GetServerInfoForRoute(user, 2)).ConnectionString);
                // Route 99 gets no server info and the call returns null rather than throwing.
                Assert.Null(await manager.GetServerInfoForRoute(user, 99));
                Assert.Equal("127.0.0.1:14325", new dravivioARDataManager().ServerInfo.MPServer);        // kept for the next start
            }
        }

        /// <summary>
        /// Writes a small TTS file with RouteTests' block writers, whose product requires a
        /// licence. The server then refuses a licence code for that product.
        /// </summary>
        [Fact]
        public async Task TacxLicenceCodeIsRefusedAndTheRouteThatNeedsItStaysClosed()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                string file = Path.Combine(Path.GetTempPath(), "sydenor-licence-" + Guid.NewGuid().ToString("N") + ".tts");
                using (var w = new BinaryWriter(File.Create(file)))
                {
                    RouteTests.TtsBlock(w, 0, 1000, new byte[0]);
                    RouteTests.TtsString(w, 1, "Alps");
                    RouteTests.TtsBlock(w, 0, 1031, new byte[] { 0, 0 });
                    RouteTests.TtsBlock(w, 0, 1032, RouteTests.Pack(6, (250, 10000)));
                    RouteTests.TtsBlock(w, 0, 5020, RouteTests.Pack(8, (0, 0), (10000, 50)));
                    RouteTests.TtsBlock(w, 0, 5000, new byte[0], version: 1108);
                    RouteTests.TtsString(w, 1, "TACX-ALPS");
                }
                // The file is deleted right after loading, so only the parsed route is used from
                // then on.
                var tts = (TtsRoute)RlvLoader.LoadAnyRlv(file).Data;
                File.Delete(file);
                Assert.True(tts.ProductRequiresLicence);

                var licences = new dravivioTacxLicencesManager(user);
                // Licences are synchronized first, so HasLicence answers from the server's list.
                Assert.True(await licences.SynchronizeAsync2());
                Assert.False(licences.HasLicence(tts.Product));
                // The refused code gives the result code keyInvalid. Neither the local check nor a
                // later forced synchronization shows the licence.
                dravivioApiOperationPostTacxLicenceResult result = await licences.AddLicence(tts.Product, "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z1234");
                Assert.False(result.IsSuccess);
                Assert.Equal("keyInvalid", result.Code);
                Assert.False(licences.HasLicence(tts.Product));
                Assert.True(await TestApiServer.Synchronize(licences));
                Assert.False(licences.HasLicence(tts.Product));
            }
        }
    }
}
