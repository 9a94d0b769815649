/*
 * Workout screen and ride tests on a signed-in test app. The SignIn helper first adds the
 * file-based workout and activity managers to the container. The tests cover the category list and
 * its filter, and a workout file's import and rename. They also cover a workout ride feeding the
 * trainer its interval targets. The last one runs an FTP test whose result reaches the activity
 * summary and becomes the rider's FTP.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using alroVel;
using alroVel.Activity;
using alroVel.Tests;
using alroVel.Training.FTPTest;
using alroVel.Training.Workout;
using alroVel.User;
using alroVel.Workout;
using EvriNia.Activities.Detail;
using EvriNia.Controls;
using EvriNia.Workouts;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class WorkoutScreensTests
    {
        /// <summary>The app's container as the bootstrapper fills it, for the workout screens and rides.</summary>
        private static async Task<(dravivioWorkoutManager workouts, dravivioActivityManager activities)> SignIn(TestApp app)
        {
            dravivioUser user = await app.SignIn();
            // Each manager goes into the container under its base type, as the screens ask for it.
            // The tuple hands the same instances back to the test.
            return (app.Add<dravivioWorkoutManager>(new dravivioWorkoutFileBaseManager(user)),
                app.Add<dravivioActivityManager>(new dravivioActivityFileBasedManager(user)));
        }

        [Fact]
        public async Task CategoryListsItsWorkoutsAndTheFilterNarrowsThem()
        {
            using (var app = new TestApp())
            {
                var (workouts, activities) = await SignIn(app);
                var categories = new CategoriesViewModel();
                categories.Load();
                // The wait is set up before synchronizing so that a change raised during it is not
                // missed. Changed also checks the condition right away.
                Task listed = TestApp.Changed(categories, nameof(categories.Categories), () => categories.Categories?.Any() == true);
                Assert.True(await TestApiServer.Synchronize(workouts));
                await listed;
                // Compared as a sequence, so the order counts as well as the names.
                Assert.Equal(new[] { "Popular", "Created", "Favourites", "Endurance", "TrainingPeaks" }, categories.Categories.Select(c => c.Name));

                var model = new CategoryWorkoutsViewModel(categories.Categories.Single(c => c.Name == "Endurance"));
                var filter = new WorkoutFilterViewModel();
                model.SetData(filter);
                // Workouts can be null before loading. The null-safe check then compares null with
                // 0, which is false, so the wait goes on.
                Task loaded = TestApp.Changed(model, nameof(model.Workouts), () => model.Workouts?.Length > 0);
                model.Load();
                // The list awaited must already show only FTP workouts. A filter change made
                // during the load therefore applies to the list once it arrives.
                filter.WorkoutType = dravivioWorkoutType.FTP;       // chosen while the list synchronizes
                await loaded;
                Assert.Equal("Endurance", model.CategoryName);
                Assert.Equal("Sweet Spot 3x10", Assert.Single(model.Workouts).Name);

                // Setting the filter back to Any widens the list at once, without another Load.
                filter.WorkoutType = dravivioWorkoutType.Any;
                Assert.Equal(new[] { "Hill Repeats", "Sweet Spot 3x10" }, model.Workouts.Select(w => w.Name));
                model.Unload();
                categories.Unload();
            }
        }

        [Fact]
        public async Task ImportedWorkoutFileBecomesAWorkoutUnderTheNameTheRiderGivesIt()
        {
            using (var app = new TestApp())
            {
                var (workouts, activities) = await SignIn(app);
                // CreateDirectory returns the directory whether or not it exists yet, so the file
                // can be written either way.
                string file = Path.Combine(Directory.CreateDirectory(dravivioApplicationBackendConfig.DataDirName).FullName, "Ramp.mrc");
                // The course rows step from 50 percent at minute 0 to 10, to 100 percent at minute
                // 10 to 15. That gives 600 s at 50 and 300 s at 100, as the assertion below
                // expects.
                File.WriteAllText(file, "[COURSE HEADER]\nMINUTES PERCENT\n[END COURSE HEADER]\n[COURSE DATA]\n0\t50\n10\t50\n10\t100\n15\t100\n[END COURSE DATA]\n");

                // the file opened, dropped on the window or given on the command line (WorkoutImportStarter) is sent as the
                // import screen sends it; its ImportWorkout itself first hides the screen's notification, a WPF element
                var result = await workouts.Import(new dravivioWorkoutImportRequest { Content = File.ReadAllText(file), FileName = Path.GetFileName(file) });
                // The first import of this content creates a new workout.
                Assert.True(result.IsNew);
                var model = new WorkoutImportViewModel(new DialogService(), workouts, app.Backend.Users);
                model.Load();
                model.Workout = result.Workout;
                // The offered name is the file name without its extension.
                Assert.Equal("Ramp", model.WorkoutName);
                // A workout given in percent comes in as an FTP-type workout.
                Assert.Equal(dravivioWorkoutType.FTP, model.Workout.Type);
                Assert.Equal(new[] { (600f, 50f), (300f, 100f) }, model.Workout.Segments.Select(s => (s.Duration, s.Value)));

                // The surrounding spaces are trimmed, as the wait below expects "Ramp 50-100".
                model.WorkoutName = " Ramp 50-100 ";
                dravivioWorkout workout = model.Workout;
                // The rename is stored on Unload and lands later, hence the wait. The workout is
                // then read back from the manager to see the stored name.
                model.Unload();
                TestApp.WaitFor(() => workout.Name == "Ramp 50-100");
                Assert.Equal("Ramp 50-100", (await workouts.DownloadWorkoutById(workout.Id)).Name);
            }
        }

        [Fact]
        public async Task WorkoutRideGivesTheTrainerTheTargetOfTheIntervalBeingRidden()
        {
            using (var app = new TestApp())
            {
                var (workouts, activities) = await SignIn(app);
                RideWindowTests.ConnectSimulator(app.Backend.LoggedUser);
                dravivioWorkout workout = await workouts.DownloadWorkoutById(2);        // Tempo Hour: 150 W, 200 W, 130 W

                // as the workout's pre-training starts it (its ride's view model needs WPF)
                var training = new dravivioTrainingWorkout(workout);
                // The training is registered with the backend before the rider joins and before it
                // starts. UnsetTraining at the end clears RunningTraining again.
                app.Backend.SetTraining(training);
                var rider = new dravivioTrainingWorkoutLocalUser(training, app.Backend.LoggedUser, activities);
                training.AddMember(rider);
                Assert.True(training.Start());
                // Waiting on the recorded Target value, rather than TargetPower alone, means the
                // first 150 W segment has reached the rider's activity.
                TestApp.WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Target)?.Value == 150);
                Assert.Equal(150f, rider.TargetPower);

                training.SkipSegment();                                                  // the ride's "next interval"
                // Skipping moves straight to the second segment, so the target becomes 200 W.
                TestApp.WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Target)?.Value == 200);
                Assert.Equal(200f, rider.TargetPower);
                Assert.True(training.End());
                app.Backend.UnsetTraining(training);
                Assert.Null(app.Backend.RunningTraining);
                // After End and UnsetTraining, no training runs and the manager holds the ride's
                // activity.
                Assert.True(activities.HasActivity(rider.Activity));                  // the ride's end opens its activity
                training.Dispose();
            }
        }

        [Fact]
        public async Task FtpTestsResultIsTheShareOfItsPowerAndBecomesTheRidersFtp()
        {
            using (var app = new TestApp())
            {
                var (workouts, activities) = await SignIn(app);
                dravivioUser user = app.Backend.LoggedUser;
                RideWindowTests.ConnectSimulator(user);

                // as the FTP test's pre-training starts it, here with no warm-up and cool-down
                var test = new dravivioTrainingFTPTest(user.FTP, TimeSpan.Zero, TimeSpan.Zero);
                var rider = new dravivioTrainingFTPTestLocalUser(test, user, activities);
                app.Backend.SetTraining(test);
                test.AddMember(rider);
                // The test starts only after the simulator delivers a valid power value.
                TestApp.WaitFor(() => rider.GetLastActivityValueByAttribute(dravivioAttribute.Power)?.IsValid == true);     // the rider pedals
                Assert.True(test.Start());
                // About four seconds of riding is enough for a result, though far short of the
                // full test.
                TestApp.WaitFor(() => test.ElapsedTime > 4);
                Assert.True(test.End());
                app.Backend.UnsetTraining(test);
                test.Dispose();

                // the activity detail the ride's end opens shows the result in its summary
                dravivioActivity activity = rider.Activity;
                // The handler is subscribed before the request, so the summary message published
                // in reply is caught.
                var summary = new Received<SetSummaryMessage>();
                app.Messenger.Subscribe(summary);
                new ActivityDetailViewModel(activity).Handle(new RequestContentMessage(ActivityDetailViewModel.SUMMARY));
                // Fails the test if no summary arrives within five seconds.
                SetSummaryMessage shown = await summary.Message.Task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal(activity.GetAverageValue(dravivioAttribute.Speed), shown.AverageSpeed);
                Assert.Equal(activity.GetAverageValue(dravivioAttribute.Cadence), shown.AverageCadence);
                var result = Assert.IsType<FtpTestResultViewModel>(shown.ViewExtension);
                Assert.False(result.FTPResult.Success);                                 // not the whole 20 minutes
                // The new FTP is 95 percent of the ride's average power, within 10 W. For example,
                // an average of 200 W gives 190 W.
                Assert.Equal(0.95 * activity.GetAverageValue(dravivioAttribute.Power), result.FTPResult.NewValue, 10.0);
                // DifferentFTP holds while the result differs from the user's FTP. Once SetFTP
                // copies the result over, it turns false.
                Assert.True(result.DifferentFTP);

                result.SetFTP();
                Assert.Equal(result.FTPResult.NewValue, user.FTP);
                Assert.False(result.DifferentFTP);
            }
        }
    }
}
