/*
 * Describes a PUT to the user's notifications read path that marks one notification as read; the
 * base operation class takes the path, method and the parameters filled in here.
 */
using System.Net.Http;

using alroVel.Api;
using alroVel.User;

namespace alroVel.Notification
{
    /// <summary>
    /// Tells the server that the user has read the notification.
    /// </summary>
    public class dravivioApiOperationMarkAsReadNotification : dravivioApiOperation
    {
        #region init

        public dravivioApiOperationMarkAsReadNotification(dravivioUser loggedUser, dravivioNotification notification) : base(loggedUser)
        {
            Notification = notification;
        }

        #endregion //init

        public dravivioNotification Notification { get; private set; }

        #region implemented abstract members of dravivioApiOperation

        protected override string MethodUri { get => "/user/notifications/read"; }

        protected override HttpMethod HttpMethod { get => HttpMethod.Put; }

        protected override void SetUpParameters()
        {
            // Both the notification id and its type id go as query parameters, so Notification
            // must be non-null when the parameters are set up.
            parameters.Add(new QueryParameter("notificationid", Notification.Id.ToString()));
            parameters.Add(new QueryParameter("typeid", Notification.TypeId.ToString()));
        }

        #endregion //implemented abstract members of dravivioApiOperation
    }
}
