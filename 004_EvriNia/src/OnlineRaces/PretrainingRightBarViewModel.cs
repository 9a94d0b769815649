/*
 * Hides the base Start so that it publishes a StartOnlineRaceMessage on the UI thread; callers
 * holding a base-typed reference still reach the base Start.
 */
using Caliburn.Micro;
using EvriNia.Training;

namespace EvriNia.OnlineRaces
{
        public class PretrainingRightBarViewModel : PretrainingRightBarViewModelBase
        {
                public new void Start()
                {
                        _messenger.PublishOnUIThread(new StartOnlineRaceMessage());
                }
        }
}
