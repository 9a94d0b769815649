/*
 * The user's notifications as a synchronizable collection. Saving any stored notification saves
 * the whole list, and a pending local read makes the list ask for synchronization. Update merges a
 * downloaded set into the existing items by unique id. The synchronizer created here uses
 * ShouldSynchronizeList and NotificationsToSynchronize to choose between fetching and sending
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Notification
{
    public class dravivioNotificationList : dravivioSynchronizableCollection<dravivioNotification>
    {
        #region public

        /// <summary>
        /// synchronziation period in seconds - 2 hours by default
        /// </summary>
        public double SYNC_PERIOD_NOTIFICATIONS = 2 * 60 * 60;

        #endregion //public

        #region events

        protected override void storeObject_onSave(dravivioIStorable storageObject)
        {
            // Raised when a single notification saves; the whole list is persisted, because the
            // file holds all items together.
            SaveWithoutSynchronization();
        }

        #endregion //events

        #region init

        public dravivioNotificationList(dravivioUser owner) : base(owner)
        {
        }

        #endregion //init

        /// <summary>
        /// With the default 7200 this is two hours; a later change to the field takes effect on the
        /// next read.
        /// </summary>
        public override TimeSpan SynchronizationPeriod => TimeSpan.FromSeconds(SYNC_PERIOD_NOTIFICATIONS);

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioNotificationListSynchronizer(this);
        }

        protected override bool ShouldSynchroizedSelf()
        {
            // synchronize if there is a notification that was opened locally but not synchronized to the server
            if (this.Count(obj => obj.ShouldSynchronizeSelf()) > 0)
                return true;

            return base.ShouldSynchroizedSelf();
        }

        /// <summary>
        /// asks only about the list flags only
        /// does not depend on notification flags unlike base.ShouldSynchronizeSelf()
        /// </summary>
        public bool ShouldSynchronizeList()
        {
            return base.ShouldSynchroizedSelf();
        }

        public dravivioNotification[] NotificationsToSynchronize()
        {
            return this.Where(obj => obj.ShouldSynchronizeSelf()).ToArray();
        }

        public void Update(IEnumerable<dravivioNotification> downloaded, bool remove)
        {
            if (downloaded == null)
                downloaded = Enumerable.Empty<dravivioNotification>();

            // Matching, adding and removing all happen inside one lock on the list itself.
            lock (this)
            {
                foreach (var notification in downloaded)
                {
                    // Matched by UniqueId; a matching stored item is updated in place, and an
                    // unmatched downloaded instance is added as is.
                    var thiz = this.FirstOrDefault(n => n.UniqueIdEquals(notification));
                    if (thiz != null)
                    {
                        thiz.Update(notification);
                    }
                    else
                    {
                        Add(notification);
                    }
                }

                // Example: stored A(1,1) and B(2,1), with B read locally, and downloaded A and
                // C(3,1), with remove true. A is updated, C is added, and B is kept because its
                // read is still to be sent. A null download with remove true empties the list
                // except for such items.
                if (remove)
                {
                    // ToList snapshots the items to remove, so Remove does not alter the sequence
                    // being enumerated.
                    foreach (var notification in this.Except(downloaded, ProjectionEqualityComparer<dravivioNotification>.Create(n => n.UniqueId)).ToList())
                    {
                        if (!notification.ShouldSynchronizeSelf()) // only if there is nothing to synchronize
                            Remove(notification);
                    }
                }
            }
        }
    }

}
