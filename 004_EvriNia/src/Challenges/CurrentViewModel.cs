/*
 * Keeps only the ongoing challenges, ordered by DateTo ascending so the soonest-ending come first,
 * before the base class groups them by start month.
 */
using System.Linq;

using alroVel;
using alroVel.Challenge;

namespace EvriNia.Challenges
{
    public class CurrentViewModel : BaseChallengesViewModel
    {
        public CurrentViewModel() : base()
        {
        }

        protected override void FilterChallenges()
        {
            _challenges = manager.ChallengeInfos.Where(c => c.Ongoing).OrderBy(c=> c.DateTo).ToArray();
        }
    }
}
