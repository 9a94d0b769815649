/*
 * Supplies the content for the challenge list tabs. The names current, upcoming and ended each
 * produce a new view of their kind, and any other name logs an error and returns null.
 */
using EvriNia.Controls;

using alroVel;


namespace EvriNia.Challenges
{
    public class ChallengesViewModel : TabControlViewModel
    {
        public const string CURRENT = "current";
        public const string UPCOMING = "upcoming";
        public const string ENDED = "ended";

        protected override object GetTabContent(string tabName)
        {
            switch (tabName)
            {
                case CURRENT:

                    return new CurrentView();

                case UPCOMING:

                    return new UpcomingView();

                case ENDED:

                    return new EndedView();

                default:

                    alroVel.dravivioLogger.GetLogger(this).Error("Unknown tabName = " + tabName);
                    return null;
            }
        }
    }
}
