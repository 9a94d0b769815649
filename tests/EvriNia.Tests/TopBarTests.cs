using System.Threading.Tasks;
using alroVel.Tests;
using alroVel.User;
using Caliburn.Micro;
using EvriNia.Dashboard;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class TopBarTests
    {
        [Fact]
        public async Task ShowsTheSignedInUserTheUpgradeToAFreeAccountAndWhetherTheServerAnswers()
        {
            var api = new TestApiServer();
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? new EventAggregator() : null;
            var users = new dravivioUserFileBasedManager();
            dravivioUser user = await api.SignIn(users, "anna");
            var bar = new TopBarViewModel(users);

            Assert.Equal("anna", bar.UserName);
            Assert.True(bar.ShowUpgrade);
            await new dravivioApiOperationGetUserYearStats(user).Start();
            Assert.True(bar.IsApiConnected);

            api.Dispose();
            await new dravivioApiOperationGetUserYearStats(user).Start();
            Assert.False(bar.IsApiConnected);
        }
    }
}
