/*
 * Tests for user-related content against a TestApiServer. Each test signs an account in through a
 * file-based user manager and changes state either on the server's Store or locally. It then
 * synchronizes and checks both the live objects and a freshly constructed file-based manager,
 * which reads back only what was persisted. The Collection attribute puts this class in the
 * TestDataDir collection, so xUnit does not run its tests in parallel with other classes in that
 * collection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Challenge;
using alroVel.Dashboard;
using alroVel.Notification;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.User.Subscription;
using Newtonsoft.Json.Linq;
using Xunit;

namespace alroVel.Tests
{
    [Collection(TestDataDir.Collection)]
    public class UserContentTests
    {
        [Fact]
        public async Task FreeAccountIsPremiumOnlyAfterTheServerMakesItSoAndATrialEndsAtItsEndDate()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "ben");
                // The subscription instance is captured once and read again after Synchronize, so
                // these assertions rely on synchronization updating this same object rather than
                // replacing it.
                dravivioUserSubscription subscription = user.Subscription;
                Assert.True(subscription.IsValid);
                Assert.False(subscription.IsValidPremium);
                Assert.True(subscription.IsFreeAccess);

                // The premium end is one hour short of 30 days, yet RemainingDays is expected to
                // be 30, so a partial day counts as a whole one. The trial ends in 3 seconds and
                // is likewise expected to report 1 remaining day.
                api.Store.MakePremium(user.Id, DateTime.UtcNow.AddDays(30).AddHours(-1));
                api.Store.GiveTrial(user.Id, "TRIAL", DateTime.UtcNow.AddSeconds(3));
                Assert.True(await TestApiServer.Synchronize(user));
                Assert.True(subscription.IsValidPremium);
                Assert.Equal(30, subscription.RemainingDays);
                Assert.Equal(1, subscription.Trial.RemainingDays);
                Assert.True(subscription.Trial.IsValid);

                // Waiting RemainingTime plus a 200 ms margin passes the trial's end date, so the
                // trial turns expired with 0 days left without another synchronization.
                await Task.Delay(subscription.Trial.RemainingTime + TimeSpan.FromMilliseconds(200));
                Assert.True(subscription.Trial.IsExpired);
                Assert.Equal(0, subscription.Trial.RemainingDays);

                // A new manager reads the user back from storage, and that stored subscription
                // reports offline and not premium, so a premium state loaded locally without the
                // server does not count as valid premium.
                dravivioUserSubscription stored = new dravivioUserFileBasedManager().GetUserById(user.Id).Subscription;
                Assert.True(stored.IsOffline);
                Assert.False(stored.IsValidPremium);
            }
        }

        [Fact]
        public async Task ZonesBikeAndGearsAreSavedAndLoadedAndFriendsCareerComesWithTheSynchronization()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                Assert.Equal("Beginner", user.CareerLevelCurrent.Name);
                Assert.Equal("Rider", user.CareerLevelNext.Name);

                // Each power zone is built from an index, a color and a threshold; after reload,
                // the test checks only the thresholds 180 and 400 and the second zone's color.
                user.SetZones(dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power,
                    new[] { new dravivioUserZone(1, Color.Green, 180), new dravivioUserZone(2, Color.Red, 400) });
                user.Bike.Weight = 8.5f;
                user.Bike.Gears.Clear();
                Assert.Equal("39-23", user.Bike.Gears.SelectedGear.ToString());     // no gears: the default one
                // The gears are added as 52-16 then 39-25 but come back as 39-25 then 52-16, so
                // the stored order is not the insertion order.
                user.Bike.Gears.Add(new dravivioGear(52, 16));
                user.Bike.Gears.Add(new dravivioGear(39, 25));
                Assert.False(user.Bike.Gears.GearDown());       // the lowest gear is selected now
                user.Save();

                // A separate manager instance reads what Save wrote: zones, bike weight and gears.
                dravivioUser stored = new dravivioUserFileBasedManager().GetUserById(user.Id);
                var zones = stored.GetPowerZones().Zones;
                Assert.Equal(new[] { 180, 400 }, zones.Select(z => z.ThresholdValue));
                Assert.Equal(Color.Red.ToArgb(), zones[1].Color.ToArgb());
                // Heart-rate zones were never set in this test, yet the second zone has threshold
                // 150, so the stored user carries default heart-rate zones.
                Assert.Equal(150, stored.GetHeartRateZones().Zones[1].ThresholdValue);
                Assert.Equal(8.5f, stored.Bike.Weight);
                Assert.Equal(new[] { "39-25", "52-16" }, stored.Bike.Gears.Select(g => g.ToString()));
                // With two gears, GearUp succeeding and landing on 52-16 means the reloaded
                // selection started on 39-25.
                Assert.True(stored.Bike.Gears.GearUp());
                Assert.Equal("52-16", stored.Bike.Gears.SelectedGear.ToString());

                // Only the server's account 2 is changed. Synchronizing Friends then makes the
                // single friend report Climber, so friend career data comes from synchronization
                // rather than from the saved user.
                api.Store.Account(2)["careerlevel"] = new JObject { ["name"] = "Climber" };
                Assert.True(await TestApiServer.Synchronize(user.Friends));
                Assert.Equal("Climber", Assert.Single(user.Friends).CareerLevelName);
            }
        }

        /// <summary>
        /// Turns the event-based challenge download into an awaitable. The handler is attached
        /// before BeginDownloadChallengeDetail so a fast completion is not missed, and TrySetResult
        /// ignores any further events. The wait is bounded at 30 seconds, and the handler is
        /// detached once a result arrives.
        /// </summary>
        private static async Task<dravivioChallenge> Detail(dravivioChallengeManager challenges, int id)
        {
            var downloaded = new TaskCompletionSource<dravivioChallenge>();
            GenericValueAction<dravivioChallenge> finished = c => downloaded.TrySetResult(c);
            challenges.ChallengeDownloadFinished += finished;
            Assert.True(challenges.BeginDownloadChallengeDetail(id));
            dravivioChallenge challenge = await downloaded.Task.WaitAsync(TimeSpan.FromSeconds(30));
            challenges.ChallengeDownloadFinished -= finished;
            return challenge;
        }

        [Fact]
        public async Task ChallengesListByStatusRegisterGiveResultsAndInviteAFriend()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                var challenges = new dravivioChallengeFileBasedManager(user);
                Assert.True(await TestApiServer.Synchronize(challenges));
                Assert.Equal("Summer Climb", Assert.Single(challenges.ChallengeInfos, c => c.Ongoing).Title);
                Assert.Equal("Winter Base", Assert.Single(challenges.ChallengeInfos, c => c.Status == dravivioChallengeStatus.starts).Title);
                Assert.Equal("Spring Sprint", Assert.Single(challenges.ChallengeInfos, c => c.Status == dravivioChallengeStatus.ends).Title);

                // Registering for challenge 3 returns false while challenge 1 succeeds. That
                // success shows up both as a server challengeregistrations row and as IsSigned in
                // a newly loaded manager, so registration is also written to local storage.
                Assert.False(await challenges.RegisterToChallenge(challenges.GetChallengeInfoById(3)));
                Assert.True(await challenges.RegisterToChallenge(challenges.GetChallengeInfoById(1)));
                Assert.Contains(api.Store.All("challengeregistrations"), o => (int)o["userid"] == user.Id && (int)o["challengeid"] == 1);
                Assert.True(new dravivioChallengeFileBasedManager(user).GetChallengeInfoById(1).IsSigned);

                dravivioChallenge summer = await Detail(challenges, 1);
                // Ordering by ChallengeRank gives ben then anna, which matches MyPosition 2 for
                // the signed-in anna; the progress of 0.6 is compared to 3 decimal places.
                Assert.Equal(new[] { "ben", "anna" }, summer.Results.OrderBy(r => r.ChallengeRank).Select(r => r.UserName));
                Assert.Equal(2, summer.MyPosition);
                Assert.Equal(0.6f, summer.GetProgressForResult(summer.MyResult), 3);
                Assert.Equal("Passo Giau", summer.Segments.Single(s => s.Info.Type == dravivioChallengeSegmentType.ONEROUTE).Route.Name);
                // After the detail download, GetChallengeByID returns the very instance the event
                // delivered.
                Assert.Same(summer, challenges.GetChallengeByID(1));

                // Challenge 2's detail lists exactly one friend. The first invitation to that
                // friend succeeds and a repeat returns false, and the server records both an
                // invitation row and a ChallengeInvitation notification for the friend.
                dravivioChallengeFriendInfo ben = Assert.Single((await Detail(challenges, 2)).Friends);
                Assert.True(await challenges.SendChallengeInvitation(2, ben));
                Assert.False(await challenges.SendChallengeInvitation(2, ben));
                Assert.Contains(api.Store.All("challengeinvitations"), o => (int)o["toid"] == ben.UserID && (int)o["challengeid"] == 2);
                Assert.Contains(api.Store.All("notifications"), n => (int)n["userid"] == ben.UserID && (int)n["typeid"] == (int)dravivioNotificationType.ChallengeInvitation);
            }
        }

        [Fact]
        public async Task DashboardAndNotificationsSyncAndAReadNotificationReachesTheServer()
        {
            using (var api = new TestApiServer())
            {
                dravivioUser user = await api.SignIn(new dravivioUserFileBasedManager(), "anna");
                var notifications = new dravivioNotificationFileBasedManager(user);
                // The dashboard manager is handed the notification manager's NotificationList,
                // which is where its NotificationIds are read against.
                var dashboard = new dravivioDashboardFileBasedManager(user, notifications.NotificationList);
                Assert.True(await TestApiServer.Synchronize(dashboard));
                dravivioDashboardPromo promo = Assert.Single(dashboard.Dashboard.Promos);
                Assert.Equal(dravivioDashboardPromoType.Route, promo.Type);
                Assert.Equal("Summer Climb", Assert.Single(dashboard.Dashboard.ChallengeInfos).Title);
                Assert.Equal(new[] { true, false, false }, dashboard.Dashboard.CareerTasks.Select(t => t.IsFinished));
                Assert.Equal(dravivioUserCareerTaskType.ASCEND, dashboard.Dashboard.CareerTasks[2].Type);
                Assert.Equal(1, Assert.Single(dashboard.Dashboard.NotificationIds).Id);

                // The list reference is taken before synchronizing and still read afterwards, so
                // synchronization fills this existing list instance.
                dravivioNotificationList list = notifications.NotificationList;
                Assert.True(await TestApiServer.Synchronize(notifications));
                Assert.Equal(new[] { 1, 2 }, list.Select(n => n.Id).OrderBy(id => id));
                dravivioNotification welcome = list.Single(n => n.Id == 1);
                bool readChanged = false;
                // The flag is set only for a change on the welcome notification whose property is
                // IsRead, not for the IsReadLocal property the test sets directly.
                PropertyChangedEventHandler onChanged = (s, e) => readChanged |= s == welcome && e.PropertyName == "IsRead";
                list.ItemChanged += onChanged;
                // The read mark is set through IsReadLocal and saved. The next synchronization
                // carries it to the server's notifications row, makes IsRead true and raises
                // ItemChanged, and a new manager loads it as read.
                welcome.IsReadLocal = true;
                welcome.Save();
                Assert.True(await TestApiServer.Synchronize(notifications));
                Assert.True(welcome.IsRead);
                Assert.True((bool)api.Store.Find("notifications", "notificationid", 1)["isread"]);
                Assert.True(readChanged);
                Assert.True(new dravivioNotificationFileBasedManager(user).NotificationList.Single(n => n.Id == 1).IsRead);
                // Keeps the handler delegate reachable until this point, so it stays alive while
                // ItemChanged may still invoke it.
                GC.KeepAlive(onChanged);
            }
        }
    }
}
