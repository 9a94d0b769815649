/*
 * Tests for the workout manager against a TestApiServer. The SignIn helper creates the server,
 * signs an account in and returns a file-based workout manager for that user, and each test
 * disposes the returned server through a using block. The tests cover synchronizing categories,
 * reading workouts back with the server gone, text search, workout detail with favourites and
 * passes, ERG import and renaming, and TrainingPeaks workouts of the day.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Api;
using alroVel.User;
using alroVel.Workout;
using alroVel.Workout.Tp;
using Xunit;

namespace alroVel.Tests
{
    [Collection(TestDataDir.Collection)]
    public class WorkoutTests
    {
        /// <summary>
        /// The caller receives and owns the TestApiServer in the tuple and is responsible for
        /// disposing it.
        /// </summary>
        private static async Task<(TestApiServer api, dravivioUser user, dravivioWorkoutManager workouts)> SignIn(string account = "anna")
        {
            var api = new TestApiServer();
            dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), account);
            return (api, user, new dravivioWorkoutFileBaseManager(user));
        }

        [Fact]
        public async Task CategoriesAndTheirWorkoutsSyncLoadOfflineAndAreFoundByText()
        {
            var (api, user, workouts) = await SignIn();
            using (api)
            {
                Assert.True(await TestApiServer.Synchronize(workouts));
                Assert.Equal(new[] { "Popular", "Created", "Favourites", "Endurance", "TrainingPeaks" }, workouts.Categories.Select(c => c.Name));
                Assert.True(await TestApiServer.Synchronize(workouts.GetWorkoutsByCategoryId(4), false));

                var found = new TaskCompletionSource<dravivioWorkout[]>();
                // Search results arrive through WorkoutFindFinished; the handler is attached
                // before BeginFind and reads FindResult from the manager passed in, and "tempo"
                // must match only workout 2.
                dravivioWorkoutManager.dravivioWorkoutManagerAction finished = m => found.TrySetResult(m.FindResult);
                workouts.WorkoutFindFinished += finished;
                Assert.True(workouts.BeginFind(new dravivioWorkoutFindRequest { Name = "tempo" }));
                Assert.Equal(2, Assert.Single(await found.Task.WaitAsync(TimeSpan.FromSeconds(30))).Id);

                // The server is disposed while api is still in scope. The new manager built
                // afterwards must serve category 4 entirely from what the earlier synchronization
                // stored, including durations, types and segment values.
                api.Server.Dispose();
                var offline = new dravivioWorkoutFileBaseManager(user);
                var endurance = offline.GetWorkoutsByCategoryId(4);
                Assert.Equal(new[] { "Sweet Spot 3x10", "Hill Repeats" }, endurance.Select(w => w.Name));
                Assert.Equal(3600f, endurance[0].Duration);
                Assert.Equal(dravivioWorkoutType.Slope, endurance[1].Type);
                Assert.Equal(new[] { 2f, 8, 2, 8, 1 }, endurance[1].Segments.Select(s => s.Value));
                GC.KeepAlive(finished);
            }
        }

        [Fact]
        public async Task DetailHasItsSegmentsIsMadeFavouriteAndListsTheRidersPasses()
        {
            var (api, user, workouts) = await SignIn();
            using (api)
            {
                // The detail is downloaded before the manager has synchronized, and it comes back
                // with segments, one instruction, certification and the favourite flag.
                dravivioWorkout workout = await workouts.DownloadWorkoutById(1);
                Assert.Equal(dravivioWorkoutType.FTP, workout.Type);
                Assert.Equal(new[] { 55f, 90, 55, 90, 55, 90, 50 }, workout.Segments.Select(s => s.Value));
                Assert.Equal("Hold it steady.", Assert.Single(workout.Instructions).Text);
                Assert.Equal(3, workout.Certification);
                Assert.False(workout.IsFavourite);

                Assert.True(await TestApiServer.Synchronize(workouts));
                // After adding the favourite, the same instance is the single workout of category
                // 3. A fresh download also reports it as favourite, so the change reached the
                // server.
                Assert.True(await workouts.FavouriteOperation(dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Add, workout));
                Assert.True(workout.IsFavourite);
                Assert.Same(workout, Assert.Single(workouts.GetWorkoutsByCategoryId(3)));
                Assert.True((await workouts.DownloadWorkoutById(1)).IsFavourite);

                // The first returned pass, activity 5, is the signed-in anna's own one-hour ride.
                var passes = await workouts.GetWorkoutPassageList(1, 10);
                Assert.Equal(new[] { 5, 4 }, passes.Select(p => p.ActivityID));
                Assert.Equal(new DateTime(2024, 5, 9), passes[0].Date);
                Assert.Equal(TimeSpan.FromHours(1), passes[0].Duration);
                Assert.Equal("anna", passes[0].UserName);
            }
        }

        [Fact]
        public async Task ImportedWorkoutFileIsRenamedAndKeptByTheServer()
        {
            var (api, user, workouts) = await SignIn();
            using (api)
            {
                Assert.True(await TestApiServer.Synchronize(workouts));
                // ERG data in minutes and watts. The points 0.00 to 5.00 at 100 W and 5.00 to 7.50
                // at 250 W become two segments, 300 s at 100 and 150 s at 250, with the repeated
                // 5.00 marking the step.
                string erg = "[COURSE HEADER]\r\nVERSION = 2\r\nUNITS = ENGLISH\r\nDESCRIPTION = Two steps\r\nMINUTES WATTS\r\n[END COURSE HEADER]\r\n" +
                    "[COURSE DATA]\r\n0.00\t100\r\n5.00\t100\r\n5.00\t250\r\n7.50\t250\r\n[END COURSE DATA]\r\n";
                var request = new dravivioWorkoutImportRequest { FileName = "steps.erg", Content = erg };

                // The name comes from the file name without its extension. Re-importing the same
                // content under another file name gives IsNew false, so duplicates are recognized
                // by content, and a plain text file is rejected with dravivioApiException.
                dravivioWorkoutImportResult result = await workouts.Import(request);
                Assert.True(result.IsNew);
                dravivioWorkout workout = result.Workout;
                Assert.Equal("steps", workout.Name);
                Assert.Equal(dravivioWorkoutType.Power, workout.Type);
                Assert.Equal(new[] { (300f, 100f), (150f, 250f) }, workout.Segments.Select(s => (s.Duration, s.Value)));
                Assert.Contains(workout, workouts.GetWorkoutsByCategoryId(2));
                Assert.False((await workouts.Import(new dravivioWorkoutImportRequest { FileName = "again.erg", Content = erg })).IsNew);

                await Assert.ThrowsAsync<dravivioApiException>(() => workouts.Import(new dravivioWorkoutImportRequest { FileName = "notes.txt", Content = "Ride more." }));

                // Renaming updates the local object and the server copy, which is checked by
                // downloading the workout again.
                await workouts.ChangeWorkoutName(workout, "Two Steps");
                Assert.Equal("Two Steps", workout.Name);
                Assert.Equal("Two Steps", (await workouts.DownloadWorkoutById(workout.Id)).Name);
            }
        }

        [Fact]
        public async Task TrainingPeaksWorkoutOfTheDayIsImportedAndAnUnlinkedAccountIsRefused()
        {
            var (api, user, workouts) = await SignIn();
            using (api)
            {
                Assert.True(await TestApiServer.Synchronize(workouts));
                // Of the two workouts of the day, only 9001 carries an attached workout, and its
                // FTP is 215.
                var wods = await workouts.GetTpWodList();
                Assert.Equal(new long[] { 9001, 9002 }, wods.Select(w => w.Id));
                Assert.Null(wods[1].Workout);
                Assert.Equal(215, wods[0].FTP);

                // The imported workout becomes the single instance in category 11, and importing
                // the same id again returns the same workout id instead of a second copy.
                dravivioWorkout workout = await workouts.ImportTpWod(wods[0].Id);
                Assert.Equal("Threshold 2x20", workout.Name);
                Assert.Equal(3900f, workout.Duration);
                Assert.Same(workout, Assert.Single(workouts.GetWorkoutsByCategoryId(11)));
                Assert.Equal(workout.Id, (await workouts.ImportTpWod(wods[0].Id)).Id);

                // A second account signed in on the same server is refused by GetTpWodList with
                // dravivioApiNotAuthorizedForRemoteApiException.
                dravivioUser ben = await api.SignIn(new dravivioUserFileBasedManager(), "ben");
                await Assert.ThrowsAsync<dravivioApiNotAuthorizedForRemoteApiException>(() => new dravivioWorkoutFileBaseManager(ben).GetTpWodList());
            }
        }
    }
}
