/*
 * Refreshes the challenge info list from the server. Synchronize starts one list request, and the
 * finish handler merges the result by ID, saves without triggering another sync and reports the
 * outcome. A non-null pending operation marks the sync as running.
 */
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Challenge {
  public class dravivioChallengeInfoListSynchronizer : dravivioSynchronizer {
    private dravivioApiOperationChallengeList opList;
    private dravivioChallengeInfoList infoList;

    public dravivioChallengeInfoListSynchronizer(dravivioChallengeInfoList list)
      : base(list) {
      infoList = list;
    }

    protected override void DeallocOperations() {
      if (opList != null) {
        opList.onFinish -= opList_onFinish;
        opList = null;
      }
    }

    public override bool SynchronizationRunning {
      get {
        return opList != null;
      }
    }

    void opList_onFinish(dravivioApiOperation op) {
      if (!op.Success) {
        this.SynchronizationFail();
        return;
      }

      // The copy lets matched items be crossed off. With local IDs 1 and 2 and server IDs 2 and 3,
      // item 3 is added, item 2 is updated from the server copy, and item 1 is left to be removed
      // below. A server ID repeated in the result is added again, since its local match was
      // already crossed off.
      List<dravivioChallengeInfo> localChallenges = new List<dravivioChallengeInfo>(infoList);
      foreach (var infoNet in opList.Result) {
        if (localChallenges.Count(obj => obj.ID == infoNet.ID) == 0) {
          infoList.Add(infoNet);
        } else {
          var infoLocal = localChallenges.First(obj => obj.ID == infoNet.ID);
          Synchronization.dravivioUpdateHelper.UpdateFromObject(infoLocal, infoNet);
          localChallenges.Remove(infoLocal);
        }
      }

      while (localChallenges.Count > 0) {
        infoList.Remove(localChallenges[0]);
        localChallenges.RemoveAt(0);
      }

      infoList.SaveWithoutSynchronization();

      SynchronizationSucceed();
    }

    public override bool Synchronize() {
      if (!base.Synchronize()) {
        return false;
      }

      opList = new dravivioApiOperationChallengeList(infoList.ListOwner);
      opList.onFinish += opList_onFinish;
      opList.Start();

      return true;
    }
  }
}
