/*
 * Keeps challenges whose status is starts, ordered by DateFrom ascending, so the base class's
 * month groups come out in calendar order.
 */
using System.Linq;

using alroVel;
using alroVel.Challenge;

namespace EvriNia.Challenges
{
    public class UpcomingViewModel : BaseChallengesViewModel
    {
        public UpcomingViewModel() : base()
        {
        }

        protected override void FilterChallenges()
        {
            _challenges = manager.ChallengeInfos.Where(c => c.Status == dravivioChallengeStatus.starts).OrderBy(c=> c.DateFrom).ToArray();
        }
    }
}
