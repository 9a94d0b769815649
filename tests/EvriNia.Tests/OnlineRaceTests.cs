using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using alroVel;
using alroVel.OnlineRace;
using alroVel.Tests;
using alroVel.User;
using Caliburn.Micro;
using EvriNia.OnlineRaces;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class OnlineRaceTests
    {
        [Fact]
        public async Task RaceRegisteredFromTheScheduledListJoinsMyRacesAfterTheRefresh()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                dravivioUser user = await api.SignIn(backend.Users, "anna");
                var races = new dravivioOnlineRaceManager(user);
                Assert.True(await TestApiServer.Synchronize(races));
                IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? new EventAggregator()
                    : type == typeof(dravivioApplicationBackend) ? backend
                    : type == typeof(dravivioOnlineRaceManager) ? (object)races : null;

                var scheduled = new ScheduledViewModel();
                var mine = new MyRacesViewModel();
                var finished = new FinishedViewModel();
                scheduled.Load();
                mine.Load();
                finished.Load();
                Assert.Equal(new[] { "Lake Loop Club Race", "Giau Morning Race" }, scheduled.Races.Select(r => r.Name));
                Assert.Equal("Harbour Sprint Cup", Assert.Single(mine.Races).Name);
                Assert.Equal("Harbour Sprint Cup", Assert.Single(finished.Races).Name);

                // the race detail registers through the manager; the list's refresh synchronizes the races again
                dravivioOnlineRace race = scheduled.Races[1];
                await races.RegisterToRace(race.Id, null);
                var refreshed = new TaskCompletionSource<bool>();
                PropertyChangedEventHandler changed = (s, e) => { if (e.PropertyName == nameof(mine.Races)) refreshed.TrySetResult(true); };
                mine.PropertyChanged += changed;
                races.ClearCache();
                races.ForceSynchronize();
                Assert.True(await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                Assert.Equal(new[] { "Giau Morning Race", "Harbour Sprint Cup" }, mine.Races.Select(r => r.Name));
                mine.Unload();
                scheduled.Unload();
                finished.Unload();
            }
        }
    }
}
