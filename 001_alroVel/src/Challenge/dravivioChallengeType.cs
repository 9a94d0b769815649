namespace alroVel.Challenge {
  /// <summary>
  /// Kind of a challenge ("typeid" of the server): open to everybody or for invited friends.
  /// </summary>
  public enum dravivioChallengeType {
    /// <summary>
    /// No member is 0, so default(dravivioChallengeType) has no name.
    /// </summary>
    Public = 1,
    Private = 2
  }
}
