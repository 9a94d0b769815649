/*
 * Synchronizes the user profile in up to two requests. It first fetches the server profile. If the
 * local copy is newer, it pushes the local profile; otherwise it applies the server copy. Each
 * finish handler ends with SynchronizationSucceed or SynchronizationFail. SynchronizationRunning
 * stays true while either operation field is set, and DeallocOperations unhooks and clears both.
 */
using alroVel.Api;
using alroVel.Cache;
using alroVel.Device;
using alroVel.Synchronization;
using alroVel.User.Subscription;

namespace alroVel.User
{
    public class dravivioUserSynchronizer : dravivioSynchronizer
    {
        private dravivioUser user;
        private dravivioApiOperationGetUserProfile opGetProfile;
        private dravivioApiOperationUpdateUser opSetProfile;

        public dravivioUserSynchronizer(dravivioUser usr) : base(usr)
        {
            user = usr;
        }

        protected override void DeallocOperations()
        {
            if (opGetProfile != null)
            {
                opGetProfile.onFinish -= opGetProfile_onFinish;
                opGetProfile = null;
            }
            if (opSetProfile != null)
            {
                opSetProfile.onFinish -= opSetProfile_onFinish;
                opSetProfile = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get { return opGetProfile != null || opSetProfile != null; }
        }

        public override bool Synchronize()
        {
            // When the base refuses to start, no request is made.
            if (!base.Synchronize())
            {
                return false;
            }
            opGetProfile = new dravivioApiOperationGetUserProfile(user, dravivioHwFingerPrint.FingerPrint(), dravivioHwFingerPrint.MachineName());
            opGetProfile.onFinish += opGetProfile_onFinish;
            opGetProfile.Start();
            return true;
        }

        void opGetProfile_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }


            // The subscription is created on the first successful fetch. It is then updated from
            // the server on every fetch, before the timestamps are compared.
            if (user.Subscription == null)
                user.Subscription = new dravivioUserSubscription(user, dravivioHwFingerPrint.FingerPrint());

            user.Subscription.UpdateFromApi(opGetProfile.Result.Subscription);

            // A server profile older than the local one means local edits win and are uploaded.
            // Equal or newer means the server data is merged in.
            if (opGetProfile.Result.UpdateTimestamp < user.UpdateTimestamp)
            {
                opSetProfile = new dravivioApiOperationUpdateUser(user, dravivioHwFingerPrint.FingerPrint(), dravivioHwFingerPrint.MachineName());
                opSetProfile.onFinish += opSetProfile_onFinish;
                opSetProfile.Start();
            }
            else
            {
                user.UpdateFromApi(opGetProfile.Result);
                // Only a strictly newer server copy moves the local timestamp, clears
                // AvatarChanged and drops the cached avatar URL. Equal timestamps merge data but
                // leave these alone.
                if (opGetProfile.Result.UpdateTimestamp > user.UpdateTimestamp)
                {
                    user.UpdateTimestamp = opGetProfile.Result.UpdateTimestamp;
                    user.AvatarChanged = false;
                    dravivioURLCache.LastInstance.InvalidateURL(user.AvatarURL);
                }
                user.SaveWithoutSynchronization();
                SynchronizationSucceed();
            }
        }


        void opSetProfile_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
            }
            else
            {
                // The update operation's result is used as the new update timestamp.
                user.UpdateTimestamp = opSetProfile.Result;
                user.AvatarChanged = false;
                user.SaveWithoutSynchronization();
                SynchronizationSucceed();
            }
        }
    }
}
