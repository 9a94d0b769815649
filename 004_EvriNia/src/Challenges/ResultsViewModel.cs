/*
 * Results tab for a challenge. When the detail download finishes, it loads the result list and
 * shows a more-results link only for challenges with over 50 racers. It also shows the logged-in
 * user's own result, or hides that section when there is none. MoreResults opens a URL built from
 * the logged-in user name and the challenge ID.
 */
using EvriNia.Helper;


using alroVel;
using alroVel.Challenge;



namespace EvriNia.Challenges
{
    public class ResultsViewModel : BaseResultsViewModel
    {
        private bool _showMoreResultsText;

        private ResultItem _myResult;

        public ResultItem MyResult
        {
            get { return _myResult; }
            set
            {
                _myResult = value;
                NotifyOfPropertyChange("MyResult");
            }
        }

        /// <summary>
        /// Starts true; this class only ever sets it to false, when the download holds no result
        /// for the user.
        /// </summary>
        private bool _showMyResult = true;

        public bool ShowMyResult
        {
            get { return _showMyResult; }
            set
            {
                _showMyResult = value;
                NotifyOfPropertyChange("ShowMyResult");
            }
        }

        public bool ShowMoreResultsText
        {
            get { return _showMoreResultsText; }
            set
            {
                _showMoreResultsText = value;
                NotifyOfPropertyChange("ShowMoreResultsText");
            }
        }

        public ResultsViewModel(dravivioChallengeInfo challenge) : base(challenge)
        {
        }

        public void MoreResults()
        {
            var url = OpenUriHelper.GenerateUrlForChallengeDetail(Caliburn.Micro.IoC.Get<dravivioApplicationBackend>().LoggedUser.UserName, Challenge.Info.ID);
            OpenUriHelper.Open(url);
        }

        protected override void DownloadFinished(dravivioChallenge challenge)
        {
            base.DownloadFinished(challenge);
            if (Challenge == null)
                return;

            // For example, 51 racers shows the link, while exactly 50 does not.
            ShowMoreResultsText = Challenge.Info.RacersCount > 50;

            LoadResults(Challenge.Results);

            if (Challenge.MyResult != null)
                MyResult = CreateResultItem(Challenge.MyResult);
            else
                ShowMyResult = false;
        }
    }
}
