/*
 * Builds notifications from server JSON for both the dashboard call and the pending-notifications
 * call. Each field is read by its lowercase key, with a fallback of 0, false, null or default.
 * IsRead is assigned in the initializer and so runs through its setter. A notification parsed with
 * "isread" true therefore ends with IsReadLocal false and IsReadAny true.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

using alroVel.Api;

namespace alroVel.Notification
{
    public static class dravivioNotificationFactory
    {
        public static List<dravivioNotification> ParseNotifications(JArray jsonArray)
        {
            // Each array element is handed to ParseNotification.
            return dravivioJsonConvertor.ParseList(jsonArray, j => ParseNotification(j));
        }

        public static dravivioNotification ParseNotification(JObject json)
        {
            return new dravivioNotification()
            {
                Id = dravivioJsonConvertor.GetInt(json, "notificationid", 0),
                TypeId = dravivioJsonConvertor.GetInt(json, "typeid", 0),
                Title = dravivioJsonConvertor.GetString(json, "title", null),
                Text = dravivioJsonConvertor.GetString(json, "text", null),
                Created = dravivioJsonConvertor.GetDateTime(json, "created", default, true),
                ActiveTo = dravivioJsonConvertor.GetDateTime(json, "activeto", default, true),
                IsRead = dravivioJsonConvertor.GetBool(json, "isread", false),
                Value = dravivioJsonConvertor.GetString(json, "value", null),
                WebUrl = dravivioJsonConvertor.GetString(json, "weburl", null),
                LogoUrl = dravivioJsonConvertor.GetString(json, "logourl", null)
            };
        }
    }
}
