/*
 * Holds one participant's challenge standing: identity, gender, country, overall rank, totals, and
 * per-segment results in Segments. Property names differ from their fields: Ranking uses _sumRank,
 * RankSegments uses _sumSegments, Distance uses _sumDistance and Time uses _sumTime.
 */
using alroVel.User;

namespace alroVel.Challenge {
  public class dravivioChallengeResult {
    private int _userID;
    private string _userName;
    private dravivioUser.dravivioUserGender _gender;
    private string _avatarURL;
    private int _sumRank;
    private int _sumSegments;
    private int _sumDistance;
    private int _sumTime;
    private dravivioChallengeResultSegment[] segments;
    private string _countryCode;
    private int _challengeRank;

    /// <summary>
    /// ChallengeRank has its own field, separate from Ranking.
    /// </summary>
    public int ChallengeRank {
      get { return _challengeRank; }
      set { _challengeRank = value; }
    }

    public string CountryCode {
      get { return _countryCode; }
      set { _countryCode = value; }
    }

    /// <summary>
    /// Each entry can be paired with the segment info of the same SegmentID through
    /// GetProgressForResult.
    /// </summary>
    public dravivioChallengeResultSegment[] Segments {
      get { return segments; }
      set { segments = value; }
    }

    public int Time {
      get { return _sumTime; }
      set { _sumTime = value; }
    }

    /// <summary>
    /// Reads the stored time as milliseconds on each call: 65000 gives 1 minute 5 seconds.
    /// </summary>
    public System.TimeSpan DurationTimeSpan {
      get { return System.TimeSpan.FromMilliseconds(_sumTime); }
    }

    public int Distance {
      get { return _sumDistance; }
      set { _sumDistance = value; }
    }

    public int RankSegments {
      get { return _sumSegments; }
      set { _sumSegments = value; }
    }

    public int Ranking {
      get { return _sumRank; }
      set { _sumRank = value; }
    }

    public string AvatarURL {
      get { return _avatarURL; }
      set { _avatarURL = value; }
    }

    public dravivioUser.dravivioUserGender Gender {
      get { return _gender; }
      set { _gender = value; }
    }

    public string UserName {
      get { return _userName; }
      set { _userName = value; }
    }

    public int UserID {
      get { return _userID; }
      set { _userID = value; }
    }
  }
}
