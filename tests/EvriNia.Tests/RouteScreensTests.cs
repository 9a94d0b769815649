using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using alroVel;
using alroVel.Route;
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
        [Fact]
        public async Task CategoryShowsItsRoutesFromTheServerSortedAndFiltered()
        {
            using (var api = new TestApiServer())
            using (var backend = new dravivioApplicationBackend())
            {
                dravivioUser user = await api.SignIn(backend.Users, "anna");
                var routes = new dravivioRouteFileBasedManager(user);
                var messenger = new EventAggregator();
                IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger
                    : type == typeof(dravivioUsersManager) ? backend.Users
                    : type == typeof(dravivioApplicationBackend) ? backend
                    : type == typeof(dravivioRouteManager) ? (object)routes : null;
                Assert.True(await TestApiServer.Synchronize(routes));

                // the categories page lists the manager's categories; Popular opens sorted by rating
                var model = new CategoryRoutesViewModel(routes.Categories.First(c => c.Name == "Popular"));
                var filter = new RouteFilterViewModel();
                model.SetData(filter);
                var loaded = new TaskCompletionSource<bool>();
                PropertyChangedEventHandler changed = (s, e) =>
                {
                    if (e.PropertyName == nameof(model.Routes) && model.Routes?.Length > 0)
                        loaded.TrySetResult(true);
                };
                model.PropertyChanged += changed;
                model.Load();
                await loaded.Task.WaitAsync(TimeSpan.FromSeconds(30));

                Assert.Equal("Popular", model.CategoryName);
                Assert.Equal(new[] { "Passo Giau", "Lake Loop" }, model.Routes.Select(r => r.Name));

                filter.MaxGrade = MaxGrade.Five;
                Assert.Equal("Lake Loop", Assert.Single(model.Routes).Name);
                model.Unload();
            }
        }
    }
}
