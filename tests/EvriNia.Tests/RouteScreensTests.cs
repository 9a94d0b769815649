using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Tests;
using alroVel.User;
using Caliburn.Micro;
using EvriNia.Routes;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class RouteScreensTests
    {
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
                Assert.True(await TestApiServer.Synchronize(routes));

                // Popular opens sorted by rating
                var model = new CategoryRoutesViewModel(routes.Categories.First(c => c.Name == "Popular"));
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
    }
}
