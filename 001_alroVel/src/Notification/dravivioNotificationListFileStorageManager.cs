/*
 * Stores a notification list as an array in "Notifications.xml" in the owner's user data
 * subdirectory. The constructor hooks the list's onSave, so every list save writes an array of all
 * items. LoadPersistantStorage appends the file's items to the list and then runs the base load.
 * The list's ListOwner must be set before this object is built.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using alroVel.IO;

namespace alroVel.Notification
{
    public class dravivioNotificationListFileStorageManager : dravivioStorageManager<dravivioNotification>
    {
        #region private

        FileInfo _saveFile;
        dravivioNotificationList _notificationList;

        #endregion //private

        #region init

        public dravivioNotificationListFileStorageManager(dravivioNotificationList notificationList)
        {
            _notificationList = notificationList;
            var userDir = dravivioApplicationBackend.CreateUserDataSubdir(this._notificationList.ListOwner.Id, null);
            _saveFile = userDir.CreateFileInfo("Notifications.xml");

            _notificationList.onSave += NotificationList_onSave;
        }

        #endregion //init

        #region private

        private void NotificationList_onSave(dravivioIStorable storageObject)
        {
            // ToArray takes a snapshot, so the file holds the items as they were when the save
            // began.
            dravivioFileLoader<dravivioNotification[]>.SaveToFile(_saveFile.FullName, _notificationList.ToArray());
        }

        #endregion //private

        #region public

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioNotification> itemsList)
        {
            // Only the list given to the constructor may be loaded, since the save handler writes
            // that list.
            if (itemsList != _notificationList)
                throw new ArgumentException("itemsList not _notificationList");

            var itemsArray = dravivioFileLoader<dravivioNotification[]>.LoadFromFile(_saveFile.FullName);
            if (itemsArray != null)
            {
                // Items are appended without matching by UniqueId; the manager calls this once, on
                // a freshly created list.
                foreach (var item in itemsArray)
                {
                    _notificationList.Add(item);
                }
            }

            base.LoadPersistantStorage(_notificationList);
        }

        #endregion //public
    }

}
