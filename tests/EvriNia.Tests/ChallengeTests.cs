/*
 * Registers the user for a challenge and invites a friend through the challenge's right bar, after
 * the challenge manager has synchronized with the test API server. The bar's Friends change marks
 * the downloaded detail, and both actions are then checked in the fake server's store.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Challenge;
using alroVel.Tests;
using alroVel.User;
using EvriNia.Challenges;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class ChallengeTests
    {
        [Fact]
        public async Task TheDetailsRightBarRegistersForTheChallengeAndInvitesAFriendOnceTheDetailIsDownloaded()
        {
            using (var app = new TestApp())
            {
                dravivioUser user = await app.SignIn();
                var challenges = app.Add<dravivioChallengeManager>(new dravivioChallengeFileBasedManager(user));
                Assert.True(await TestApiServer.Synchronize(challenges));

                // the detail's view makes its right bar, then its model, which downloads the challenge's detail; the bar loads with the view
                dravivioChallengeInfo winter = challenges.GetChallengeInfoById(2);
                var bar = new ChallengeRightBarViewModel(winter);
                var friendsShown = new TaskCompletionSource<bool>();
                bar.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(bar.Friends)) friendsShown.TrySetResult(true); };
                // The model is not kept; only what its creation starts matters here.
                new ChallengeDetailViewModel(winter);
                bar.Load();
                Assert.True(await friendsShown.Task.WaitAsync(TimeSpan.FromSeconds(30)));

                // Registering flips the bar to signed, stops further registration and leaves a
                // registration row for this user and this challenge.
                Assert.True(bar.CanRegister);
                await bar.Register();
                Assert.True(bar.IsSigned);
                Assert.False(bar.CanRegister);
                Assert.Contains(app.Api.Store.All("challengeregistrations"), o => (int)o["userid"] == user.Id && (int)o["challengeid"] == winter.ID);

                // The test data gives exactly one friend to invite.
                dravivioChallengeFriendInfo ben = Assert.Single(bar.Friends);
                await bar.Invite(ben);
                Assert.True(ben.IsInvited);
                // The invitation is stored under the friend's user ID, as toid.
                Assert.Contains(app.Api.Store.All("challengeinvitations"), o => (int)o["toid"] == ben.UserID && (int)o["challengeid"] == winter.ID);
                bar.Unload();
            }
        }
    }
}
