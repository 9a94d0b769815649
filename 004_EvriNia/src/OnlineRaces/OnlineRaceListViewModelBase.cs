/*
 * Base class for the online race list screens. Subclasses choose which of the manager's races to
 * show, and this class sorts them and exposes the result as Races. The list is built on load and
 * rebuilt after each manager synchronization, whose handler also hides the progress indicator and
 * reports failure. Unload detaches the handler and drops the list.
 */
using System.Collections.Generic;
using System.Linq;
using alroVel.Synchronization;
using Caliburn.Micro;
using alroVel;
using alroVel.OnlineRace;
using EvriNia.Main;

namespace EvriNia.OnlineRaces
{
  public abstract class OnlineRaceListViewModelBase : ViewModelBase
  {
      private readonly dravivioOnlineRaceManager _manager;
      private dravivioOnlineRace[] _races;

      public OnlineRaceListViewModelBase()
      {
          _manager = IoC.Get<dravivioOnlineRaceManager>();
      }

    public dravivioOnlineRace[] Races
    {
      get => _races;
      private set
      {
        if (_races == value)
          return;
        _races = value;
        NotifyOfPropertyChange(nameof(Races));
      }
    }
    
    private void manager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
    {
      _messenger.PublishOnUIThread(MainProgressMessage.Hide);
      if (!success)
      {
        NotificationError(Resources.txtRaceListSyncFailed + @" " + EvriNia.Properties.Resources.errInternetTryAgain);
      }
      RebuildRaces();
    }

    protected abstract IEnumerable<dravivioOnlineRace> DoSelectRaces(dravivioOnlineRace[] allRaces);

    protected void RebuildRaces()
    {
      // The finished list is ordered by start time in the opposite direction to every other list;
      // name and then id break ties, so the order is stable.
      bool descendantDates = !(this is FinishedViewModel);
      Races = DoSelectRaces(_manager.OnlineRaces)
        .OrderByWithDirection(r => r.StartTime, descendantDates)
        .ThenBy(r => r.Name)
        .ThenBy(r => r.Id)
        .ToArray();
    }

    protected override void DoLoad()
    {
      base.DoLoad();
      _manager.SynchronizationFinished += manager_SynchronizationFinished;
      RebuildRaces();
    }

    protected override void DoUnload()
    {
      base.DoUnload();
      _manager.SynchronizationFinished -= manager_SynchronizationFinished;
      Races = null;
    }
  }
}
