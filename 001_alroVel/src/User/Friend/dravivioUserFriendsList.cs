/*
 * Synchronizable collection of the owner's friends, refreshed by dravivioUserFriendsSynchronizer
 * with a period of 7200 seconds (two hours).
 */
using alroVel.Synchronization;
using System;

namespace alroVel.User.Friend
{
    public class dravivioUserFriendsList : dravivioSynchronizableCollection<dravivioUserFriendInfo>
    {
        public dravivioUserFriendsList(dravivioUser owner)
            : base(owner)
        {
        }

        protected override void CreateSynchronizer()
        {
            // Keeps an existing synchronizer, so repeated calls create only one.
            if (_synchronizer != null)
                return;
            _synchronizer = new dravivioUserFriendsSynchronizer(this);
        }
        public const double SYNC_PERIOD_FRIENDS_LIST = 7200;//2hrs
        public override TimeSpan SynchronizationPeriod
        {
            get
            {
                return TimeSpan.FromSeconds(SYNC_PERIOD_FRIENDS_LIST);
            }
        }
    }
}
