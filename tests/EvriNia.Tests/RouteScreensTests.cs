/*
 * Exercises the route screens against the test API server. The SignIn helper registers the route
 * manager, route videos and a RouteService in the container for the signed-in user, and the
 * screens resolve them from there. The tests list a category's routes and filter them, and list
 * the routes whose videos are downloaded. They search through the search bar and the map view's
 * messenger subscription, open a route detail and add the route to favourites, and build a route
 * training from the pretraining screen on the simulator.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Tests;
using alroVel.Training.Profile;
using Caliburn.Micro;
using EvriNia.Routes;
using EvriNia.Routes.Messages;
using EvriNia.Routes.PreTraining;
using EvriNia.Training;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class RouteScreensTests
    {
        /// <summary>The app's container as the bootstrapper fills it, for the route screens.</summary>
        private static async Task<dravivioRouteManager> SignIn(TestApp app)
        {
            var routes = app.Add<dravivioRouteManager>(new dravivioRouteFileBasedManager(await app.SignIn()));
            app.Add(app.Backend.RouteVideos);
            app.Add(new RouteService(routes, app.Backend.ARDataManager, app.Messenger));
            return routes;
        }

        [Fact]
        public async Task CategoryShowsItsRoutesFromTheServerSortedAndFiltered()
        {
            using (var app = new TestApp())
            {
                dravivioRouteManager routes = await SignIn(app);
                var categories = new CategoriesViewModel();
                categories.Load();
                // The wait is set up before synchronizing, so a change raised during the sync is
                // not missed.
                Task listed = TestApp.Changed(categories, nameof(categories.Categories), () => categories.Categories?.Any() == true);
                Assert.True(await TestApiServer.Synchronize(routes));
                await listed;
                Assert.Equal(new[] { "Popular", "Created", "Favourites", "Mountains" }, categories.Categories.Select(c => c.Name));

                // Popular opens sorted by rating
                var model = new CategoryRoutesViewModel(categories.Categories.First());
                var filter = new RouteFilterViewModel();
                model.SetData(filter);
                // Set up before Load for the same reason: the change may come during loading.
                Task loaded = TestApp.Changed(model, nameof(model.Routes), () => model.Routes?.Length > 0);
                model.Load();
                await loaded;

                Assert.Equal("Popular", model.CategoryName);
                Assert.Equal(new[] { "Passo Giau", "Lake Loop" }, model.Routes.Select(r => r.Name));

                // Setting the grade limit narrows the routes already loaded, without another Load.
                filter.MaxGrade = MaxGrade.Five;
                Assert.Equal("Lake Loop", Assert.Single(model.Routes).Name);
                model.Unload();
                categories.Unload();
            }
        }

        [Fact]
        public async Task DownloadedRoutesAreTheRoutesOfTheDownloadedVideos()
        {
            using (var app = new TestApp())
            {
                dravivioRouteManager routes = await SignIn(app);
                dravivioRouteOverview giau = Assert.Single(await routes.DownloadRouteOverviews(1));
                var downloaded = new TaskCompletionSource<bool>();
                dravivioRouteVideo.dravivioRouteVideoAction done = v => downloaded.TrySetResult(v.IsDownloaded);
                // The handler is added after the download starts, so a video that is already
                // downloaded is caught by the IsDownloaded check below.
                dravivioRouteVideo video = app.Backend.RouteVideos.BeginDownloadRoute(giau, false, false);
                video.VideoDownloadFinished += done;
                if (video.IsDownloaded)
                    downloaded.TrySetResult(true);
                Assert.True(await downloaded.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                // Keeps the handler reachable until the download has been awaited.
                GC.KeepAlive(done);

                var model = new DownloadedRoutesViewModel();
                model.SetData(new RouteFilterViewModel());
                Task loaded = TestApp.Changed(model, nameof(model.Routes), () => model.Routes?.Length > 0);
                model.Load();
                await loaded;
                Assert.Equal("Passo Giau", Assert.Single(model.Routes).Name);
                model.Unload();
                // Deleting the video removes what this test downloaded.
                video.DeleteVideo();
            }
        }

        [Fact]
        public async Task SearchBarFindsRoutesByItsFilterAndTheMapViewSortsThem()
        {
            using (var app = new TestApp())
            {
                dravivioRouteManager routes = await SignIn(app);
                var bar = new SearchBarViewModel(true);
                // Collects the first SearchRoutesMessage published on the app's messenger.
                var sent = new Received<SearchRoutesMessage>();
                app.Messenger.Subscribe(sent);

                // A two-letter route name is refused: the bar shows its error and publishes
                // nothing.
                bar.RouteName = "pa";
                bar.Search();
                Assert.True(bar.ShowRouteNameError);
                Assert.False(sent.Message.Task.IsCompleted);

                // An author name alone passes, clears the error and publishes the search.
                bar.RouteName = "";
                bar.AuthorName = "ben";
                bar.Search();
                Assert.False(bar.ShowRouteNameError);
                SearchRoutesMessage message = await sent.Message.Task.WaitAsync(TimeSpan.FromSeconds(5));

                // the categories page opens the map view with the bar's search
                var model = new BrowseRoutesViewModel(message);
                // The model runs the message's search when built, and the map view lists the
                // author's two routes.
                await TestApp.Changed(model, nameof(model.Routes), () => model.Routes.Count > 0);
                Assert.Equal(new[] { "Harbour Sprint", "Passo Giau" }, model.Routes.Select(r => r.Name));

                bar.HasVideo = true;
                // From here on the model takes further search messages, so the next search, now
                // with HasVideo, narrows the list to the route that has a video.
                model.Subscribe();
                Task found = TestApp.Changed(model, nameof(model.Routes), () => model.Routes.Count == 1);
                bar.Search();
                await found;
                Assert.Equal("Passo Giau", Assert.Single(model.Routes).Name);
                model.Unsubscribe();
            }
        }

        [Fact]
        public async Task RouteDetailShowsRecordsAndVideoAndAddsTheRouteToFavourites()
        {
            using (var app = new TestApp())
            {
                dravivioRouteManager routes = await SignIn(app);
                dravivioRouteOverview giau = Assert.Single(await routes.DownloadRouteOverviews(1));
                var refreshed = new Received<RefreshRoutesMessage>();
                app.Messenger.Subscribe(refreshed);

                // The detail loads its content on creation, and ContentLoaded marks the end of
                // that load.
                var detail = new RouteDetailViewModel(giau, 3);
                await TestApp.Changed(detail, nameof(detail.ContentLoaded), () => detail.ContentLoaded);
                Assert.Equal(new[] { "ben", "anna" }, detail.RouteRecords.Select(r => r.UserName));
                Assert.Equal(TimeSpan.FromSeconds(280), detail.RouteRecord);
                detail.Load();
                Assert.True(detail.CanStartDownloadVideo);

                Assert.False(giau.IsFavourite);
                // Adding to favourites publishes a route-list refresh; both the overview object
                // and a fresh download from the server then show the route as a favourite.
                detail.AddToFavourites();
                await refreshed.Message.Task.WaitAsync(TimeSpan.FromSeconds(30));
                Assert.True(giau.IsFavourite);
                Assert.True(Assert.Single(await routes.DownloadRouteOverviews(1)).IsFavourite);
                detail.Unload();
            }
        }

        [Fact]
        public async Task PretrainingBuildsTheRouteTrainingOnTheMockTrainer()
        {
            using (var app = new TestApp())
            {
                dravivioRouteManager routes = await SignIn(app);
                RideWindowTests.ConnectSimulator(app.Backend.LoggedUser);
                // The pretraining screen resolves these check models from the container.
                app.Add(new TrainerCheckViewModel(app.Backend.Users));
                app.Add(new PretrainingCheckerViewModel(app.Backend.Users));
                dravivioRouteOverview giau = Assert.Single(await routes.DownloadRouteOverviews(1));
                var model = new PretrainingViewModel(giau);
                Assert.True(model.TrainerCheck.CheckTrainer());

                // the start (Handle of StartRouteTrainingRequest) builds the training with CreateTraining, then its
                // riders with the ride windows (WPF, which does not run here)
                dravivioRoute route = await IoC.Get<RouteService>().GetOrDownloadRoute(giau);
                // CreateTraining is private, so reflection calls it with the route and true, which
                // turns on race mode.
                var training = (dravivioTrainingProfile)typeof(PretrainingViewModel).GetMethod("CreateTraining", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(model, new object[] { route, true });
                // Creating the training also makes it the backend's running training.
                Assert.Same(training, app.Backend.RunningTraining);
                Assert.Same(route, training.Route);
                Assert.True(training.RaceMode);
            }
        }
    }
}
