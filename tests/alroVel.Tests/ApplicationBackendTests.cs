/*
 * Drives the application backend end to end against a local test API server and a test data
 * directory. The first test signs a user in and adds a route category on the server. It then
 * forces every manager to synchronize and checks that a fresh backend, with the server gone, loads
 * the same data from what the first backend stored. The second test checks that messages published
 * before the backend publishes its startup messages are held, then delivered ahead of later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Message;
using alroVel.User;
using Newtonsoft.Json.Linq;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other, so these tests never
    /// share the test data directory at the same time.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class ApplicationBackendTests
    {
        /// <summary>
        /// Checks the condition first, then fails with "timed out" once 30 s have passed, then
        /// waits 50 ms; a condition that already holds returns at once.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            for (DateTime end = DateTime.Now.AddSeconds(30); !condition(); await Task.Delay(50))
                Assert.True(DateTime.Now < end, "timed out");
        }

        private static bool HasUsersData(dravivioApplicationBackend backend)
        {
            // Routes must list exactly these five categories in this order, so this holds only
            // after the fifth category added on the server has been synchronized.
            return backend.LoggedUser.FirstName == "Anna"
                && backend.TrainerManager.GetBrands().Any(b => b.Name == "Wahoo")
                && backend.Routes.Categories.Select(c => c.Name).SequenceEqual(new[] { "Popular", "Created", "Favourites", "Mountains", "Hills" })
                && backend.Workouts.Categories.Any(c => c.Name == "Endurance")
                && backend.Notifications.NotificationList.Count == 2
                && backend.Challenges.ChallengeInfos.Any(c => c.Title == "Summer Climb")
                && backend.DashboardManager.Dashboard.Promos.Count == 1;
        }

        [Fact]
        public async Task SynchronizesTheSignedInUsersManagersAndLoadsThemAgainWithoutTheServer()
        {
            using (var api = new TestApiServer())
            {
                var backend = new dravivioApplicationBackend();
                backend.Start();
                dravivioUser user = await api.SignIn(backend.Users, "anna");
                Assert.Same(user, backend.LoggedUser);
                // The server starts with four route categories; waiting here means the later count
                // of five can only come from the forced synchronization.
                await Until(() => backend.Routes.Categories.Length == 4 && !backend.Routes.SynchronizationRunning);

                api.Store.Add("routecategories", "id", new JObject { ["order"] = 5, ["name"] = "Hills", ["picture"] = null });
                backend.ForceSynchronizeAll();
                var managers = new alroVel.Synchronization.dravivioISynchronizable[] { backend.Users, backend.TrainerManager, backend.Routes, backend.Workouts,
                    backend.Activities, backend.Notifications, backend.Challenges, backend.DashboardManager };
                // Waits for the data and for every manager to finish, so disposing the backend
                // does not cut a synchronization short.
                await Until(() => HasUsersData(backend) && managers.All(m => !m.SynchronizationRunning));

                backend.Dispose();
                api.Server.Dispose();

                // With the server disposed, this backend must find everything in local storage;
                // HasUsersData is asserted once, with no waiting.
                var offline = new dravivioApplicationBackend();
                offline.Start();
                offline.Users.LoggedUser = offline.Users.GetUserById(user.Id);
                Assert.True(HasUsersData(offline));
                // Logging out drops the user's managers, which leaves Routes null.
                offline.Users.Logout();
                Assert.Null(offline.Routes);
                offline.Dispose();
            }
        }

        [Fact]
        public void MessagesPublishedBeforeTheApplicationShowsThemAreKeptUntilThen()
        {
            using (new TestDataDir())
            {
                var backend = new dravivioApplicationBackend();
                var received = new List<object>();
                GenericValueAction<object> onMessage = received.Add;
                backend.NewMessage += onMessage;

                var early = alroVelMessage.Create(alroVelMessageLevel.Warn, "early");
                var later = alroVelMessage.Create(alroVelMessageLevel.Info, "later");
                // No backend has published its startup messages yet, so this message is held
                // rather than raised.
                dravivioApplicationBackend.PublishMessageLastInstance(early);
                Assert.Empty(received);

                backend.PublishStartupMessages();
                dravivioApplicationBackend.PublishMessageLastInstance(later);
                Assert.Equal(new object[] { early, later }, received);
                // Keeps the handler delegate reachable until the assertions above have run.
                GC.KeepAlive(onMessage);
            }
        }
    }
}
