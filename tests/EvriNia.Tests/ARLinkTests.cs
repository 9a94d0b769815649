/*
 * Runs one full round trip between the app and the Unity client. The test signs in with a mock
 * trainer, builds a partner ride of 60 one-second samples, starts the IPC server and launches the
 * client host as a separate dotnet process on the server's port. A single read loop waits for
 * message chunks and answers the client's connected message with environment, route, splits, the
 * local rider and the partner. Between reads it pushes power and the middle button; it ends on the
 * client's quit message and must have seen a slope message for the user. The stopped AR rider's
 * main activity must then match the route sent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using alroVel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.Device.Trainer;
using alroVel.IO;
using alroVel.Route.RouteRecords;
using alroVel.Tests;
using alroVel.Training;
using alroVel.Training.AR;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using EvriNia.AR;
using EvriNia.AR.Shared;
using Xunit;
using Data = EvriNia.AR.Shared.Data;

namespace EvriNia.Tests
{
    /// <summary>
    /// A 3D route ride: the app's own link server and rider data, the Unity client's scripts in their host program,
    /// and the ride the client records read back into the app as the AR rider imports it.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class ARLinkTests
    {
        [Fact]
        public async Task UnityClientRidesTheRouteTheAppSendsAndItsActivityIsImported()
        {
            using (var app = new TestApp())
            using (var server = new ARIpcServer())
            {
                dravivioUser user = await app.SignIn();
                user.SetDeviceManagerEnable(true);
                user.DeviceManager.Trainer = new dravivioDeviceTrainer(dravivioMockTrainerTypeFactory.CreateTrainerTypes()[0], user.DeviceManager);
                var rider = new dravivioTrainingARLocalUser(user, new dravivioActivityFileBasedManager(user));
                rider.Init();

                // a partner's recorded ride: the client moves a virtual rider by its distance samples
                var partnerRide = new dravivioActivity();
                foreach (dravivioAttribute attribute in new[] { dravivioAttribute.Power, dravivioAttribute.Distance })
                {
                    var timeseries = new dravivioActivityTimeseries(attribute);
                    // Power is a steady 200 W, and distance grows 5 m per second, so the samples
                    // start 0, 5, 10 and end at 295.
                    timeseries.AddValueRange(Enumerable.Range(0, 60).Select(i => attribute == dravivioAttribute.Power ? 200f : i * 5f));
                    partnerRide.Timeseries.Add(timeseries);
                }
                var factory = new RiderDataFactory();
                Data.AddVirtualRiderData partner = factory.CreateVirtualRider(new VirtualPartnerHolder(
                    new dravivioRouteRecord { UserID = 77, UserName = "Partner" }, partnerRide));
                // The factory carries the distance samples into the virtual rider data in their
                // order.
                Assert.Equal(new float[] { 0, 5, 10 }, partner.samples.Single(s => s.type == dravivioAttribute.Distance).data.Take(3));

                server.Start();
                string host = Path.Combine(Path.GetDirectoryName(typeof(ARLinkTests).Assembly.Location), "UnityHost.dll");
                // The host gets the server's port on its command line; without a shell, the
                // process object can be watched and killed below.
                using (Process unity = Process.Start(new ProcessStartInfo("dotnet", $"\"{host}\" -app-port {server.Port}") { UseShellExecute = false }))
                {
                    try
                    {
                        // Fails the test when the client has not connected within a minute.
                        await server.AcceptClient().WaitAsync(TimeSpan.FromSeconds(60));
                        Assert.True(server.Connected);
                        // Every command goes out as its data serialized to JSON and wrapped by
                        // UnityMessage.BuildMessage.
                        Func<string, object, Task> send = (command, data) => server.WriteAsync(UnityMessage.BuildMessage(command, JsonHelper.SaveJsonToString(data)));

                        var parser = new UnityMessageParser();
                        bool started = false, quit = false, slope = false;
                        // A read that has not finished is kept across loop passes and awaited
                        // again, so no second read starts while one is still pending.
                        Task<string> read = null;
                        // The loop runs until quit; the assertion inside it fails the test after
                        // two minutes.
                        for (DateTime end = DateTime.UtcNow.AddSeconds(120); !quit;)
                        {
                            Assert.True(DateTime.UtcNow < end, "the ride did not end");
                            read = read ?? server.Read();
                            // Waiting at most 200 ms for input leaves the other passes free to
                            // send rider updates.
                            if (await Task.WhenAny(read, Task.Delay(200)) == read)
                            {
                                string chunk = await read;
                                read = null;
                                Assert.NotNull(chunk);
                                // One parser serves the whole loop, and ParseAll returns the
                                // messages parsed from what it holds.
                                parser.AddInput(chunk);
                                foreach (UnityMessage message in parser.ParseAll())
                                {
                                    if (message.Command == UnityMessage.ConnectedCommand)
                                    {
                                        // as the app answers the client's connected message
                                        await send(UnityMessage.SetEnvironmentCommand, new Data.EnvironmentData { warmUp = false, coolDown = false, appVersion = "6.0.0" });
                                        // A 300 m route rising from 200 m to 203 m altitude: 3 /
                                        // 300 gives the 1 % average and maximum slope sent with
                                        // it.
                                        await send(UnityMessage.SetRouteCommand, new Data.SetRouteData
                                        {
                                            race = true, routeID = 31, routeName = "Test", avgSlope = 1, maxSlope = 1,
                                            points = new[]
                                            {
                                                new Data.RoutePoint { latitude = 50, longitude = 14, altitude = 200, distance = 0 },
                                                new Data.RoutePoint { latitude = 50.0027, longitude = 14, altitude = 203, distance = 300 },
                                            },
                                            videoPoints = new Data.VideoPoint[0]
                                        });
                                        await send(UnityMessage.RouteSplitsCommand, new Data.RouteSplitsData { splits = new Data.SplitResult[0] });
                                        await send(UnityMessage.AddRiderCommand, factory.CreateRider(rider));
                                        await send(UnityMessage.AddVirtualRiderCommand, partner);
                                        started = true;
                                    }
                                    // The compound assignments keep a flag set once it is seen; a
                                    // slope message counts only when its ID is the signed-in
                                    // user's.
                                    slope |= message.Command == UnityMessage.SetSlopeCommand && JsonHelper.LoadJsonFromString<Data.SetSlopeData>(message.Data).ID == user.Id;
                                    quit |= message.Command == UnityMessage.QuitCommand;
                                }
                            }
                            else if (started)
                            {
                                // the trainer's power as the AR rider hands it on; the middle button starts and, at the finish, ends the race
                                await send(UnityMessage.UpdateRiderCommand, new
                                {
                                    ID = user.Id,
                                    samples = new[] { new Data.Sample { type = (int)dravivioAttribute.Power, value = 250, timestamp = new TimeSpan(DateTime.UtcNow.ToFileTimeUtc()).TotalSeconds } }
                                });
                                await send(UnityMessage.RemoteControlCommand, new Data.RemoteControlData { action = (int)RemoteControlActionType.Middle });
                            }
                        }
                        Assert.True(slope);
                        // After quitting, the client must exit by itself within 10 s.
                        Assert.True(unity.WaitForExit(10000));
                    }
                    finally
                    {
                        // Runs on failure too, so a client still running is killed before the test
                        // ends.
                        if (!unity.HasExited)
                            unity.Kill();
                    }
                }

                // Stopping the rider yields the client's recorded ride as the main activity.
                rider.Stop();
                dravivioActivity ride = rider.MainActivity;
                Assert.NotNull(ride);
                // The full 300 m of the route sent above.
                Assert.Equal(300, ride.Distance, 0);
                Assert.InRange(ride.DurationPrecise.TotalSeconds, 30, 120);     // the client keeps rides of 30 s or more
                Assert.Equal(dravivioTrainingType.Route, ride.TrainingType);
                Assert.Equal(31, ride.VirtualRouteId);
                Assert.True(ride.GetAverageValue(dravivioAttribute.Power) > 0);
                // The main activity's file is not left on disk after the import.
                Assert.False(File.Exists(rider.MainActivityFile));
            }
        }
    }
}
