/*
 * Plain data about one friend for a challenge. The manager's SendChallengeInvitation declines to
 * invite when IsInvited or IsSigned is already true, and it sets IsInvited after a successful
 * invite, so these flags gate repeat invitations.
 */
namespace alroVel.Challenge {
  public class dravivioChallengeFriendInfo {
    private int _userID;
    private string _userName;
    private string _avatarURL;
    private string _careerLevelName;
    private bool _invited;
    private bool _signed;

    public int UserID {
      get { return _userID; }
      set { _userID = value; }
    }

    public string UserName {
      get { return _userName; }
      set { _userName = value; }
    }

    public string AvatarURL {
      get { return _avatarURL; }
      set { _avatarURL = value; }
    }

    public string CareerLevelName {
      get { return _careerLevelName; }
      set { _careerLevelName = value; }
    }

    public bool IsInvited {
      get {
        return _invited;
      }
      set { _invited = value; }
    }

    public bool IsSigned {
      get {
        return _signed;
      }
      set { _signed = value; }
    }
  }
}
