/*
 * Owns a user's challenge data: the synchronizable info list and the downloaded challenge details,
 * both loaded from storage containers that a subclass creates. It runs one detail download at a
 * time and announces the result through ChallengeDownloadFinished. It also registers the user to
 * challenges, invites friends, and saves the info list before the base save.
 */
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace alroVel.Challenge
{
    public abstract class dravivioChallengeManager : dravivioSynchronizationContainer
    {
        /// <summary>
        /// These periods are in seconds: 2 * 60 * 60 = 7200 for the list and 24 * 60 * 60 = 86400
        /// for details.
        /// </summary>
        public const double SYNC_PERIOD_CHALLENGE_LIST = 2.0 * 60 * 60; //2 hours
        public const double SYNC_PERIOD_CHALLENGE_DETAIL = 24 * 60 * 60; //1 day

        protected dravivioUser user;

        protected dravivioStorageManager<dravivioChallenge> detailContainer;
        protected dravivioStorageManager<dravivioChallengeInfo> infoContainer;
        protected dravivioSynchronizableCollection<dravivioChallengeInfo> infoList;

        protected dravivioCollectionNotificator<dravivioChallenge> detailList = new dravivioCollectionNotificator<dravivioChallenge>();

        private dravivioWeakEvent<GenericValueAction<dravivioChallenge>> _challengeDownloadFinished;
        public event GenericValueAction<dravivioChallenge> ChallengeDownloadFinished
        {
            add { _challengeDownloadFinished += value; }
            remove { _challengeDownloadFinished -= value; }
        }

        //CTOR
        public dravivioChallengeManager(dravivioUser user)
        {
            // infoList must exist before SetupContainers runs so a subclass can pass it to a
            // container. Both containers must be assigned there, since they are loaded next and
            // the base SetupContainers assigns nothing.
            this.user = user;
            infoList = new dravivioChallengeInfoList(user);

            SetupContainers();

            infoContainer.LoadPersistantStorage(infoList);
            detailContainer.LoadPersistantStorage(detailList);

            // Loaded details get the owning user back, because their synchronizer builds its
            // detail request from that user.
            foreach (var challenge in detailList)
            {
                challenge.User = user;
            }
        }

        public async Task<bool> RegisterToChallenge(dravivioChallengeInfo challenge)
        {
            // Returns false without a request when the challenge is already signed or finished, so
            // only planned and actual challenges can be registered.
            if (challenge.IsSigned || challenge.Status == dravivioChallengeStatus.finished)
            {
                return false;
            }

            var opRegister = new dravivioApiOperationChallengeRegister(this.user, challenge.ID);
            await opRegister.Start();

            if (opRegister.Success)
            {
                // The flag is set on the passed object, then Save writes the info list.
                challenge.IsSigned = true;
                this.Save();
            }

            return opRegister.Success;
        }

        public async Task<bool> SendChallengeInvitation(int challengeID, dravivioChallengeFriendInfo friend)
        {
            if (friend.IsInvited || friend.IsSigned)
            {
                return false;
            }

            var opInvite = new dravivioApiOperationChallengeInvite(this.user, challengeID, friend.UserID);
            await opInvite.Start();

            if (opInvite.Success)
            {
                friend.IsInvited = true;
            }

            return opInvite.Success;
        }

        public override void Save()
        {
            infoList.SaveWithoutSynchronization();
            base.Save();
        }

        public dravivioChallengeInfo[] ChallengeInfos
        {
            get
            {
                return infoList.ToArray();
            }
        }

        public dravivioChallenge[] ChallengesDetails
        {
            get
            {
                return detailList.ToArray();
            }
        }

        private dravivioApiOperationChallengeDetail opDetail;
        public bool BeginDownloadChallengeDetail(int id)
        {
            // The lock makes the check and the start atomic, so two concurrent calls cannot both
            // start a download. A challenge already in the detail list is not fetched again.
            lock (this)
            {
                if (opDetail != null)
                {
                    return false;
                }

                if (GetChallengeByID(id) != null)
                {
                    return false;
                }

                opDetail = new dravivioApiOperationChallengeDetail(this.user, id);
                opDetail.onFinish += opDetail_onFinish;
                opDetail.Start();
                return true;
            }
        }

        private void opDetail_onFinish(dravivioApiOperation op)
        {
            // Clearing opDetail frees the slot for the next download. The event is called with
            // null wrapped in an array, so null travels as one argument rather than as the
            // argument array itself.
            if (!op.Success || opDetail.Result == null)
            {
                opDetail = null;
                CallEvent(_challengeDownloadFinished, new object[] { null });
                return;
            }

            dravivioChallenge challenge = opDetail.Result;
            opDetail = null;
            // The new detail is stamped as just synchronized and tied to the user before it is
            // added and announced.
            challenge.SetLastSynchronizationTimestamp();
            challenge.User = user;
            detailList.Add(challenge);
            CallEvent(_challengeDownloadFinished, challenge);
        }

        public dravivioChallengeInfo GetChallengeInfoById(int id)
        {
            return infoList.FirstOrDefault(c => c.ID == id);
        }

        public dravivioChallenge GetChallengeByID(int id)
        {
            var challenges = detailList.Where(ch => ch.Id == id);
            if (challenges.Count() == 0)
            {
                return null;
            }
            return challenges.First();
        }

        protected virtual void SetupContainers()
        {
        }

        public override dravivioISynchronizable[] SubSyncObjects
        {
            get
            {
                // Only the info list is synchronized through this container; downloaded details
                // are not listed here.
                return new dravivioISynchronizable[] { infoList };
            }
        }
    }
}
