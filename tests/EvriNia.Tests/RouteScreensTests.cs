using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Tests;
using alroVel.Training.Profile;
using alroVel.User;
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
        private sealed class Received<T> : IHandle<T>
        {
            public readonly TaskCompletionSource<T> Message = new TaskCompletionSource<T>();

            public void Handle(T message)
            {
                Message.TrySetResult(message);
            }
        }

        /// <summary>The app's container as the bootstrapper fills it, for the route screens.</summary>
        private static async Task<(dravivioRouteManager routes, EventAggregator messenger)> SignIn(TestApiServer api, dravivioApplicationBackend backend)
        {
            dravivioUser user = await api.SignIn(backend.Users, "anna");
            var routes = new dravivioRouteFileBasedManager(user);
            var messenger = new EventAggregator();
            var service = new RouteService(routes, backend.ARDataManager, messenger);
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger
                : type == typeof(dravivioUsersManager) ? backend.Users
                : type == typeof(dravivioApplicationBackend) ? backend
                : type == typeof(dravivioRouteVideoManager) ? backend.RouteVideos
                : type == typeof(RouteService) ? service
                : type == typeof(dravivioRouteManager) ? (object)routes : null;
            return (routes, messenger);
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
        public async Task CategoryShowsItsRoutesFromTheServerSortedAndFiltered()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (routes, messenger) = await SignIn(api, backend);
                var categories = new CategoriesViewModel();
                categories.Load();
                Task listed = Changed(categories, nameof(categories.Categories), () => categories.Categories?.Any() == true);
                Assert.True(await TestApiServer.Synchronize(routes));
                await listed;
                Assert.Equal(new[] { "Popular", "Created", "Favourites", "Mountains" }, categories.Categories.Select(c => c.Name));

                // Popular opens sorted by rating
                var model = new CategoryRoutesViewModel(categories.Categories.First());
                var filter = new RouteFilterViewModel();
                model.SetData(filter);
                Task loaded = Changed(model, nameof(model.Routes), () => model.Routes?.Length > 0);
                model.Load();
                await loaded;

                Assert.Equal("Popular", model.CategoryName);
                Assert.Equal(new[] { "Passo Giau", "Lake Loop" }, model.Routes.Select(r => r.Name));

                filter.MaxGrade = MaxGrade.Five;
                Assert.Equal("Lake Loop", Assert.Single(model.Routes).Name);
                model.Unload();
                categories.Unload();
            }
        }

        [Fact]
        public async Task DownloadedRoutesAreTheRoutesOfTheDownloadedVideos()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (routes, messenger) = await SignIn(api, backend);
                dravivioRouteOverview giau = Assert.Single(await routes.DownloadRouteOverviews(1));
                var downloaded = new TaskCompletionSource<bool>();
                dravivioRouteVideo.dravivioRouteVideoAction done = v => downloaded.TrySetResult(v.IsDownloaded);
                dravivioRouteVideo video = backend.RouteVideos.BeginDownloadRoute(giau, false, false);
                video.VideoDownloadFinished += done;
                if (video.IsDownloaded)
                    downloaded.TrySetResult(true);
                Assert.True(await downloaded.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                GC.KeepAlive(done);

                var model = new DownloadedRoutesViewModel();
                model.SetData(new RouteFilterViewModel());
                Task loaded = Changed(model, nameof(model.Routes), () => model.Routes?.Length > 0);
                model.Load();
                await loaded;
                Assert.Equal("Passo Giau", Assert.Single(model.Routes).Name);
                model.Unload();
                video.DeleteVideo();
            }
        }

        [Fact]
        public async Task SearchBarFindsRoutesByItsFilterAndTheMapViewSortsThem()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (routes, messenger) = await SignIn(api, backend);
                var bar = new SearchBarViewModel(true);
                var sent = new Received<SearchRoutesMessage>();
                messenger.Subscribe(sent);

                bar.RouteName = "pa";
                bar.Search();
                Assert.True(bar.ShowRouteNameError);
                Assert.False(sent.Message.Task.IsCompleted);

                bar.RouteName = "";
                bar.AuthorName = "ben";
                bar.Search();
                Assert.False(bar.ShowRouteNameError);
                SearchRoutesMessage message = await sent.Message.Task.WaitAsync(TimeSpan.FromSeconds(5));

                // the categories page opens the map view with the bar's search
                var model = new BrowseRoutesViewModel(message);
                await Changed(model, nameof(model.Routes), () => model.Routes.Count > 0);
                Assert.Equal(new[] { "Harbour Sprint", "Passo Giau" }, model.Routes.Select(r => r.Name));
                model.Unsubscribe();
            }
        }

        [Fact]
        public async Task RouteDetailShowsRecordsAndVideoAndAddsTheRouteToFavourites()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (routes, messenger) = await SignIn(api, backend);
                dravivioRouteOverview giau = Assert.Single(await routes.DownloadRouteOverviews(1));
                var refreshed = new Received<RefreshRoutesMessage>();
                messenger.Subscribe(refreshed);

                var detail = new RouteDetailViewModel(giau, 3);
                await Changed(detail, nameof(detail.ContentLoaded), () => detail.ContentLoaded);
                Assert.Equal(new[] { "ben", "anna" }, detail.RouteRecords.Select(r => r.UserName));
                Assert.Equal(TimeSpan.FromSeconds(280), detail.RouteRecord);
                detail.Load();
                Assert.True(detail.CanStartDownloadVideo);

                Assert.False(giau.IsFavourite);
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
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                var (routes, messenger) = await SignIn(api, backend);
                RideWindowTests.ConnectSimulator(backend.LoggedUser);
                Func<Type, string, object> container = IoC.GetInstance;
                IoC.GetInstance = (type, key) => type == typeof(TrainerCheckViewModel) ? new TrainerCheckViewModel(backend.Users)
                    : type == typeof(PretrainingCheckerViewModel) ? new PretrainingCheckerViewModel(backend.Users) : container(type, key);
                dravivioRouteOverview giau = Assert.Single(await routes.DownloadRouteOverviews(1));
                var model = new PretrainingViewModel(giau);
                Assert.True(model.TrainerCheck.CheckTrainer());

                // the start (Handle of StartRouteTrainingRequest) builds the training with CreateTraining, then its
                // riders with the ride windows (WPF, which does not run here)
                dravivioRoute route = await IoC.Get<RouteService>().GetOrDownloadRoute(giau);
                var training = (dravivioTrainingProfile)typeof(PretrainingViewModel).GetMethod("CreateTraining", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(model, new object[] { route, true });
                Assert.Same(training, backend.RunningTraining);
                Assert.Same(route, training.Route);
                Assert.True(training.RaceMode);
            }
        }
    }
}
