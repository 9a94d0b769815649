/*
 * Signs an account in and builds the top bar on the backend's users manager. It checks the shown
 * name and the upgrade offer for a free account. It also checks that the API flag follows whether
 * a call gets an answer.
 */
using System.Threading.Tasks;
using alroVel.Tests;
using alroVel.User;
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
            using (var app = new TestApp())
            {
                dravivioUser user = await app.SignIn();
                var bar = new TopBarViewModel(app.Backend.Users);

                Assert.Equal("anna", bar.UserName);
                Assert.True(bar.ShowUpgrade);
                await new dravivioApiOperationGetUserYearStats(user).Start();
                Assert.True(bar.IsApiConnected);

                // Only the server is disposed while the test API object lives on, so the same call
                // now gets no answer.
                app.Api.Server.Dispose();
                await new dravivioApiOperationGetUserYearStats(user).Start();
                Assert.False(bar.IsApiConnected);
            }
        }
    }
}
