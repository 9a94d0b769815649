/*
 * Supplies the two storage managers that the base constructor loads right after calling
 * SetupContainers. Details go to ChallengeDetails.xml with no backing list, and infos go to
 * ChallengeInfos.xml bound to infoList.
 */
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Challenge {
  public class dravivioChallengeFileBasedManager : dravivioChallengeManager {
    public dravivioChallengeFileBasedManager(dravivioUser user) : base(user) {
    }

    protected override void SetupContainers() {
      string fileName = "ChallengeDetails.xml";
      detailContainer = new dravivioListStorageManager<dravivioChallenge>(user, null, fileName, false);
      infoContainer = new dravivioListStorageManager<dravivioChallengeInfo>(user, infoList, "ChallengeInfos.xml", true);
    }
  }
}
