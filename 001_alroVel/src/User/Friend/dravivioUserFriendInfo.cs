/*
 * Bindable record for one friend: id, user name, country code, avatar link and career level name.
 * Each setter stores the value and raises a notification named after its property, with no
 * validation or equality check, so assigning the same value still notifies.
 */
namespace alroVel.User.Friend
{
    /// <summary>
    /// Instances are filled field by field by dravivioApiOperationGetFriendsList from the
    /// friendsinfo response.
    /// </summary>
    public class dravivioUserFriendInfo : dravivioPropertyChangeNotificator
    {
        private int _id;
        private string _userName;
        private string _countryCode;
        private string _avatarURL;
        private string _careerLevelName;

        public dravivioUserFriendInfo()
        {
        }

        public string AvatarURL
        {
            get { return _avatarURL; }
            set
            {
                _avatarURL = value;
                OnPropertyChanged("AvatarURL");
            }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set
            {
                _countryCode = value;
                OnPropertyChanged("CountryCode");
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string CareerLevelName
        {
            get
            {
                return _careerLevelName;
            }
            set
            {
                _careerLevelName = value;
                OnPropertyChanged("CareerLevelName");
            }
        }
    }

}
