/*
 * Loads the scheduled, my and finished race lists after the race manager synchronizes. It then
 * registers for a scheduled race through the manager and refreshes that race. The races screen's
 * refresh then makes my races list the new race, and the three list models are unloaded at the
 * end.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using alroVel.OnlineRace;
using alroVel.Tests;
using alroVel.User;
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
            using (var app = new TestApp())
            {
                dravivioUser user = await app.SignIn();
                var races = app.Add(new dravivioOnlineRaceManager(user));
                Assert.True(await TestApiServer.Synchronize(races));

                var scheduled = new ScheduledViewModel();
                var mine = new MyRacesViewModel();
                var finished = new FinishedViewModel();
                scheduled.Load();
                mine.Load();
                finished.Load();
                Assert.Equal(new[] { "Lake Loop Club Race", "Giau Morning Race" }, scheduled.Races.Select(r => r.Name));
                Assert.Equal("Harbour Sprint Cup", Assert.Single(mine.Races).Name);
                Assert.Equal("Harbour Sprint Cup", Assert.Single(finished.Races).Name);

                // a race's detail (opened from the list) registers through the manager and refreshes the race
                // (its RegisterOrEnter itself first hides the notification, a WPF visual); the list's refresh button lists it among my races
                dravivioOnlineRace race = scheduled.Races[1];
                // Registers for the second scheduled race; the manager call stands in for the
                // detail screen.
                await races.RegisterToRace(race.Id, null);
                // One refresh loads the race again, so its riders include the user.
                Assert.True(await new OnlineRaceRefresher(race.Id).RefreshOnceAsync());
                Assert.True(race.IsRiderRegistered(user.Id));
                var refreshed = new TaskCompletionSource<bool>();
                mine.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(mine.Races)) refreshed.TrySetResult(true); };
                // This refresh raises Races on the already loaded my races model, which then holds
                // two races.
                new OnlineRacesViewModel().RefreshList();
                Assert.True(await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                Assert.Equal(new[] { "Giau Morning Race", "Harbour Sprint Cup" }, mine.Races.Select(r => r.Name));
                mine.Unload();
                scheduled.Unload();
                finished.Unload();
            }
        }
    }
}
