/*
 * Checks the activities list against the user's rides. A file-based activity manager is registered
 * for the signed-in user, the list is loaded and awaited through its Activities change, and then
 * filter settings narrow it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Activity;
using alroVel.Tests;
using alroVel.Training;
using EvriNia.Activities;
using EvriNia.Routes;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class ActivityTests
    {
        [Fact]
        public async Task ListShowsTheUsersRidesNewestFirstAndTheFilterNarrowsThem()
        {
            using (var app = new TestApp())
            {
                app.Add<dravivioActivityManager>(new dravivioActivityFileBasedManager(await app.SignIn()));

                var model = new ActivitiesViewModel();
                var synchronized = new TaskCompletionSource<bool>();
                // The first Activities change marks the end of the load; TrySetResult ignores any
                // later ones.
                PropertyChangedEventHandler changed = (s, e) => { if (e.PropertyName == nameof(model.Activities)) synchronized.TrySetResult(true); };
                model.PropertyChanged += changed;
                model.Load();
                Assert.True(await synchronized.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                model.PropertyChanged -= changed;
                Assert.Equal(new[] { 1, 5, 4 }, model.Activities.Select(a => a.Activity.Id));

                // This filter is never handed to the list model, yet its settings change that
                // model's Activities.
                var filter = new ActivitiesFilterViewModel();
                filter.ActivityType = dravivioTrainingType.Workout;
                Assert.Equal(new[] { 5, 4 }, model.Activities.Select(a => a.Activity.Id));
                filter.ActivityType = dravivioTrainingType.All;
                // With the type back to All, only the duration limit applies, and it leaves one
                // ride.
                filter.Duration = Duration.Half;
                Assert.Equal(1, Assert.Single(model.Activities).Activity.Id);
                model.Unload();
            }
        }
    }
}
