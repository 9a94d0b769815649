/*
 * Runs the route manager against a local test API server, signed in as one user. Category lists
 * and their route overviews come from the server and stay on disk, so a manager built later can
 * read them offline. Routes are found by text or map area and downloaded with their geometry.
 * Favourites and ratings round-trip through the server into shared overview objects. A route video
 * is downloaded with a pause, and route records and splits are read. An editor route loads from a
 * track file. Each server test starts from SignIn and disposes the server when it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using alroVel.IO;
using alroVel.Route;
using alroVel.Route.OldModel;
using alroVel.Route.RouteRecords;
using alroVel.Route.RouteVideo;
using alroVel.User;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>
    /// Tests in the TestDataDir collection never run in parallel with each other, so the file-based
    /// managers of different tests do not work at the same time.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class RouteManagerTests
    {
        /// <summary>
        /// Starts a test server, signs in "anna" through a file-based user manager and builds a
        /// file-based route manager for her; the caller owns the returned server and must dispose
        /// it.
        /// </summary>
        private static async Task<(TestApiServer api, dravivioUser user, dravivioRouteManager routes)> SignIn()
        {
            var api = new TestApiServer();
            dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
            return (api, user, new dravivioRouteFileBasedManager(user));
        }

        /// <summary>
        /// Runs one asynchronous search and takes its result from FindingRoutesResult when
        /// FindFinished fires; WaitAsync throws a TimeoutException if that takes over 30 seconds.
        /// </summary>
        private static async Task<dravivioRouteOverview[]> Find(dravivioRouteManager routes, dravivioRouteFindRequest request)
        {
            var found = new TaskCompletionSource<dravivioRouteOverview[]>();
            // TrySetResult rather than SetResult, so a second FindFinished event does not throw on
            // the already completed source.
            dravivioRouteManager.dravivioRouteManagerAction finished = m => found.TrySetResult(m.FindingRoutesResult);
            routes.FindFinished += finished;
            // The handler is attached before BeginFind so a search that finishes at once is still
            // caught; BeginFind must report that it started.
            Assert.True(routes.BeginFind(request));
            dravivioRouteOverview[] result = await found.Task.WaitAsync(TimeSpan.FromSeconds(30));
            // Detaching keeps this handler from reacting to a later Find on the same manager.
            routes.FindFinished -= finished;
            return result;
        }

        [Fact]
        public async Task CategoriesAndTheirRoutesComeFromTheServerAndLoadAgainOffline()
        {
            var (api, user, routes) = await SignIn();
            using (api)
            {
                // The first synchronization fills the category list from the server, and the four
                // names must come in this order.
                Assert.True(await TestApiServer.Synchronize(routes));
                Assert.Equal(new[] { "Popular", "Created", "Favourites", "Mountains" }, routes.Categories.Select(c => c.Name));
                Assert.True(await TestApiServer.Synchronize(routes.GetRouteOverviewsByCategoryId(4), false));

                // With the server disposed, a fresh manager for the same user can only read what
                // the synchronizations above left on disk, so category 4 and its two routes show
                // they were kept locally.
                api.Server.Dispose();
                var offline = new dravivioRouteFileBasedManager(user);
                Assert.Equal("Mountains", offline.GetCategoryById(4).Name);
                var mountains = offline.GetRouteOverviewsByCategoryId(4);
                Assert.Equal(new[] { "Passo Giau", "Harbour Sprint" }, mountains.Select(r => r.Name));
                // Length and UpClimb of the first route come back as 1000 and 50 from the local
                // copy.
                Assert.Equal(1000f, mountains[0].Length);
                Assert.Equal(50, mountains[0].UpClimb);
            }
        }

        [Fact]
        public async Task FindsRoutesByTextAndAreaAndGetsTheDetailWithItsPoints()
        {
            var (api, user, routes) = await SignIn();
            using (api)
            {
                // The lowercase search text "lake" still finds exactly one route, "Lake Loop".
                Assert.Equal("Lake Loop", Assert.Single(await Find(routes, new dravivioRouteFindRequest { Name = "lake" })).Name);
                // A box from 46 to 47 degrees latitude and 11 to 13 degrees longitude contains
                // route 1 alone.
                var alps = new dravivioRouteFindRequest { NorthEastLatitude = 47, NorthEastLongitude = 13, SouthWestLatitude = 46, SouthWestLongitude = 11 };
                Assert.Equal(1, Assert.Single(await Find(routes, alps)).ID);

                dravivioRoute route = await routes.GetOrDownloadRoute(1);
                var points = route.GeometryPoints.ToList();
                Assert.Equal(3, points.Count);
                // The first and last of the three points lie about 1000 m apart, and the slope
                // reads 6 at 250 m but 4 at 750 m, so it changes between the two halves.
                Assert.InRange(dravivioRouteMath.GetDistance(points[0].Latitude, points[0].Longitude, points[2].Latitude, points[2].Longitude), 995, 1005);
                Assert.Equal(6, dravivioRouteMath.GetSlopeInDistance(points, 250), 6);
                Assert.Equal(4, dravivioRouteMath.GetSlopeInDistance(points, 750), 6);
                // After the download the manager hands back the very same route instance by id,
                // not a new copy.
                Assert.Same(route, routes.GetDownloadedRouteById(1));
            }
        }

        [Fact]
        public async Task FavouriteAndRatingAreKeptByTheServerAndShownByTheNextSynchronization()
        {
            var (api, user, routes) = await SignIn();
            using (api)
            {
                Assert.True(await TestApiServer.Synchronize(routes));
                var popular = routes.GetRouteOverviewsByCategoryId(1);
                Assert.True(await TestApiServer.Synchronize(popular, false));
                dravivioRouteOverview giau = popular.GetById(1);
                Assert.Equal(4, giau.Rating);

                // Both the favourite and the comment with 2 go to the server; downloading route
                // 1's overview again shows it marked favourite and its rating moved from 4 to 3.
                Assert.True(await routes.FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add, giau));
                Assert.True(await routes.AddComment(1, 2, "Hard but nice."));
                dravivioRouteOverview kept = Assert.Single(await routes.DownloadRouteOverviews(1));
                Assert.True(kept.IsFavourite);
                Assert.Equal(3, kept.Rating);

                // After synchronizing, the favourites list of category 3 holds the same object
                // already in the popular list, so overviews are shared between categories.
                var favourites = routes.GetRouteOverviewsByCategoryId(3);
                Assert.True(await TestApiServer.Synchronize(favourites));
                Assert.Same(giau, Assert.Single(favourites));
                // Synchronizing the popular list again updates that shared object in place, so
                // giau now reads rating 3.
                Assert.True(await TestApiServer.Synchronize(popular));
                Assert.Equal(3, giau.Rating);
            }
        }

        [Fact]
        public async Task RouteVideoDownloadsWithAPauseIsListedAndDeleted()
        {
            var (api, user, routes) = await SignIn();
            using (api)
            {
                dravivioRouteOverview overview = Assert.Single(await routes.DownloadRouteOverviews(1));
                var videos = new dravivioRouteFileBasedVideoManager();
                var finished = new TaskCompletionSource<bool>();
                // RunContinuationsAsynchronously keeps the await below from continuing inline on
                // the download thread that completes this source inside the progress event.
                var pausing = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                dravivioRouteVideo.dravivioRouteVideoAction done = v => finished.TrySetResult(v.IsDownloaded);
                // The download pauses at its first progress, on its own thread, so it cannot end before the pause.
                dravivioRouteVideo.dravivioRouteVideoAction pause = v => { if (!pausing.Task.IsCompleted) pausing.TrySetResult(v.PauseDownload()); };
                // Progress and finish handlers are attached as soon as the manager raises
                // VideoAdded for the new video.
                dravivioRouteVideo.dravivioRouteVideoAction added = v => { v.VideoDownloadProgressChanged += pause; v.VideoDownloadFinished += done; };
                videos.VideoAdded += added;

                dravivioRouteVideo video = videos.BeginDownloadRoute(overview, false, false);
                Assert.True(await pausing.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                // The size at the pause must be unchanged 300 ms later, which shows no data
                // arrives while paused.
                long paused = video.DownloadedSize;
                await Task.Delay(300);
                Assert.False(video.DownloadInProgress);
                Assert.Equal(paused, video.DownloadedSize);
                Assert.True(video.ResumeDownload());
                Assert.True(await finished.Task.WaitAsync(TimeSpan.FromSeconds(30)));

                // The finished file sits in the default video directory and its length equals the
                // VideoSize the server gave in the overview.
                var file = new FileInfo(video.LocalFilePath);
                Assert.Equal(dravivioRouteVideoManager.GetDefaultVideoDirectory().FullName, file.DirectoryName);
                Assert.Equal(overview.VideoSize, file.Length);
                // A second manager finds the downloaded video of route 1 by itself.
                var listed = new dravivioRouteFileBasedVideoManager();
                dravivioRouteVideo again = listed.GetVideoInfoForRoute(1);
                Assert.True(again.IsDownloaded);

                // Deleting through the second manager removes the file and empties that manager's
                // list.
                again.DeleteVideo();
                Assert.False(File.Exists(file.FullName));
                Assert.Empty(listed.Videos);
                // Keeps the finish handler reachable until the end of the test.
                GC.KeepAlive(done);
            }
        }

        [Fact]
        public async Task RouteRecordsAndSplitResults()
        {
            var (api, user, routes) = await SignIn();
            using (api)
            {
                dravivioRoute route = await routes.GetOrDownloadRoute(1);
                // Route 1 carries the overall record of 280 s and the signed-in user's own time of
                // 300 s.
                Assert.Equal(TimeSpan.FromSeconds(280), route.OverallRecordTime);
                Assert.Equal(TimeSpan.FromSeconds(300), route.UserRecordTime);

                Assert.True(await TestApiServer.Synchronize(route.Splits));
                Assert.Equal(new[] { "Half", "Top" }, route.Splits.Select(s => s.SplitName));
                Assert.Equal(new[] { "anna", "ben" }, route.Splits[0].UserResults.Select(r => r.UserName));
                // The record list is ranked: ben, whose 280 s is the overall record, first and
                // anna second.
                Assert.Equal(new[] { 1, 2 }, route.Records.Select(r => r.Position));
                Assert.Equal(new[] { "ben", "anna" }, route.Records.Select(r => r.UserName));

                // With SortDuration false the same two records come back as anna before ben, and
                // ben's entry still holds 280 s.
                var records = new dravivioApiOperationGetRouteRecords(user, 1, new dravivioApiOperationGetRouteRecords.Filter { SortDuration = false }, 10, 0);
                await records.Start();
                Assert.Equal(new[] { "anna", "ben" }, records.Result.Select(r => r.UserName));
                Assert.Equal(TimeSpan.FromSeconds(280), records.Result[1].Duration);
            }
        }

        [Fact]
        public void EditorRouteIsLoadedFromARouteFileInTheEditorDir()
        {
            using (var data = new TestDataDir())
            {
                // Altitude points at 0 and 400 rising from 300 to 320 give a length of 400 and a
                // slope of 20 / 400 = 5 percent at 200.
                var track = new Track { Name = "Quarry Hill", GID = 7 };
                track.AltitudePoints.Add(new AltitudePoint(0, 300) { Latitude = 50.1, Longitude = 14.4 });
                track.AltitudePoints.Add(new AltitudePoint(400, 320) { Latitude = 50.1036, Longitude = 14.4 });
                string dir = Directory.CreateDirectory(Path.Combine(data.Path, "Editor", "quarry")).FullName;
                track.SaveXmlToFile(Path.Combine(dir, Track.TRACK_FILE));
                // The track file sits in Editor/quarry while EditorDirectory points at Editor, so
                // the route is found in a subfolder.
                EditorRouteManager.EditorDirectory = Path.GetDirectoryName(dir);
                try
                {
                    var videos = new dravivioRouteFileBasedVideoManager();
                    // The route is fetched by the track's GID of 7.
                    dravivioRoute route = videos.GetEditorRoute(7);
                    Assert.Same(route, Assert.Single(videos.EditorRoutes));
                    Assert.Equal("Quarry Hill", route.OverView.Name);
                    Assert.Equal(400f, route.OverView.Length);
                    Assert.Equal(50.1, route.OverView.Latitude);
                    Assert.Equal(5, dravivioRouteMath.GetSlopeInDistance(route.GeometryPoints.ToList(), 200), 6);
                }
                finally
                {
                    // EditorDirectory is static, so it is reset even when an assertion fails and
                    // later tests do not see this folder.
                    EditorRouteManager.EditorDirectory = null;
                }
            }
        }
    }
}
