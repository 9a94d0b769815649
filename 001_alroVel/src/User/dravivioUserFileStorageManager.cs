/*
 * Persists each user as its own user_{Id}.xml file in the user data directory.
 * LoadPersistantStorage must run first. It resolves that directory, loads every file into the
 * given collection, calls the base load, then adjusts each loaded user. The add, save and remove
 * hooks all build their paths from the directory it set.
 */
using System;
using System.IO;
using log4net;
using System.Reflection;
using alroVel.IO;

namespace alroVel.User
{
    public class dravivioUserFileStorageManager : alroVel.dravivioStorageManager<dravivioUser>
    {
        private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        /// <summary>
        /// Set only by LoadPersistantStorage, and GetUserFile depends on it.
        /// </summary>
        DirectoryInfo dirUsers;

        public override void LoadPersistantStorage(alroVel.dravivioCollectionNotificator<dravivioUser> items)
        {
            dirUsers = dravivioApplicationBackend.CreateUserDataSubdir();
            var users = dravivioFileLoader<dravivioUser>.LoadFromDirectory(dirUsers.FullName);
            foreach(var user in users)
            {
                items.Add(user);
            }

            base.LoadPersistantStorage(items);

            foreach (var user in users)
            {
                user.RemoveSurplusZoneSettings();
                // Each loaded user gets a new subscription bound to this machine's fingerprint,
                // replacing the one loaded from the file.
                user.Subscription = new Subscription.dravivioUserSubscription(user, dravivioHwFingerPrint.FingerPrint());
            }
        }
        private string GetUserFile(dravivioUser user)
        {
            // The file name comes only from the user id, so users with the same id share one file.
            return dirUsers.CreateFileInfo($"user_{user.Id}.xml").FullName;
        }

        protected override void AddStoreItem(dravivioUser storageObject)
        {
            dravivioFileLoader<dravivioUser>.SaveToFile(GetUserFile(storageObject), storageObject);
        }

        protected override void RemoveStoreItem(dravivioUser storageObject)
        {
            // Delete failures are logged instead of thrown.
            try
            {
                File.Delete(GetUserFile(storageObject));
            }
            catch (Exception ex)
            {
                log.Error("User file delete failed.", ex);
            }
        }

        protected override void SaveStoreItem(dravivioUser storageObject)
        {
            dravivioFileLoader<dravivioUser>.SaveToFile(GetUserFile(storageObject), storageObject);
        }
    }
}
