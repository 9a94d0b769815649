/*
 * Pairs a challenge segment's info with its route overview.
 */
using alroVel.Route;

namespace alroVel.Challenge {
  public class dravivioChallengeSegment {
    public dravivioRouteOverview Route { get; set; }

    public dravivioChallengeSegmentInfo Info { get; set; }
  }
}
