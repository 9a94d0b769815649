/*
 * Whether a challenge recommends a route or a workout to ride.
 */
namespace alroVel.Challenge {
  public enum dravivioChallengeRecommendationType {
    Route,
    Workout
  }
}
