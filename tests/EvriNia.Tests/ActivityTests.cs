/*
 * Checks that the activities view model, loaded from a file-based manager for a signed-in test
 * user, lists rides newest first and that a filter view model narrows that list. It also checks
 * that building a profile from a workout ride with an empty power series yields null data. The
 * filter is constructed separately from the list model, yet the list's contents change with it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using alroVel;
using alroVel.Activity;
using alroVel.Tests;
using alroVel.Training;
using alroVel.User;
using EvriNia.Activities;
using EvriNia.Controls.Graph;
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
                // Load fills Activities asynchronously, so the test waits for the first change
                // notification on that property; TrySetResult ignores any later notifications.
                PropertyChangedEventHandler changed = (s, e) => { if (e.PropertyName == nameof(model.Activities)) synchronized.TrySetResult(true); };
                model.PropertyChanged += changed;
                model.Load();
                Assert.True(await synchronized.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                model.PropertyChanged -= changed;
                // Ride ids 1, 5 and 4 are the order the test data is expected to give, newest
                // first.
                Assert.Equal(new[] { 1, 5, 4 }, model.Activities.Select(a => a.Activity.Id));

                var filter = new ActivitiesFilterViewModel();
                filter.ActivityType = dravivioTrainingType.Workout;
                // No wait is needed here, because setting the filter type reorders nothing and
                // drops ride 1 at once.
                Assert.Equal(new[] { 5, 4 }, model.Activities.Select(a => a.Activity.Id));
                // The type is reset to All first so that only the duration filter narrows the list
                // to ride 1.
                filter.ActivityType = dravivioTrainingType.All;
                filter.Duration = Duration.Half;
                Assert.Equal(1, Assert.Single(model.Activities).Activity.Id);
                model.Unload();
            }
        }

        [Fact]
        public void TheGraphOfAWorkoutRideWithoutPowerSamplesOpensWithAnEmptyProfile()
        {
            // a workout ride whose power series holds no sample, with the profile as its graph page builds it
            var activity = new dravivioActivity(new dravivioUser { FTP = 250 }) { TrainingType = dravivioTrainingType.Workout };
            // The power series is added without any values, so the profile has no samples to plot.
            activity.Timeseries.Add(new dravivioActivityTimeseries(dravivioAttribute.Power));
            Assert.Null(ProfileFactory.CreateFromActivity(activity).Build().Data);
        }
    }
}
