/*
 * Describes one challenge segment, its target and the user's values, and turns them into progress
 * and completion. GetProgressForResult and UserProgress apply the same rule by type, one to a
 * result segment and the other to the stored user fields. IsCompletedForUser checks the same
 * thresholds.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace alroVel.Challenge {
  public class dravivioChallengeSegmentInfo {

    private int _id;
    private dravivioChallengeSegmentType _type;
    private int _routeId;
    private int _targetValue;
    private string _unit;
    private int _userTime;
    private int _userDistance;
    private int _userValue;

    public int SegmentID {
      get { return _id; }
      set { _id = value; }
    }

    public int UserValue {
      get { return _userValue; }
      set { _userValue = value; }
    }

    public int UserDistance {
      get { return _userDistance; }
      set { _userDistance = value; }
    }

    public int UserTime {
      get { return _userTime; }
      set { _userTime = value; }
    }

    public string TargetValueUnit {
      get { return _unit; }
      set { _unit = value; }
    }

    public int TargetValue {
      get { return _targetValue; }
      set { _targetValue = value; }
    }

    public dravivioChallengeSegmentType Type {
      get { return _type; }
      set { _type = value; }
    }

    public int RouteId {
      get { return _routeId; }
      set { _routeId = value; }
    }

    public float GetProgressForResult(dravivioChallengeResultSegment result) {
      // result must be non-null and belong to this segment; a mismatched ID throws
      // InvalidOperationException rather than returning a value.
      if (result.SegmentID != this.SegmentID) {
        throw new InvalidOperationException("ID of result and segment have to be the same");
      }

      switch (Type) {
        case dravivioChallengeSegmentType.Route:
          // A route counts as all or nothing: any positive time gives 1, and zero or negative time
          // gives 0.
          if (result.Time <= 0) {
            return 0;
          }

          return 1;

        case dravivioChallengeSegmentType.DistanceAccumulation:
          // A zero or negative target counts as met, which also keeps the division from producing
          // infinity or NaN.
          if (TargetValue <= 0) {
            return 1;
          }

          // This is a capped ratio: distance 3500 against target 5000 gives 0.7, and 6000 gives 1.
          return Math.Min((float)result.Distance / (float)this.TargetValue * 1, 1);

        case dravivioChallengeSegmentType.TimeAccumulation:
          if (TargetValue <= 0) {
            return 1;
          }

          return Math.Min((float)result.Time / (float)TargetValue * 1, 1);

        default:
          // Types other than the three named ones measure Value against the target.
          if (TargetValue <= 0) {
            return 1;
          }

          return Math.Min((float)result.Value / (float)TargetValue * 1, 1);
      }
    }

    [XmlIgnore]
    [DebuggerBrowsable(DebuggerBrowsableState.Collapsed)]
    public float UserProgress {
      get {
        switch (Type) {
          case dravivioChallengeSegmentType.Route:
            // Same rules as GetProgressForResult, but read from UserTime, UserDistance and
            // UserValue.
            if (UserTime <= 0) {
              return 0;
            }

            return 1;

          case dravivioChallengeSegmentType.DistanceAccumulation:
            if (TargetValue <= 0) {
              return 1;
            }

            return Math.Min((float)UserDistance / (float)this.TargetValue * 1, 1);

          case dravivioChallengeSegmentType.TimeAccumulation:
            if (TargetValue <= 0) {
              return 1;
            }

            return Math.Min((float)this.UserTime / (float)TargetValue * 1, 1);

          default:
            if (TargetValue <= 0) {
              return 1;
            }

            return Math.Min((float)this.UserValue / (float)TargetValue * 1, 1);
        }
      }
    }

    [XmlIgnore]
    [DebuggerBrowsable(DebuggerBrowsableState.Collapsed)]
    public bool IsCompletedForUser {
      get {
        // Uses the same thresholds without division: distance 5000 against target 5000 is complete
        // and 4999 is not. A target of 0 or less is met by any non-negative value, and a route
        // needs positive time.
        switch (Type) {
          case dravivioChallengeSegmentType.Route:
            return UserTime > 0;

          case dravivioChallengeSegmentType.DistanceAccumulation:
            return this.TargetValue <= UserDistance;

          case dravivioChallengeSegmentType.TimeAccumulation:
            return this.TargetValue <= UserTime;

          default:
            return this.TargetValue <= UserValue;
        }
      }
    }
  }
}
