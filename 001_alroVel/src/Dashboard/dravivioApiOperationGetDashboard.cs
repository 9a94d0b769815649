/*
 * Calls the "/user/dashboard" endpoint, which takes no extra parameters, and turns its JSON object
 * into a dashboard plus the notifications it carries. ParseResult reads four top-level keys.
 * "promo" and "career.tasks" go through the two private parsers here, "challenges" goes through
 * the challenge factory, and "notifications" goes through the notification factory. The dashboard
 * keeps only the notifications' unique ids. The notification objects are returned as the second
 * tuple item, which the dashboard synchronizer merges into the shared notification list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

using alroVel.Api;
using alroVel.Notification;
using alroVel.Challenge;
using alroVel.User;

namespace alroVel.Dashboard
{
    public class dravivioApiOperationGetDashboard : dravivioApiOperation<Tuple<dravivioDashboard, List<dravivioNotification>>>
    {
        #region init

        public dravivioApiOperationGetDashboard(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        #endregion //init

        #region implemented abstract members of dravivioApiOperation

        protected override string MethodUri { get => "/user/dashboard"; }

        protected override void SetUpParameters()
        {
        }

        protected override Tuple<dravivioDashboard, List<dravivioNotification>> ParseResult(JObject json)
        {
            // A dashboard built with the parameterless constructor has no Owner or
            // NotificationList; the synchronizer copies it into the managed instance through
            // Update instead of using it directly.
            var dash = new dravivioDashboard();

            var promoArray = json["promo"] as JArray;
            dash.Promos = dravivioJsonConvertor.ParseList(promoArray, j => ParsePromo(j));

            var challInfosArray = json["challenges"] as JArray;
            dash.ChallengeInfos = dravivioChallengeFactory.ParseChallengeInfos(challInfosArray);

            // careerTasksArray stays null when "career" is missing or is not a JSON object, and
            // also when its "tasks" is missing or not an array, since the as casts yield null;
            // that null is passed straight to ParseList.
            JArray careerTasksArray = null;
            var careerObject = json["career"] as JObject;
            if (careerObject != null)
                careerTasksArray = careerObject["tasks"] as JArray;
            dash.CareerTasks = dravivioJsonConvertor.ParseList(careerTasksArray, j => ParseCareerTask(j));

            var notifsArray = json["notifications"] as JArray;
            var notifs = dravivioNotificationFactory.ParseNotifications(notifsArray);

            // Only (Id, TypeId) pairs are kept, so a notification with id 5 and type 2 is
            // referenced as the pair (5, 2) rather than by its id alone.
            dash.NotificationIds = notifs.Select(n => n.UniqueId).ToList();

            return Tuple.Create(dash, notifs);
        }

        private dravivioDashboardPromo ParsePromo(JObject json)
        {
            // Hidden promos come back as null; when "display_app" is absent the fallback true
            // applies and the promo is built.
            var display = dravivioJsonConvertor.GetBool(json, "display_app", true);
            if (!display)
                return null;

            var promo = new dravivioDashboardPromo();

            promo.Id = dravivioJsonConvertor.GetInt(json, "id", 0);
            promo.TypeStr = dravivioJsonConvertor.GetString(json, "type", null);
            promo.Title = dravivioJsonConvertor.GetString(json, "title", null);
            promo.Created = dravivioJsonConvertor.GetDateTime(json, "created", default, true);
            promo.ActiveTo = dravivioJsonConvertor.GetDateTime(json, "activeto", default, true);
            promo.ImgUrl = dravivioJsonConvertor.GetString(json, "imgpanurl", null);
            // A non-empty "imgpanurl" wins; "imgurl" is read only when the first is missing or
            // empty.
            if (string.IsNullOrEmpty(promo.ImgUrl))
                promo.ImgUrl = dravivioJsonConvertor.GetString(json, "imgurl", null);
            promo.Link = dravivioJsonConvertor.GetString(json, "link", null);
            promo.ActionValue = dravivioJsonConvertor.GetString(json, "actionvalue", null);

            return promo;
        }

        private dravivioUserCareerTask ParseCareerTask(JObject json)
        {
            // The fallbacks passed here are 0 for the numbers, false for the two flags and null
            // for the description.
            return new dravivioUserCareerTask()
            {
                Id = dravivioJsonConvertor.GetInt(json, "taskid", 0),
                TypeId = dravivioJsonConvertor.GetInt(json, "tasktypeid", 0),
                IsMultiTask = dravivioJsonConvertor.GetBool(json, "ismultitask", false),
                IsFinished = dravivioJsonConvertor.GetBool(json, "isfinished", false),
                UserValue = dravivioJsonConvertor.GetInt(json, "uservalue", 0),
                Value = dravivioJsonConvertor.GetInt(json, "value", 0),
                Description = dravivioJsonConvertor.GetString(json, "taskdescription", null)
            };
        }

        #endregion //implemented abstract members of dravivioApiOperation
    }

}
