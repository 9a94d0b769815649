/*
 * Seeds one unread notification, five minutes old, into the test server's store and synchronizes
 * the user's notifications. The test then checks the right bar's list for order by creation, read
 * state and the age text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Notification;
using alroVel.Tests;
using alroVel.User;
using EvriNia.RightBar;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class NotificationTests
    {
        [Fact]
        public async Task RightBarListsTheNotificationsNewestFirstWithTheirAgeAndReadState()
        {
            using (var app = new TestApp())
            {
                dravivioUser user = await app.SignIn();
                app.Api.Store.Add("notifications", "notificationid", new JObject { ["userid"] = user.Id, ["typeid"] = (int)dravivioNotificationType.InformationPromotion,
                    ["title"] = "Spring offer", ["text"] = "Ride more.", ["created"] = DateTime.UtcNow.AddMinutes(-5), ["isread"] = false });
                var notifications = new dravivioNotificationFileBasedManager(user);
                Assert.True(await TestApiServer.Synchronize(notifications));

                var model = new NotificationsViewModel(notifications);
                model.Load();
                // The seeded notification comes first, ahead of the two already in the test data.
                Assert.Equal(new[] { "Spring offer", "New route", "Welcome" }, model.Notifications.Select(n => n.Title));
                Assert.Equal(new[] { false, true, false }, model.Notifications.Select(n => n.IsReadAny));
                // The age shown is the agoMinutes resource filled with 5.
                Assert.Equal(string.Format(Properties.Resources.agoMinutes, 5), model.Notifications.First().Created);
                model.Unload();
            }
        }
    }
}
