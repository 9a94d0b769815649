using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using alroVel;
using alroVel.Activity;
using alroVel.Tests;
using alroVel.Training.FTPTest;
using alroVel.Training.Workout;
using alroVel.User;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Activities.Detail;
using EvriNia.Controls;
using EvriNia.Workouts;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class WorkoutScreensTests
    {
        private sealed class Received<T> : IHandle<T>
        {
            public readonly TaskCompletionSource<T> Message = new TaskCompletionSource<T>();

            public void Handle(T message)
            {
                Message.TrySetResult(message);
            }
        }

        /// <summary>The app's container as the bootstrapper fills it, for the workout screens and rides.</summary>
        private static async Task<(dravivioWorkoutManager workouts, dravivioActivityManager activities, EventAggregator messenger)> SignIn(TestApiServer api, dravivioApplicationBackend backend)
        {
            dravivioUser user = await api.SignIn(backend.Users, "anna");
            var workouts = new dravivioWorkoutFileBaseManager(user);
            var activities = new dravivioActivityFileBasedManager(user);
            var messenger = new EventAggregator();
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger
                : type == typeof(dravivioUsersManager) ? backend.Users
                : type == typeof(dravivioApplicationBackend) ? backend
                : type == typeof(dravivioActivityManager) ? activities
                : type == typeof(dravivioWorkoutManager) ? (object)workouts : null;
            return (workouts, activities, messenger);
        }

        private static void WaitFor(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(30); !done(); Thread.Sleep(50))
                Assert.True(DateTime.Now < end, "timed out");
        }

        private static Task Changed(INotifyPropertyChanged model, string property, Func<bool> done)
        {
            var changed = new TaskCompletionSource<bool>();
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == property && done())
                    changed.TrySetResult(true);
            };
            if (done())
                changed.TrySetResult(true);
            return changed.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task CategoryListsItsWorkoutsAndTheFilterNarrowsThem()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (workouts, activities, messenger) = await SignIn(api, backend);
                var categories = new CategoriesViewModel();
                categories.Load();
                Task listed = Changed(categories, nameof(categories.Categories), () => categories.Categories?.Any() == true);
                Assert.True(await TestApiServer.Synchronize(workouts));
                await listed;
                Assert.Equal(new[] { "Popular", "Created", "Favourites", "Endurance", "TrainingPeaks" }, categories.Categories.Select(c => c.Name));

                var model = new CategoryWorkoutsViewModel(categories.Categories.Single(c => c.Name == "Endurance"));
                var filter = new WorkoutFilterViewModel();
                model.SetData(filter);
                Task loaded = Changed(model, nameof(model.Workouts), () => model.Workouts?.Length > 0);
                model.Load();
                filter.WorkoutType = dravivioWorkoutType.FTP;       // chosen while the list synchronizes
                await loaded;
                Assert.Equal("Endurance", model.CategoryName);
                Assert.Equal("Sweet Spot 3x10", Assert.Single(model.Workouts).Name);

                filter.WorkoutType = dravivioWorkoutType.Any;
                Assert.Equal(new[] { "Hill Repeats", "Sweet Spot 3x10" }, model.Workouts.Select(w => w.Name));
                model.Unload();
                categories.Unload();
            }
        }

        [Fact]
        public async Task ImportedWorkoutFileBecomesAWorkoutUnderTheNameTheRiderGivesIt()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (workouts, activities, messenger) = await SignIn(api, backend);
                string file = Path.Combine(Directory.CreateDirectory(dravivioApplicationBackendConfig.DataDirName).FullName, "Ramp.mrc");
                File.WriteAllText(file, "[COURSE HEADER]\nMINUTES PERCENT\n[END COURSE HEADER]\n[COURSE DATA]\n0\t50\n10\t50\n10\t100\n15\t100\n[END COURSE DATA]\n");

                // the file opened, dropped on the window or given on the command line (WorkoutImportStarter) is sent as the
                // import screen sends it; its ImportWorkout itself first hides the screen's notification, a WPF element
                var result = await workouts.Import(new dravivioWorkoutImportRequest { Content = File.ReadAllText(file), FileName = Path.GetFileName(file) });
                Assert.True(result.IsNew);
                var model = new WorkoutImportViewModel(new DialogService(), workouts, backend.Users);
                model.Load();
                model.Workout = result.Workout;
                Assert.Equal("Ramp", model.WorkoutName);
                Assert.Equal(dravivioWorkoutType.FTP, model.Workout.Type);
                Assert.Equal(new[] { (600f, 50f), (300f, 100f) }, model.Workout.Segments.Select(s => (s.Duration, s.Value)));

                model.WorkoutName = " Ramp 50-100 ";
                dravivioWorkout workout = model.Workout;
                model.Unload();
                WaitFor(() => workout.Name == "Ramp 50-100");
                Assert.Equal("Ramp 50-100", (await workouts.DownloadWorkoutById(workout.Id)).Name);
            }
        }

        [Fact]
        public async Task WorkoutRideGivesTheTrainerTheTargetOfTheIntervalBeingRidden()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (workouts, activities, messenger) = await SignIn(api, backend);
                RideWindowTests.ConnectSimulator(backend.LoggedUser);
                dravivioWorkout workout = await workouts.DownloadWorkoutById(2);        // Tempo Hour: 150 W, 200 W, 130 W

                // as the workout's pre-training starts it (its ride's view model needs WPF)
                var training = new dravivioTrainingWorkout(workout);
                backend.SetTraining(training);
                var rider = new dravivioTrainingWorkoutLocalUser(training, backend.LoggedUser, activities);
                training.AddMember(rider);
                Assert.True(training.Start());
                WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Target)?.Value == 150);
                Assert.Equal(150f, rider.TargetPower);

                training.SkipSegment();                                                  // the ride's "next interval"
                WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Target)?.Value == 200);
                Assert.Equal(200f, rider.TargetPower);
                Assert.True(training.End());
                backend.UnsetTraining(training);
                Assert.Null(backend.RunningTraining);
                Assert.True(activities.HasActivity(rider.Activity));                  // the ride's end opens its activity
                training.Dispose();
            }
        }

        [Fact]
        public async Task FtpTestsResultIsTheShareOfItsPowerAndBecomesTheRidersFtp()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (workouts, activities, messenger) = await SignIn(api, backend);
                dravivioUser user = backend.LoggedUser;
                RideWindowTests.ConnectSimulator(user);

                // as the FTP test's pre-training starts it, here with no warm-up and cool-down
                var test = new dravivioTrainingFTPTest(user.FTP, TimeSpan.Zero, TimeSpan.Zero);
                var rider = new dravivioTrainingFTPTestLocalUser(test, user, activities);
                backend.SetTraining(test);
                test.AddMember(rider);
                WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Power)?.IsValid == true);     // the rider pedals
                Assert.True(test.Start());
                WaitFor(() => test.ElapsedTime > 4);
                Assert.True(test.End());
                backend.UnsetTraining(test);
                test.Dispose();

                // the activity detail the ride's end opens shows the result in its summary
                dravivioActivity activity = rider.Activity;
                var summary = new Received<SetSummaryMessage>();
                messenger.Subscribe(summary);
                new ActivityDetailViewModel(activity).Handle(new RequestContentMessage(ActivityDetailViewModel.SUMMARY));
                var result = Assert.IsType<FtpTestResultViewModel>((await summary.Message.Task.WaitAsync(TimeSpan.FromSeconds(5))).ViewExtension);
                Assert.False(result.FTPResult.Success);                                 // not the whole 20 minutes
                Assert.Equal(0.95 * activity.GetAverageValue(dravivioAttribute.Power), result.FTPResult.NewValue, 10.0);
                Assert.True(result.DifferentFTP);

                result.SetFTP();
                Assert.Equal(result.FTPResult.NewValue, user.FTP);
                Assert.False(result.DifferentFTP);
            }
        }
    }
}
