namespace alroVel.Challenge {
  /// <summary>
  /// What a segment of a challenge asks ("segmenttypeid" of the server): ride a route, a distance, a time,
  /// a climb or a value of an attribute.
  /// </summary>
  public enum dravivioChallengeSegmentType {
    Route = 1,
    DistanceAccumulation = 2,
    TimeAccumulation = 3,
    CLIMBING = 4,
    ATTRIBUTE = 5,
    /// <summary>
    /// These aliases share values with the names above. Which name ToString returns for a shared
    /// value is not defined.
    /// </summary>
    ONEROUTE = Route,
    DISTANCE = DistanceAccumulation,
    ACTIVETIME = TimeAccumulation
  }
}
