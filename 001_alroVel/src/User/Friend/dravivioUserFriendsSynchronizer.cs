/*
 * Keeps the friends list in step with the server. Synchronize starts a friends-list request for
 * the list's owner once the base synchronizer agrees, and the sync counts as running while that
 * request is held. When the request finishes successfully, the download is merged into the list by
 * Id and the list is saved; a failed request reports a failed synchronization instead.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.User.Friend
{
    public class dravivioUserFriendsSynchronizer : dravivioSynchronizer
    {
        private dravivioUserFriendsList _friends;
        private dravivioApiOperationGetFriendsList _operation;

        public dravivioUserFriendsSynchronizer(dravivioUserFriendsList friends) : base(friends)
        {
            _friends = friends;
        }

        protected override void DeallocOperations()
        {
            if (_operation != null)
            {
                _operation.onFinish -= operation_onFinish;
                _operation = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get { return _operation != null; }
        }

        void operation_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }
            // Only the user name, country, avatar and career level are copied onto a friend
            // already in the list whose Id matches.
            _friends.Update(_operation.Result, f => f.Id, (local, downloaded) =>
            {
                local.UserName = downloaded.UserName;
                local.CountryCode = downloaded.CountryCode;
                local.AvatarURL = downloaded.AvatarURL;
                local.CareerLevelName = downloaded.CareerLevelName;
            });
            _friends.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base synchronizer refuses, no request is started and the caller gets false.
            if (!base.Synchronize())
            {
                return false;
            }
            _operation = new dravivioApiOperationGetFriendsList(_friends.ListOwner);
            _operation.onFinish += operation_onFinish;
            _operation.Start();
            return true;
        }
    }
}
