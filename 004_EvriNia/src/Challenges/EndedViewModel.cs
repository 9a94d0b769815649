/*
 * Keeps challenges whose status is ends, ordered by DateTo descending so the most recently ended
 * come first.
 */
using System.Linq;

using alroVel;
using alroVel.Challenge;

namespace EvriNia.Challenges
{
    public class EndedViewModel : BaseChallengesViewModel
    {
        public EndedViewModel() : base()
        {
        }

        protected override void FilterChallenges()
        {
            _challenges = manager.ChallengeInfos.Where(c => c.Status == dravivioChallengeStatus.ends).OrderByDescending(c => c.DateTo).ToArray();
        }
    }
}
