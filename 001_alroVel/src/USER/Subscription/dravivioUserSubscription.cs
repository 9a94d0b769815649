using System;
using alroVel.Synchronization;

namespace alroVel.User.Subscription
{
    /// <summary>
    /// The user's subscription as the server last gave it with the profile.
    /// </summary>
    public class dravivioUserSubscription : dravivioSynchronizationObject
    {
        private dravivioUserSubscriptionType _type = dravivioUserSubscriptionType.None;
        private TimeSpan _remainingTime;
        private bool _deviceAllowed;
        private bool _isOwner;

        public dravivioUserSubscription()
        {
            Trial = new dravivioUserTrial();
        }

        public dravivioUserSubscription(dravivioUser user, string deviceId) : this()
        {
            User = user;
            DeviceId = deviceId;
        }

        public dravivioUser User { get; private set; }

        public string DeviceId { get; private set; }

        public dravivioUserTrial Trial { get; private set; }

        public dravivioUserSubscriptionType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }

        public TimeSpan RemainingTime
        {
            get { return _remainingTime; }
            set { _remainingTime = value; OnPropertyChanged("RemainingTime"); }
        }

        public bool DeviceAllowed
        {
            get { return _deviceAllowed; }
            set { _deviceAllowed = value; OnPropertyChanged("DeviceAllowed"); }
        }

        public bool IsOwner
        {
            get { return _isOwner; }
            set { _isOwner = value; OnPropertyChanged("IsOwner"); }
        }

        public bool IsValidPremium
        {
            get { return Type == dravivioUserSubscriptionType.Premium && RemainingTime > TimeSpan.Zero && DeviceAllowed; }
        }

        public void UpdateFromApi(dravivioUserSubscription downloaded)
        {
            Type = downloaded.Type;
            RemainingTime = downloaded.RemainingTime;
            DeviceAllowed = downloaded.DeviceAllowed;
            IsOwner = downloaded.IsOwner;
            Trial.Type = downloaded.Trial.Type;
            Trial.RemainingTime = downloaded.Trial.RemainingTime;
            OnPropertyChanged("IsValidPremium");
        }
    }
}
