/*
 * Checks a user's account against the local API server replacement. The tests cover sign-in with a
 * code, the profile it brings, keeping the user on disk after sign-out, and profile updates sent
 * up by synchronization. They also check the errors for an unknown id, a refused token and a
 * refused voucher. Each test signs in a fixed account on its own server and data dir through
 * TestApiServer.
 */
using System;
using System.Threading.Tasks;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;
using alroVel.User.Subscription;
using alroVel.Workout;
using Xunit;

namespace alroVel.Tests
{
    /// <summary>
    /// The shared data dir collection keeps xUnit from running these tests in parallel with the
    /// others that set the backend's static URLs and data dir.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class UserAccountTests
    {
        [Fact]
        public async Task SignsInWithACodeGetsTheProfileKeepsTheUserAndSignsOut()
        {
            using (var api = new TestApiServer())
            {
                var users = new dravivioUserFileBasedManager();
                dravivioUser user = await api.SignIn(users, "anna");

                Assert.Same(user, users.LoggedUser);
                Assert.Equal("Anna", user.FirstName);
                Assert.Equal(61.5f, user.Weight);
                Assert.Equal(dravivioUser.dravivioUserUnitSystem.Metric, user.UnitSystem);
                Assert.Equal(new DateTime(1985, 4, 12), user.BirthDate);
                Assert.Equal(150, user.GetPowerZones().Zones[0].ThresholdValue);
                Assert.Equal("ben", Assert.Single(user.Friends).UserName);
                Assert.Equal(dravivioUserSubscriptionType.None, user.Subscription.Type);

                users.Logout();
                Assert.Null(users.LoggedUser);
                // A new file-based manager reads the user back by id after Logout, which shows
                // that the profile and its token key were written to the data dir.
                dravivioUser stored = new dravivioUserFileBasedManager().GetUserById(user.Id);
                Assert.Equal("Anna", stored.FirstName);
                Assert.Equal(user.OAuthTokenKey, stored.OAuthTokenKey);
            }
        }

        [Fact]
        public async Task UpdatedProfileIsReadBackAndTheVerificationMailIsResent()
        {
            using (var api = new TestApiServer())
            {
                var users = new dravivioUserFileBasedManager();
                dravivioUser user = await api.SignIn(users, "ben");

                user.FirstName = "Benjamin";
                user.FTP = 255;
                user.Save();
                // The profile is saved locally and then synchronized up. A separate profile
                // request reads it back, carrying the same update timestamp the user has locally.
                Assert.True(await TestApiServer.Synchronize(user));

                var read = new dravivioApiOperationGetUserProfile(user, null, null);
                await read.Start();
                Assert.Equal("Benjamin", read.Result.FirstName);
                Assert.Equal(255, read.Result.FTP);
                Assert.Equal(user.UpdateTimestamp, read.Result.UpdateTimestamp);

                await users.ResendVerificationEmail();
                // The store counts sent verification mails on the account, so one call gives 1.
                Assert.Equal(1, (int)api.Store.Account(user.Id)["verifyemailsent"]);
            }
        }

        [Fact]
        public async Task RefusedTokenRaisesTheExceptionAndMessageAndUnknownIdIsNotFound()
        {
            // Covers three failures. A workout id the server doesn't know throws only when
            // ThrowExceptionIfError is called after Start. A wrong token secret makes the request
            // throw and the backend publish an OAuth-failed message that names the user. With the
            // right secret but the token removed from the store, synchronization reports false and
            // publishes the same message.
            using (var api = new TestApiServer())
            {
                var users = new dravivioUserFileBasedManager();
                dravivioUser user = await api.SignIn(users, "anna");
                var backend = new dravivioApplicationBackend();
                backend.PublishStartupMessages();
                object message = null;
                // onMessage stays in a local and is passed to GC.KeepAlive at the end, so the
                // handler cannot be collected before the last assertion.
                GenericValueAction<object> onMessage = m => message = m;
                backend.NewMessage += onMessage;

                var rename = new dravivioApiOperationRenameWorkout(user, 4242, "Hills");
                await rename.Start();
                Assert.Throws<dravivioApiNotFoundException>(() => rename.ThrowExceptionIfError());

                string secret = user.OAuthTokenSecret;
                user.OAuthTokenSecret = "stolen";
                await Assert.ThrowsAsync<dravivioApiException>(() => users.ResendVerificationEmail());
                Assert.Same(user, Assert.IsType<dravivioApiOAuthFailedMessage>(message).User);

                user.OAuthTokenSecret = secret;
                api.Store.Tokens.Remove(user.OAuthTokenKey);
                // message is cleared so the next assertion sees only what the synchronization
                // publishes.
                message = null;
                Assert.False(await TestApiServer.Synchronize(user));
                Assert.Same(user, Assert.IsType<dravivioApiOAuthFailedMessage>(message).User);
                GC.KeepAlive(onMessage);
            }
        }

        [Fact]
        public async Task VoucherIsRefusedAndTheSubscriptionStaysFree()
        {
            // The server rejects the voucher with error key api4070. A synchronization afterward
            // shows the subscription still None and not premium.
            using (var api = new TestApiServer())
            {
                var users = new dravivioUserFileBasedManager();
                dravivioUser user = await api.SignIn(users, "anna");

                var refused = await Assert.ThrowsAsync<dravivioApiException>(() => users.ApplyVoucher("PREMIUM-YEAR"));
                Assert.Equal("api4070", refused.Error.Key);

                Assert.True(await TestApiServer.Synchronize(user));
                Assert.Equal(dravivioUserSubscriptionType.None, user.Subscription.Type);
                Assert.False(user.Subscription.IsValidPremium);
            }
        }
    }
}
