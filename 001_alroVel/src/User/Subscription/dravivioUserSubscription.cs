using System;
using alroVel.Synchronization;

namespace alroVel.User.Subscription
{
    /// <summary>
    /// The user's subscription as the server last gave it with the profile. Until the server gives it, the subscription
    /// is offline: no type, not premium.
    /// </summary>
    public class dravivioUserSubscription : dravivioSynchronizationObject
    {
        private dravivioUserSubscriptionType _type = dravivioUserSubscriptionType.None;
        private DateTime _end;
        private bool _deviceAllowed;
        private bool _isOwner;
        private DateTime _lastVerified;
        private bool _updateFailed;

        public dravivioUserSubscription()
        {
            Trial = new dravivioUserTrial();
        }

        public dravivioUserSubscription(dravivioUser user, string deviceId) : this()
        {
            User = user;
            DeviceId = deviceId;
            // The device counts as allowed until the server says otherwise.
            _deviceAllowed = true;
            // The user's synchronization result drives IsOfflineAndUpdateApi.
            user.SynchronizationFinished += User_SynchronizationFinished;
        }

        public dravivioUser User { get; private set; }

        public string DeviceId { get; private set; }

        public dravivioUserTrial Trial { get; private set; }

        public dravivioUserSubscriptionType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }

        /// <summary>
        /// Time to the end of the subscription: it follows the end the server gave, down to zero.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get { return dravivioUserTrial.Remaining(_end); }
            // This stores an absolute end from now. Setting 10 days gives now plus 10 days, and
            // the remaining time then falls with the clock.
            set { _end = DateTime.Now + value; OnPropertyChanged("RemainingTime"); }
        }

        public int RemainingDays
        {
            get { return dravivioUserTrial.Days(RemainingTime); }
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

        /// <summary>
        /// When the server last gave the subscription (never: MinValue).
        /// </summary>
        public DateTime LastVerified
        {
            get { return _lastVerified; }
        }

        /// <summary>
        /// The subscription has not been loaded from the server.
        /// </summary>
        public bool IsOffline
        {
            get { return _lastVerified == DateTime.MinValue; }
        }

        /// <summary>
        /// Offline and the last try to load the user from the server failed.
        /// </summary>
        public bool IsOfflineAndUpdateApi
        {
            get { return IsOffline && _updateFailed; }
        }

        /// <summary>
        /// A paid subscription whose time ran out.
        /// </summary>
        public bool IsExpired
        {
            // A subscription of type None never counts as expired.
            get { return Type != dravivioUserSubscriptionType.None && RemainingTime <= TimeSpan.Zero; }
        }

        /// <summary>
        /// Expired, and nothing else makes it invalid.
        /// </summary>
        public bool IsExpiredOnly
        {
            get { return IsExpired && DeviceAllowed && !IsOffline; }
        }

        /// <summary>
        /// Loaded from the server, not expired and allowed on this device.
        /// </summary>
        public bool IsValid
        {
            get { return !IsOffline && !IsExpired && DeviceAllowed; }
        }

        public bool IsValidPremium
        {
            get { return Type == dravivioUserSubscriptionType.Premium && IsValid; }
        }

        /// <summary>
        /// Neither a valid paid subscription nor a valid trial: the free plan's limits apply.
        /// </summary>
        public bool IsFreeAccess
        {
            // A valid subscription of type None still counts as free unless the trial is valid.
            get { return !(IsValid && Type != dravivioUserSubscriptionType.None) && !Trial.IsValid; }
        }

        public void UpdateFromApi(dravivioUserSubscription downloaded)
        {
            // This is set first, so IsOffline is already false when the changes below are raised.
            _lastVerified = DateTime.Now;
            Type = downloaded.Type;
            // The server's end is copied as it is. RemainingTime is derived, so its change is
            // raised by hand below.
            _end = downloaded._end;
            DeviceAllowed = downloaded.DeviceAllowed;
            IsOwner = downloaded.IsOwner;
            Trial.Type = downloaded.Trial.Type;
            Trial.RemainingTime = downloaded.Trial.RemainingTime;
            OnPropertyChanged("RemainingTime");
            // IsValidPremium is derived, so its change is raised explicitly.
            OnPropertyChanged("IsValidPremium");
        }

        private void User_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // The event is only raised when the failure flag flips, so repeated failures raise it
            // once.
            if (_updateFailed == success)
            {
                _updateFailed = !success;
                OnPropertyChanged("IsOfflineAndUpdateApi");
            }
        }
    }
}
