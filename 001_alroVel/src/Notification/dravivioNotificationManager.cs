/*
 * Owns the user's notification list. The constructor creates the list, lets a subclass build the
 * storage container in SetupContainers, then loads stored notifications through it. That order
 * gives the container a ready list and the load a ready container. Save persists the list before
 * the base save, and the list is the only child in SubSyncObjects.
 */
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Notification
{
    public abstract class dravivioNotificationManager : dravivioSynchronizationContainer
    {
        #region private

        dravivioNotificationList _notificationList;

        #endregion //private

        #region protected

        protected dravivioStorageManager<dravivioNotification> _container;

        #endregion //protected

        #region init

        public dravivioNotificationManager(dravivioUser user)
        {
            _notificationList = new dravivioNotificationList(user);
            SetupContainers();
            _container.LoadPersistantStorage(_notificationList);
        }

        #endregion //init

        protected virtual void SetupContainers()
        {
        }

        #region public

        public dravivioNotificationList NotificationList => _notificationList;

        #endregion //public

        /// <summary>
        /// saves only own data and calls save methos on sub sync objects
        /// </summary>
        public override void Save()
        {
            _notificationList.SaveWithoutSynchronization();

            base.Save();
        }

        /// <summary>
        /// A new one-element array is built on each read.
        /// </summary>
        public override dravivioISynchronizable[] SubSyncObjects { get => new dravivioISynchronizable[] { _notificationList }; }
    }

}
