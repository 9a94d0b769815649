/*
 * Opens a challenge detail view by publishing a navigation message on the UI thread, starting from
 * a string ID, a numeric ID or a challenge info object. A string ID is parsed and then handed to
 * the numeric overload. That overload only uses challenge info the manager already holds; if there
 * is none, it logs a warning and publishes an error notification instead of navigating.
 */
using System.Reflection;
using Caliburn.Micro;
using alroVel;
using alroVel.Challenge;
using EvriNia.Main;

namespace EvriNia.Challenges
{
    public class ChallengeDetailStarter
    {
        private readonly IEventAggregator _messenger;
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        private dravivioChallengeManager _manager;


        public ChallengeDetailStarter()
        {
            _messenger = IoC.Get<IEventAggregator>();
            _manager = IoC.Get<dravivioChallengeManager>();
        }

        /// <summary>
        /// Nothing is downloaded here, so info the manager does not yet hold counts as a failure.
        /// </summary>
        public void Start(int id)
        {
            var downloadedChallengeInfo = _manager.GetChallengeInfoById(id);
            if (downloadedChallengeInfo != null)
            {
                Start(downloadedChallengeInfo);
            }
            else
            {
                DownloadFail(id);
            }
        }

        public void Start(string strId)
        {
            int id;
            // Non-numeric input such as "abc" is logged, and the raw text is shown in the error
            // notification.
            if (!int.TryParse(strId, out id))
            {
                NotifyError("Challenge id=" + strId);
            }
            else
            {
                Start(id);
            }
        }

        public void Start(dravivioChallengeInfo challengeInfo)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new ChallengeDetailView(challengeInfo)));
        }

        private void DownloadFail(int id)
        {
            log.Warn("Not found downloaded ChallengeInfo id=" + id);
            _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.txtChallengeDownloadFailed));
        }

        private void NotifyError(string err)
        {
            log.Error(err);
            _messenger.PublishOnUIThread(NotificationMessage.Error(err));
        }
    }
}
