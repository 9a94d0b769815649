/*
 * Fetches every pending notification of the logged user from "/user/notifications/all". Unlike the
 * dashboard call, the response is handled as a top-level JSON array through ParseResultArray. Each
 * element becomes a dravivioNotification via the notification factory, and the list synchronizer
 * merges the result with removal enabled.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

using alroVel.Api;
using alroVel.User;

namespace alroVel.Notification
{
    public class dravivioApiOperationPendingNotifications : dravivioApiOperation<List<dravivioNotification>>
    {
        #region private

        private int Id { get; set; }

        #endregion //private

        #region init

        public dravivioApiOperationPendingNotifications(dravivioUser loggedUser) : base(loggedUser)
        {
        }

        #endregion //init

        #region implemented abstract members of dravivioApiOperation

        protected override string MethodUri { get => "/user/notifications/all"; }

        protected override void SetUpParameters()
        {
        }

        protected override List<dravivioNotification> ParseResultArray(JArray jsonArray)
        {
            return dravivioNotificationFactory.ParseNotifications(jsonArray);
        }

        #endregion //implemented abstract members of dravivioApiOperation
    }
}
