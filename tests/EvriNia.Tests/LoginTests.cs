/*
 * Covers sign-in and the user screens. The first test runs the browser flow against a test API
 * server. The login model's sign-in URL is fetched without following redirects, and the redirect
 * returned is handed back as a browser address, which must make the account the logged user. The
 * second test signs in two accounts, lists them as this computer's users and saves edits made in
 * the account form to the user.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using alroVel;
using alroVel.Tests;
using alroVel.User;
using Caliburn.Micro;
using EvriNia.Login;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class LoginTests
    {
        [Fact]
        public async Task SignsInAtTheServersSignInPageAndTheUserBecomesTheLoggedUser()
        {
            using (var api = new TestApiServer())
            {
                // Caliburn's IoC answers only requests for the event aggregator; every other
                // request gets null.
                IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? new EventAggregator() : null;
                var users = new dravivioUserFileBasedManager();
                var login = new LoginViewModel(users);
                var loggedIn = new TaskCompletionSource<dravivioUser>();
                GenericValueChangedAction<dravivioUser> changed = (oldUser, newUser) => loggedIn.TrySetResult(newUser);
                users.LoggedUserChanged += changed;
                login.Load();

                // the browser opens the sign-in page; the user signs in there and the page sends the browser back to the app
                Assert.StartsWith(api.Server.Url + "oauth/authorize?", login.SignInUrl);
                Uri redirect;
                // Redirects are not followed, so the Location header, the address the browser
                // would go to next, can be read.
                using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    // The extra account parameter chooses which account the test server signs in.
                    redirect = (await browser.GetAsync(login.SignInUrl + "&account=anna")).Headers.Location;
                }
                // An unrelated address must not complete the sign-in.
                login.BrowserAddressChanged("http://127.0.0.1/elsewhere");
                login.BrowserAddressChanged(redirect.ToString());

                dravivioUser user = await loggedIn.Task.WaitAsync(TimeSpan.FromSeconds(30));
                Assert.Equal("anna", user.UserName);
                Assert.Same(user, users.LoggedUser);
                // Keeps the handler reachable until the awaited login has been checked.
                GC.KeepAlive(changed);
            }
        }

        [Fact]
        public async Task WithTheMapperConfiguredAsAtStartTheUsersOfThisComputerAreListedAndTheAccountFormSavesToTheUser()
        {
            using (var app = new TestApp())
            {
                // Configures AutoMapper as startup does, before the user models are built.
                await Container.AutoMapperConfig.ConfigureAsync();
                await app.SignIn("ben");
                dravivioUser anna = await app.SignIn("anna");

                var usersOnMachine = new UsersOnMachineViewModel(app.Backend.Users);
                usersOnMachine.Load();
                Assert.Equal(new[] { "anna", "ben" }, usersOnMachine.Users.Select(u => u.UserName).OrderBy(n => n));
                Assert.Equal(anna.Id, usersOnMachine.Users.Single(u => u.UserName == "anna").Id);

                var account = new Settings.UserAccountViewModel(app.Backend.Users, null, null, null);
                account.Load();
                account.FirstName = "Annie";
                account.FTP = 275;
                // Unloading the form writes the edited name and FTP to the logged user.
                account.Unload();
                Assert.Equal("Annie", anna.FirstName);
                Assert.Equal(275, anna.FTP);
            }
        }
    }
}
