/*
 * Keeps a newest-first array of NotificationViewModel items in step with the manager's
 * notification list while the view is loaded. DoLoad builds the array once and then rebuilds it on
 * every add, remove or change event. DoUnload stops the refresher and detaches those same
 * handlers, so the two methods must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Notification;

namespace EvriNia.RightBar
{
    public class NotificationsViewModel : ViewModelBase
    {
        private IEnumerable<NotificationViewModel> _notifications;
        private readonly NotificationViewModelNowRefresher _refresher;
        private readonly dravivioNotificationList _notificationList;

        public NotificationsViewModel(dravivioNotificationManager notificationManager)
        {
            _notificationList = notificationManager.NotificationList;

            // The refresher gets a delegate rather than the array, so it reads whatever array
            // Notifications holds at the moment it evaluates the delegate, including arrays built
            // by later rebuilds.
            _refresher = new NotificationViewModelNowRefresher(() => Notifications);
        }

        public IEnumerable<NotificationViewModel> Notifications
        {
            get => _notifications;
            private set
            {
                _notifications = value;
                NotifyOfPropertyChange(nameof(Notifications));
            }
        }

        protected override void DoLoad()
        {
            NotificationList_Changed(null, null);
            _notificationList.ItemAdded += NotificationList_Changed;
            _notificationList.ItemRemoved += NotificationList_Changed;
            _notificationList.ItemChanged += NotificationList_Changed;
            _refresher.Start();
        }

        protected override void DoUnload()
        {
            _refresher.Stop();
            _notificationList.ItemAdded -= NotificationList_Changed;
            _notificationList.ItemRemoved -= NotificationList_Changed;
            _notificationList.ItemChanged -= NotificationList_Changed;
        }

        public void Read(NotificationViewModel notification)
        {
            notification.Read();
        }

        private void NotificationList_Changed(object sender, EventArgs e)
        {
            // One timestamp is shared by every item, so all ages in a rebuild are measured against
            // the same instant. ToArray on the list takes a snapshot before sorting.
            var now = DateTime.Now;
            Notifications = _notificationList.ToArray()
                .OrderByDescending(n => n.Created)
                .Select(n => new NotificationViewModel(n, _notificationList.ListOwner, _messenger).WithNow(now))
                .ToArray();
        }
    }
}
