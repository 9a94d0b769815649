/*
 * Refreshes one stored challenge. Synchronize requests its details by Id for its User, and the
 * finish handler applies the downloaded result to the challenge, saves it without starting another
 * sync and reports success. A failed request or an empty result reports failure instead. A
 * non-null pending operation marks the sync as running.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Challenge
{
    public class dravivioChallengeSynchronizer : dravivioSynchronizer
    {
        private dravivioApiOperationChallengeDetail opDetail;
        private dravivioChallenge challenge;

        public dravivioChallengeSynchronizer(dravivioChallenge challenge)
          : base(challenge)
        {
            this.challenge = challenge;
        }
        protected override void DeallocOperations()
        {
            if (opDetail != null)
            {
                opDetail.onFinish -= opDetail_onFinish;
                opDetail = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return opDetail != null;
            }
        }

        private void opDetail_onFinish(dravivioApiOperation op)
        {
            if (!op.Success || opDetail.Result == null)
            {
                this.SynchronizationFail();
                return;
            }

            this.challenge.UpdateFromObject(opDetail.Result);
            challenge.SaveWithoutSynchronization();
            this.SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base refuses, no request is made and false is returned.
            if (!base.Synchronize())
            {
                return false;
            }

            opDetail = new dravivioApiOperationChallengeDetail(challenge.User, challenge.Id);
            opDetail.onFinish += opDetail_onFinish;
            opDetail.Start();
            return true;
        }
    }
}
