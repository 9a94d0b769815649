/*
 * A dashboard manager whose storage is the Dashboard.xml file. Its SetupContainers override runs
 * from the base constructor, after the dashboard exists and before the saved copy is loaded.
 */
using alroVel.User;
using alroVel.Notification;

namespace alroVel.Dashboard
{
    public class dravivioDashboardFileBasedManager : dravivioDashboardManager
    {
        public dravivioDashboardFileBasedManager(dravivioUser user, dravivioNotificationList notificationList) : base(user, notificationList)
        {
        }

        protected override void SetupContainers()
        {
            _container = new dravivioDashboardFileStorageManager(this.Dashboard);
        }
    }

}
