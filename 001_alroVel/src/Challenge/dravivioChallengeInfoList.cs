/*
 * A synchronizable collection of challenge infos that plugs in the list synchronizer. It asks to
 * be refreshed every SYNC_PERIOD_CHALLENGE_LIST seconds, which is 7200, or two hours.
 */
using System;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Challenge {
  public class dravivioChallengeInfoList : dravivioSynchronizableCollection<dravivioChallengeInfo> {
    public dravivioChallengeInfoList(dravivioUser owner)
      : base(owner) {
    }

    protected override void CreateSynchronizer() {
      _synchronizer = new dravivioChallengeInfoListSynchronizer(this);
    }

    public override TimeSpan SynchronizationPeriod {
      get { return TimeSpan.FromSeconds(dravivioChallengeManager.SYNC_PERIOD_CHALLENGE_LIST); }
    }
  }
}
