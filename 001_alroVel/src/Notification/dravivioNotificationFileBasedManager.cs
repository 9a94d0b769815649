/*
 * A notification manager whose container stores the list in Notifications.xml; SetupContainers
 * runs from the base constructor after the list exists and before it is loaded.
 */
using alroVel.IO;
using alroVel.User;

namespace alroVel.Notification
{
    public class dravivioNotificationFileBasedManager : dravivioNotificationManager
    {
        public dravivioNotificationFileBasedManager(dravivioUser user) : base(user)
        {
        }

        protected override void SetupContainers()
        {
            _container = new dravivioNotificationListFileStorageManager(NotificationList);
        }
    }

}
