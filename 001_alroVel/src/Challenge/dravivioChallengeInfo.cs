/*
 * Holds one challenge summary as settable properties, filled by the factory from JSON, plus
 * computed read-only views over its Segments array. The XmlIgnore members derive user progress,
 * distance and time from each segment's own values. They therefore change whenever Segments or a
 * segment's user fields change, and they are not serialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Challenge {
  public class dravivioChallengeInfo {

    private int _id;
    private dravivioChallengeType _type;
    private bool _closed;
    private DateTime dateFrom;
    private DateTime dateTo;
    private dravivioChallengeStatus _status;
    private string _title;
    private string _logoURl;
    private string _shortDescription;
    private string _description;
    private string _rulesDescripion;
    private string _detailURL;
    private bool _isSigned;
    private bool _isCompleted;
    private int _racersCount;
    private int[] _friendsIds;
    private dravivioChallengeSegmentInfo[] _segments;

    public dravivioChallengeSegmentInfo[] Segments {
      get { return _segments; }
      set { _segments = value; }
    }

    public int[] FriendsIDs {
      get { return _friendsIds; }
      set { _friendsIds = value; }
    }

    public int RacersCount {
      get { return _racersCount; }
      set { _racersCount = value; }
    }

    public bool IsCompleted {
      get { return _isCompleted; }
      set { _isCompleted = value; }
    }

    public bool IsSigned {
      get { return _isSigned; }
      set { _isSigned = value; }
    }

    public string DetailURL {
      get { return _detailURL; }
      set { _detailURL = value; }
    }

    public string RulesDescription {
      get { return _rulesDescripion; }
      set { _rulesDescripion = value; }
    }

    public string Description {
      get { return _description; }
      set { _description = value; }
    }

    public string ShortDescription {
      get { return _shortDescription; }
      set { _shortDescription = value; }
    }

    public string LogoURL {
      get { return _logoURl; }
      set { _logoURl = value; }
    }

    public string Title {
      get { return _title; }
      set { _title = value; }
    }

    public dravivioChallengeStatus Status {
      get { return _status; }
      set { _status = value; }
    }

    public DateTime DateTo {
      get { return dateTo; }
      set { dateTo = value; }
    }

    public DateTime DateFrom {
      get { return dateFrom; }
      set { dateFrom = value; }
    }

    public bool Closed {
      get { return _closed; }
      set { _closed = value; }
    }

    public dravivioChallengeType Type {
      get { return _type; }
      set { _type = value; }
    }

    public int ID {
      get { return _id; }
      set { _id = value; }
    }

    /// <summary>
    /// Holds one progress value per segment, in the same order as Segments. The getter builds a new
    /// array on each read.
    /// </summary>
    [XmlIgnore]
    [DebuggerBrowsable(DebuggerBrowsableState.Collapsed)]
    public IList<float> UserProgressValues {
      get {
        var result = new float[Segments.Length];
        for (int i = 0; i < Segments.Length; i++) {
          result[i] = Segments[i].UserProgress;
        }
        return result;
      }
    }

    [XmlIgnore]
    [DebuggerBrowsable(DebuggerBrowsableState.Collapsed)]
    public float UserProgress {
      // Takes the mean of the segment progress values, each already capped at 1: segments at 1,
      // 0.5 and 0 give 1.5 / 3 = 0.5. A null or empty array gives 0 instead of dividing by zero.
      get {
        if (Segments == null || Segments.Length == 0) {
          return 0;
        }

        return Segments.Sum(s => s.UserProgress) / Segments.Length;
      }
    }

    [XmlIgnore]
    [DebuggerBrowsable(DebuggerBrowsableState.Collapsed)]
    public int UserDistanceSum {
      // Adds the per-segment user distances. Enumerable.Sum over int throws OverflowException if
      // the total leaves the int range.
      get {
        if (Segments == null || Segments.Length == 0) {
          return 0;
        }

        return Segments.Sum(s => s.UserDistance);
      }
    }

    [XmlIgnore]
    [DebuggerBrowsable(DebuggerBrowsableState.Collapsed)]
    public TimeSpan UserTimeSum {
      // Segment UserTime values are summed and read as milliseconds: 90000 and 30000 give 120000
      // ms, which is two minutes.
      get {
        if (Segments == null || Segments.Length == 0) {
          return TimeSpan.Zero;
        }

        return TimeSpan.FromMilliseconds(Segments.Sum(s => s.UserTime));
      }
    }

    /// <summary>
    /// True only for the actual status; planned and finished both give false.
    /// </summary>
    public bool Ongoing {
      get {
        return Status == dravivioChallengeStatus.actual;
      }
    }


  }
}
