/*
 * Base for dashboard owners. The constructor creates the dashboard, lets a subclass build the
 * storage container, then loads stored state through it. That order matters because the container
 * reads Dashboard when it is built, and the load needs the container. Save persists the dashboard
 * before the base save, and the dashboard is the only child in SubSyncObjects.
 */
using alroVel.IO;
using alroVel.User;
using alroVel.Notification;
using alroVel.Synchronization;

namespace alroVel.Dashboard
{
    public abstract class dravivioDashboardManager : dravivioSynchronizationContainer
    {
        #region private

        dravivioDashboard _dashboard;

        #endregion //private

        #region protected

        protected dravivioSimpleStorageManager<dravivioDashboard> _container;
        protected dravivioUser user;

        #endregion //protected

        #region init

        public dravivioDashboardManager(dravivioUser user, dravivioNotificationList notificationList)
        {
            _dashboard = new dravivioDashboard(user, notificationList);
            SetupContainers();
            _container.LoadFromStorage();
        }

        #endregion //init

        protected virtual void SetupContainers()
        {
        }

        #region public

        public dravivioDashboard Dashboard => _dashboard;

        public override void Save()
        {
            _dashboard.SaveWithoutSynchronization();

            base.Save();
        }

        /// <summary>
        /// A new one-element array is built on each read.
        /// </summary>
        public override dravivioISynchronizable[] SubSyncObjects { get => new dravivioISynchronizable[] { _dashboard }; }

        #endregion //public
    }

}
