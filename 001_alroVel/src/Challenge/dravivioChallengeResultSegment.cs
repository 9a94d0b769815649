/*
 * One participant's Time, Distance and Value on one segment. GetProgressForResult requires a
 * matching SegmentID and reads the field that fits the segment type.
 */
namespace alroVel.Challenge {
  public class dravivioChallengeResultSegment {
    private int _segmentID;
    private int _time;
    private int _distance;
    private int _value;

    public int Value {
      get { return _value; }
      set { _value = value; }
    }

    public int Distance {
      get { return _distance; }
      set { _distance = value; }
    }

    public int Time {
      get { return _time; }
      set { _time = value; }
    }

    public int SegmentID {
      get { return _segmentID; }
      set { _segmentID = value; }
    }
  }
}
