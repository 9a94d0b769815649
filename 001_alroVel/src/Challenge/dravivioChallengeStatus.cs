namespace alroVel.Challenge {
  /// <summary>
  /// Phase of a challenge as the server gives it ("status": planned, actual, finished).
  /// </summary>
  public enum dravivioChallengeStatus {
    planned,
    actual,
    finished,
    /// <summary>
    /// Aliases of planned and finished. The values are 0, 1 and 2 in declaration order.
    /// </summary>
    starts = planned,
    ends = finished
  }
}
