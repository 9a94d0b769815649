/*
 * Shows one challenge in tabs for info, all results and friends' results, and keeps its full
 * detail current. The constructor takes the detail from the manager's cache by ID, or starts a
 * download and waits for ChallengeDownloadFinished. Once the detail exists, its own
 * SynchronizationFinished replaces Challenge with the detail's Info. A successful manager
 * synchronization asks the detail to synchronize again. DoSubscribe adds the manager handler, and
 * DoUnsubscribe removes it and detaches the detail handler.
 */
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;

using alroVel;
using alroVel.Challenge;
using alroVel.Synchronization;

namespace EvriNia.Challenges
{
    public class ChallengeDetailViewModel : TabControlViewModel, ICanGoBack
    {
        /// <summary>
        /// These are the tab names GetTabContent matches; any other name logs an error and yields
        /// no content.
        /// </summary>
        public const string INFO = "challengeInfo";
        public const string RESULTS = "allResults";
        public const string FRIENDS = "friendsResults";

        private dravivioChallengeInfo _challenge;
        public dravivioChallengeInfo Challenge
        {
            get { return _challenge; }
            set
            {
                _challenge = value;
                NotifyOfPropertyChange("Challenge");
            }
        }

        private dravivioChallenge _challengeDetail;

        public dravivioChallenge ChallengeDetail
        {
            get { return _challengeDetail; }
            set
            {
                _challengeDetail = value;
                NotifyOfPropertyChange("ChallengeDetail");
            }
        }

        private readonly dravivioChallengeManager manager;

        protected override void DoSubscribe()
        {
            base.DoSubscribe();

            manager.SynchronizationFinished += manager_SynchronizationFinished;
        }

        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();

            manager.SynchronizationFinished -= manager_SynchronizationFinished;

            if (ChallengeDetail != null)
            {
                ChallengeDetail.SynchronizationFinished -= Challanege_SynchronizationFinished;
            }
        }

        public ChallengeDetailViewModel(dravivioChallengeInfo challenge) : base()
        {
            manager = Caliburn.Micro.IoC.Get<dravivioChallengeManager>();

            Challenge = challenge;

            ChallengeDetail = manager.GetChallengeByID(challenge.ID);

            if (ChallengeDetail == null)
            {
                manager.ChallengeDownloadFinished += manager_ChallengeDownloadFinished;
                manager.BeginDownloadChallengeDetail(challenge.ID);
            }
            else
            {
                ChallengeDetail.SynchronizationFinished += Challanege_SynchronizationFinished;
            }
        }

        private void manager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            if (success)
            {
                if (ChallengeDetail != null)
                {
                    // Only a detail that already exists is resynchronized; while its download is
                    // still pending, nothing happens.
                    ChallengeDetail.ForceSynchronize();
                }
            }
        }

        private void manager_ChallengeDownloadFinished(dravivioChallenge value)
        {
            // The manager reports downloads for any challenge, so a result for another ID is
            // ignored. A null result is accepted and leaves ChallengeDetail null.
            if (value != null && value.Id != Challenge.ID)
            {
                return;
            }
            ChallengeDetail = value;
            if (value != null)
            {
                value.SynchronizationFinished += Challanege_SynchronizationFinished;
            }
        }

        private void Challanege_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            if (success)
            {
                // The detail object is updated in place, so the change is raised explicitly for
                // bindings. Challenge is then replaced by the fresh Info, and tab content built
                // later uses it.
                NotifyOfPropertyChange(() => ChallengeDetail);
                Challenge = ChallengeDetail.Info;
            }
        }

        protected override object GetTabContent(string tabName)
        {
            switch (tabName)
            {
                case INFO:

                    return new InfoView(Challenge);

                case RESULTS:

                    return new ResultsView(Challenge);

                case FRIENDS:

                    return new FriendsResultsView(Challenge);

                default:

                    alroVel.dravivioLogger.GetLogger(this).Error("Unknown tabName = " + tabName);
                    return null;
            }
        }

        #region ICanGoBack implementation
        /// <summary>
        /// GoBackAction must be assigned before GoBack is called, since GoBack only forwards to it.
        /// </summary>
        public GoBackAction GoBackAction { get; set; }

        public void GoBack()
        {
            GoBackAction.GoBack();
        }

        #endregion
    }
}
