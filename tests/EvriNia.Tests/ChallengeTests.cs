using System;
using System.ComponentModel;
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

                var summer = new ChallengeRightBarViewModel(challenges.ChallengeInfos.Single(c => c.Ongoing));
                Assert.True(summer.CanRegister);
                await summer.Register();
                Assert.True(summer.IsSigned);
                Assert.False(summer.CanRegister);
                Assert.Contains(api.Store.All("challengeregistrations"), o => (int)o["userid"] == user.Id && (int)o["challengeid"] == summer.Challenge.ID);

                var winter = new ChallengeRightBarViewModel(challenges.GetChallengeInfoById(2));
                var friendsShown = new TaskCompletionSource<bool>();
                PropertyChangedEventHandler changed = (s, e) => { if (e.PropertyName == nameof(winter.Friends)) friendsShown.TrySetResult(true); };
                winter.PropertyChanged += changed;
                winter.Load();
                Assert.Null(winter.Friends);
                Assert.True(challenges.BeginDownloadChallengeDetail(2));
                Assert.True(await friendsShown.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                dravivioChallengeFriendInfo ben = Assert.Single(winter.Friends);
                await winter.Invite(ben);
                Assert.True(ben.IsInvited);
                Assert.Contains(api.Store.All("challengeinvitations"), o => (int)o["toid"] == ben.UserID && (int)o["challengeid"] == 2);
                winter.Unload();
            }
        }
    }
}
