using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Activity;
using alroVel.Route;
using alroVel.Training;
using alroVel.Training.Profile;
using alroVel.User;
using Xunit;
using static alroVel.Tests.DeviceTests;

namespace alroVel.Tests
{
    /// <summary>
    /// Rides as the app starts them, of a signed-in user on the simulator trainer.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class TrainingTests
    {
        private static async Task<dravivioUser> SignInOnSimulator(TestApiServer api)
        {
            dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
            user.SetDeviceManagerEnable(true);
            ConnectSimulator(user.DeviceManager);
            return user;
        }

        [Fact]
        public async Task RouteIsRiddenOnItsSlopesWithALapPauseAndFinishAndTheActivityIsSaved()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await SignInOnSimulator(api);
                dravivioRoute route = await new dravivioRouteFileBasedManager(user).GetOrDownloadRoute(1);
                var activities = new dravivioActivityFileBasedManager(user);
                var training = new dravivioTrainingProfile(route, false);
                var rider = new dravivioTrainingProfileLocalUser(training, user, activities);
                training.AddMember(rider);
                Assert.True(training.Start());

                WaitFor(() => rider.Distance, d => d > 20);
                Assert.Equal(6, rider.Slope, 3);            // 30 m up on the first 500 m
                Assert.True(rider.CreateLap());

                Assert.True(training.Pause());
                Thread.Sleep(500);
                double paused = rider.Distance;
                Thread.Sleep(1000);
                Assert.Equal(paused, rider.Distance);
                Assert.True(training.Resume());

                Assert.True(rider.SkipToDistance(980));
                Assert.Equal(4, rider.Slope, 3);            // 20 m up on the last 500 m
                WaitFor(() => rider.InFinish, finished => finished);
                Assert.Equal(1000, rider.Distance);
                Assert.True(rider.FinishTime > TimeSpan.Zero);
                Assert.True(training.End());

                dravivioActivity activity = rider.Activity;
                Assert.Equal(dravivioActivityState.Import, activity.State);
                Assert.Equal(1, activity.VirtualRouteId);
                Assert.Equal(dravivioTrainingType.Route, activity.TrainingType);
                Assert.Equal(2, activity.Laps.Count);
                Assert.True(activity.Laps[0].EndDistance > 0);
                Assert.True(Assert.Single(activity.Pauses).Duration >= 1.5);
                float[] distances = activity.GetTimeseries(dravivioAttribute.Distance).SerializeValues;
                float[] slopes = activity.GetTimeseries(dravivioAttribute.Slope).SerializeValues;
                Assert.Equal(distances.Length, slopes.Length);
                for (int i = 0; i < distances.Length; i++)
                    Assert.Equal(distances[i] == 0 ? 0 : distances[i] <= 500 ? 6 : 4, slopes[i], 3);   // the route's start has no slope before it
                Assert.InRange(activity.GetAverageValue(dravivioAttribute.Power), 100, 200);
                Assert.True(activity.Statistic.Work > 0);
                dravivioActivityInfo info = Assert.Single(activities.ActivityInfos);
                Assert.Same(activity.Info, info);
                Assert.True(File.Exists(Path.Combine(dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Activities").FullName, activity.FileName)));
                training.Dispose();
            }
        }
    }
}
