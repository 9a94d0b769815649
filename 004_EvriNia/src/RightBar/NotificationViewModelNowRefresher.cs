/*
 * Every minute, on a timer thread, passes the current time to each notification that the supplied
 * callback returns. Start replaces any running timer and Stop disposes it. The callback is asked
 * again on each tick, so it always sees the current list.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace EvriNia.RightBar
{
    /// <summary>
    /// Gives the shown notifications the current time every minute, so that their "... ago" texts stay right.
    /// </summary>
    public class NotificationViewModelNowRefresher
    {
        private static readonly TimeSpan Period = TimeSpan.FromMinutes(1);

        private readonly Func<IEnumerable<NotificationViewModel>> _notifications;
        private Timer _timer;

        public NotificationViewModelNowRefresher(Func<IEnumerable<NotificationViewModel>> notifications)
        {
            _notifications = notifications;
        }

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => Refresh(), null, Period, Period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Refresh()
        {
            var now = DateTime.Now;
            // A null list from the callback counts as an empty one.
            foreach (var notification in _notifications() ?? new NotificationViewModel[0])
            {
                notification.WithNow(now);
            }
        }
    }
}
