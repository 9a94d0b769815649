using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Message;
using alroVel.Synchronization;
using alroVel.User;
using Newtonsoft.Json.Linq;
using Xunit;

namespace alroVel.Tests
{
    [Collection(TestDataDir.Collection)]
    public class ApplicationBackendTests
    {
        [Fact]
        public async Task SynchronizesTheSignedInUsersManagersAndLoadsThemAgainWithoutTheServer()
        {
            using (var api = new TestApiServer())
            {
                var backend = new dravivioApplicationBackend();
                backend.Start();
                dravivioUser user = await api.SignIn(backend.Users, "anna");
                Assert.Same(user, backend.LoggedUser);
                while (backend.Routes.Categories.Length == 0 || backend.Routes.SynchronizationRunning)
                    await Task.Delay(50).WaitAsync(TimeSpan.FromSeconds(30));

                api.Store.Add("routecategories", "id", new JObject { ["order"] = 5, ["name"] = "Hills", ["picture"] = null });
                var handlers = new List<dravivioSynchronizableFinishAction>();
                var finished = new List<Task<bool>>();
                foreach (dravivioISynchronizable manager in new dravivioISynchronizable[] { backend.Users, backend.Routes })
                {
                    var done = new TaskCompletionSource<bool>();
                    dravivioSynchronizableFinishAction handler = (o, success) => done.TrySetResult(success);
                    manager.SynchronizationFinished += handler;
                    handlers.Add(handler);
                    finished.Add(done.Task);
                }
                backend.ForceSynchronizeAll();
                Assert.All(await Task.WhenAll(finished).WaitAsync(TimeSpan.FromSeconds(30)), Assert.True);
                Assert.Contains("Hills", backend.Routes.Categories.Select(c => c.Name));
                GC.KeepAlive(handlers);

                backend.Dispose();
                api.Server.Dispose();

                var offline = new dravivioApplicationBackend();
                offline.Start();
                offline.Users.LoggedUser = offline.Users.GetUserById(user.Id);
                Assert.Equal("Anna", offline.LoggedUser.FirstName);
                Assert.Equal(new[] { "Popular", "Created", "Favourites", "Mountains", "Hills" }, offline.Routes.Categories.Select(c => c.Name));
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
                dravivioApplicationBackend.PublishMessageLastInstance(early);
                Assert.Empty(received);

                backend.PublishStartupMessages();
                dravivioApplicationBackend.PublishMessageLastInstance(later);
                Assert.Equal(new object[] { early, later }, received);
                GC.KeepAlive(onMessage);
            }
        }
    }
}
