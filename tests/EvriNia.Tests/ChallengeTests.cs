using System;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Challenge;
using alroVel.Tests;
using alroVel.User;
using Caliburn.Micro;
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
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                var challenges = new dravivioChallengeFileBasedManager(user);
                Assert.True(await TestApiServer.Synchronize(challenges));
                IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? new EventAggregator()
                    : type == typeof(dravivioChallengeManager) ? challenges : null;

                // the detail's view makes its right bar, then its model, which downloads the challenge's detail; the bar loads with the view
                dravivioChallengeInfo winter = challenges.GetChallengeInfoById(2);
                var bar = new ChallengeRightBarViewModel(winter);
                var friendsShown = new TaskCompletionSource<bool>();
                bar.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(bar.Friends)) friendsShown.TrySetResult(true); };
                new ChallengeDetailViewModel(winter);
                bar.Load();
                Assert.True(await friendsShown.Task.WaitAsync(TimeSpan.FromSeconds(30)));

                Assert.True(bar.CanRegister);
                await bar.Register();
                Assert.True(bar.IsSigned);
                Assert.False(bar.CanRegister);
                Assert.Contains(api.Store.All("challengeregistrations"), o => (int)o["userid"] == user.Id && (int)o["challengeid"] == winter.ID);

                dravivioChallengeFriendInfo ben = Assert.Single(bar.Friends);
                await bar.Invite(ben);
                Assert.True(ben.IsInvited);
                Assert.Contains(api.Store.All("challengeinvitations"), o => (int)o["toid"] == ben.UserID && (int)o["challengeid"] == winter.ID);
                bar.Unload();
            }
        }
    }
}
