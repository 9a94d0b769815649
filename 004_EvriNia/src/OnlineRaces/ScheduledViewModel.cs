/*
 * Selects the races for the scheduled list: every race not yet finished, including those entering
 * or running. Sorting is left to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using alroVel.OnlineRace;

namespace EvriNia.OnlineRaces
{
  public class ScheduledViewModel:OnlineRaceListViewModelBase
  {
      private bool IsScheduled(dravivioOnlineRace race)
      {
          return !race.IsFinished();
      }

      protected override IEnumerable<dravivioOnlineRace> DoSelectRaces(dravivioOnlineRace[] allRaces)
      {
          return allRaces.Where(IsScheduled);
      }
  }
}
