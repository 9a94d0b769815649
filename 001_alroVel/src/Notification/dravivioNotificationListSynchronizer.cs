/*
 * Drives notification synchronization in two exclusive modes. When the list-level flags ask for
 * it, Synchronize downloads all pending notifications and merges them with removal enabled.
 * Otherwise it sends one mark-as-read request for the first locally read notification, and returns
 * false when there is none. A successful mark-as-read sets IsRead, which clears IsReadLocal, so
 * the next call picks the following notification. Running state covers the fetch and any
 * mark-as-read still held, and DeallocOperations detaches all their handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Notification
{
    public class dravivioNotificationListSynchronizer : dravivioSynchronizer
    {
        #region private

        dravivioNotificationList _notificationList;
        dravivioApiOperationPendingNotifications opPending;
        List<dravivioApiOperationMarkAsReadNotification> _opMarkAsReads;

        #endregion //private

        #region init

        public dravivioNotificationListSynchronizer(dravivioNotificationList notificationList) : base(notificationList)
        {
            _notificationList = notificationList;
            _opMarkAsReads = new List<dravivioApiOperationMarkAsReadNotification>();
        }

        #endregion //init

        protected override void DeallocOperations()
        {
            if (opPending != null)
            {
                opPending.onFinish -= OpPending_onFinish;
                opPending = null;
            }

            // Each held operation is unhooked and removed one by one, under the same lock used
            // when adding.
            lock (_opMarkAsReads)
            {
                dravivioApiOperationMarkAsReadNotification op;
                while ((op = _opMarkAsReads.FirstOrDefault()) != null)
                {
                    op.onFinish -= OpMarkAsRead_onFinish;
                    _opMarkAsReads.Remove(op);
                }
            }
        }

        public override bool SynchronizationRunning => opPending != null || _opMarkAsReads.Count > 0;

        private void OpPending_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            var notifications = ((dravivioApiOperationPendingNotifications)op).Result;

            // remove true drops stored items the server no longer lists, except those with a read
            // still to send.
            this._notificationList.Update(notifications, true);

            this._notificationList.SaveWithoutSynchronization();
            
            SynchronizationSucceed();
        }

        private void OpMarkAsRead_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            var thisOp = (dravivioApiOperationMarkAsReadNotification)op;
            // Setting IsRead true also clears IsReadLocal in the notification's setter, so this
            // notification leaves NotificationsToSynchronize.
            thisOp.Notification.IsRead = true;

            thisOp.onFinish -= OpMarkAsRead_onFinish;
            lock (_opMarkAsReads)
            {
                _opMarkAsReads.Remove(thisOp);
            }

            // The save and the success report happen only once no mark-as-read operation remains.
            if (_opMarkAsReads.Count <= 0)
            {
                this._notificationList.SaveWithoutSynchronization();

                SynchronizationSucceed();
            }
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
                return false;

            // A list fetch takes precedence; pending local reads are sent on a later call.
            if (_notificationList.ShouldSynchronizeList())
            {
                opPending = new dravivioApiOperationPendingNotifications(_notificationList.ListOwner);
                opPending.onFinish += OpPending_onFinish;
                opPending.Start();
                return true;
            }

            foreach(var n in _notificationList.NotificationsToSynchronize())
            {
                // The handler and the list entry are in place before Start, so
                // SynchronizationRunning is already true when the request begins.
                var opMarkAsRead = new dravivioApiOperationMarkAsReadNotification(_notificationList.ListOwner, n);
                opMarkAsRead.onFinish += OpMarkAsRead_onFinish;

                lock (_opMarkAsReads)
                {
                    _opMarkAsReads.Add(opMarkAsRead);
                }

                opMarkAsRead.Start();

                return true; // only one operation at a time
            }

            return false;
        }
    }

}
