using alroVel.Challenge;

namespace EvriNia.Challenges
{
    /// <summary>
    /// The results of the user's friends in a challenge.
    /// </summary>
    public class FriendsResultsViewModel : BaseResultsViewModel
    {
        public FriendsResultsViewModel(dravivioChallengeInfo challenge) : base(challenge)
        {
        }

        /// <summary>
        /// Loads only the friends' results, after the base has handled the download. Nothing is
        /// loaded while Challenge is null.
        /// </summary>
        protected override void DownloadFinished(dravivioChallenge challenge)
        {
            base.DownloadFinished(challenge);
            if (Challenge != null)
            {
                LoadResults(Challenge.FriendsResults);
            }
        }
    }
}
