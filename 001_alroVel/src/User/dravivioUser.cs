/*
 * Holds a user's profile and preferences as a synchronizable, storable object; most setters raise
 * property-changed notifications, and weight and FTP are clamped. The user owns a bike, a friends
 * list, year stats and, once assigned, a subscription; saves of the bike and the year stats make
 * the user save itself locally without synchronizing. Heart-rate and power zone settings live in
 * one collection, guarded by a lock on that collection, and get factory defaults when an entry is
 * missing or empty. SetDeviceManagerEnable builds and disposes the device manager from the bike's
 * device configuration, and every save first makes sure that configuration exists while a manager
 * is live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.Synchronization;
using alroVel.User.Bike;
using alroVel.User.Friend;
using alroVel.User.Subscription;

namespace alroVel.User
{
    public class dravivioUser : dravivioSynchronizationIdObject
    {
        public enum dravivioUserGender { Male, Female };
        public enum dravivioUserAccountAccess { PrivateAccess, PublicAccess };
        public enum dravivioUserUnitSystem { Metric, English };

        /// <summary>
        /// In seconds; SynchronizationPeriod turns 7200 into a two-hour interval.
        /// </summary>
        public const double SYNC_PERIOD_USER = 7200;

        public const string DEFAULT_BIRTHDAY = "1980-01-01";
        public const string DEFAULT_GENDER = "male";
        public const string DEFAULT_COUNTRYCODE = "us";
        public const int DEFAULT_SPORTID = 8;
        public const dravivioUserUnitSystem DEFAULT_UNIT_SYSTEM = dravivioUserUnitSystem.English;
        public const string DEFAULT_LANG_CODE = "en";
        public const int DEFAULT_HEIGHT = 180;
        public const float DEFAULT_WEIGHT = 75;
        public const int DEFAULT_MAX_HEARTRATE = 200;
        public const int DEFAULT_FTP = 200;
        /// <summary>
        /// Bounds applied by the FTP setter.
        /// </summary>
        public const int MIN_FTP = 50;
        public const int MAX_FTP = 500;

        public delegate void dravivioUserAction(dravivioUser user);

        private string _firstName;
        private string _lastName;
        private string _userName;
        private string _email;
        private Boolean _emailVerified;
        private DateTime _birthDate = new DateTime(1900, 1, 1, 0, 0, 0);
        private string _langCode;
        private dravivioUser.dravivioUserUnitSystem _unitSystem;
        private string _oAuthTokenKey;
        private string _oAuthTokenSecret;
        private int _sportID;
        private string _countryCode;
        private dravivioUserGender _gender;
        private float _weight;
        private int _height;
        private int _ftp;
        private float _maxhr;
        private string _avatarURL;
        private bool _avatarChanged;
        private bool _isLimited;
        private dravivioUserYearStats _yearStats;
        /// <summary>
        /// Starts true and is excluded from synchronization, so it is kept only locally.
        /// </summary>
        private bool _rememberMe = true;
        /// <summary>
        /// Change notifications on this collection are switched off in the constructor.
        /// </summary>
        private dravivioCollectionNotificator<dravivioUserZonesSettings> _zonesSettings = new dravivioCollectionNotificator<dravivioUserZonesSettings>();
        private dravivioBike _bike;
        private dravivioUserFriendsList _friends;
		private dravivioUserSubscription _subscription;

        private alroVel.Device.dravivioDeviceMainManager _deviceManager;
        private bool _deviceEnabled;

        private dravivioUserCareerLevel _careerLevelCurrent;
        private dravivioUserCareerLevel _careerLevelNext;


		[XmlIgnore]
		[dravivioSynchronizationMark(false)]
		public dravivioUserSubscription Subscription
		{
			get { return _subscription; }
			set
			{
				// The subscription can be set once while it is null. After that, only the same
				// reference may be assigned; any other value, null included, throws.
				if ((_subscription!=null) && (!ReferenceEquals(value, Subscription)))
					throw new System.InvalidCastException("cannot rewrite user subscription property!!!");
				_subscription = value;
			}
		}


        public dravivioUserCareerLevel CareerLevelCurrent {
            get { return _careerLevelCurrent; }
            set {
                _careerLevelCurrent = value;
                OnPropertyChanged("CareerLevelCurrent");
            }
        }

        public dravivioUserCareerLevel CareerLevelNext {
            get { return _careerLevelNext; }
            set {
                _careerLevelNext = value;
                OnPropertyChanged("CareerLevelNext");
            }
        }

        /// <summary>
        /// Has no setter, so only SetDeviceManagerEnable creates or clears the manager.
        /// </summary>
        [XmlIgnore]
        [dravivioSynchronizationMark(false)]
        public alroVel.Device.dravivioDeviceMainManager DeviceManager
        {
            get { return _deviceManager; }

        }

        [XmlElement]
        [dravivioSynchronizationMark(false)]
        public dravivioUserYearStats YearStats
        {
            get { return _yearStats; }
            // Never swaps the instance: values are copied into the existing stats object, so the
            // onSave handler hooked in the constructor stays attached. A null value is ignored.
            set { if (value == null) return; _yearStats.UpdateFromObject(value); }
        }

        public dravivioCollectionNotificator<dravivioUserZonesSettings> ZonesSettings
        {
            get { return _zonesSettings; }
        }

        [dravivioSynchronizationMark(false)]
        public dravivioBike Bike
        {
            get { return _bike; }
            set
            {
                // Returning early on the same reference stops the handler from being attached
                // twice. The old bike is detached so its saves no longer reach this user.
                if (ReferenceEquals(_bike, value)) return;
                if (_bike != null)
                {
                    _bike.onSave -= Bike_onSave;
                }
                _bike = value;
                if (_bike != null)
                {
                    _bike.onSave += Bike_onSave;
                }
            }
        }

        public void UpdateFromApi(dravivioUser downloaded)
        {
            UpdateFromObject(downloaded);
            // Downloaded zones replace the local collection only when there are any; an empty
            // download keeps the local zones.
            if (downloaded.ZonesSettings.Count > 0) _zonesSettings = downloaded.ZonesSettings;
        }

        /// <summary>
        /// The bike's device configuration must exist before the user is persisted.
        /// </summary>
        public override void Save()
        {
            EnsureBikeDeviceConfiguration();
            base.Save();
        }

        public override void SaveWithoutSynchronization()
        {
            EnsureBikeDeviceConfiguration();
            base.SaveWithoutSynchronization();
        }

        public dravivioUserFriendsList Friends
        {
            get { return _friends; }
        }

        public dravivioUser()
        {
            // Assigned through the property so that Bike_onSave is hooked up.
            Bike = new dravivioBike();
            _friends = new dravivioUserFriendsList(this);
            _yearStats = new dravivioUserYearStats(this);
            _zonesSettings.IsNotifying = false;
            _yearStats.onSave += _yearStats_onSave;
        }

        /// <summary>
        /// A bike save writes the user locally but does not start a synchronization.
        /// </summary>
        void Bike_onSave(dravivioIStorable storageObject)
        {
            SaveWithoutSynchronization();
        }

        void _yearStats_onSave(dravivioIStorable storageObject)
        {
            SaveWithoutSynchronization();
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioUserSynchronizer(this);
        }

        /// <summary>
        /// Does nothing when the state is unchanged. Disabling disposes the current manager and
        /// clears it. Enabling also disposes any leftover manager, then makes sure the bike has a
        /// device configuration and builds a new manager from it. Next it gives the manager
        /// settings built from this user and the bike, marks it initialized and ensures the bike's
        /// gears, in that order.
        /// </summary>
        public void SetDeviceManagerEnable(bool enable)
        {
            if (_deviceEnabled == enable) return;
            _deviceEnabled = enable;
            if (!enable)
            {
                if (_deviceManager != null)
                {
                    _deviceManager.Dispose();
                    _deviceManager = null;
                }
            }
            else
            {
                if (_deviceManager != null)
                {
                    _deviceManager.Dispose();
                    _deviceManager = null;
                }
                Bike.EnsureDeviceConfiguration();
                _deviceManager = new dravivioDeviceMainManager(Bike.DeviceConfiguration);
                _deviceManager.Settings = new alroVel.Device.dravivioDeviceUserDefinedEnvironment(this, Bike);
                _deviceManager.Initialized = true;
                Bike.EnsureGears();
            }

        }

        public String FirstName
        {
            get { return _firstName; }
            // FullName is derived from both name parts, so it is notified here and in the LastName
            // setter too.
            set { _firstName = value; OnPropertyChanged("FirstName"); OnPropertyChanged("FullName"); }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; OnPropertyChanged("Email"); }
        }

        public Boolean EmailVerified
        {
            get { return _emailVerified; }
            set { _emailVerified = value; OnPropertyChanged("EmailVerified"); }
        }

        [dravivioSynchronizationMark(false)]
        public string OAuthTokenKey
        {
            get { return _oAuthTokenKey; }
            set { _oAuthTokenKey = value; OnPropertyChanged("OAuthTokenKey"); }
        }

        [dravivioSynchronizationMark(false)]
        public string OAuthTokenSecret
        {
            get { return _oAuthTokenSecret; }
            set { _oAuthTokenSecret = value; OnPropertyChanged("OAuthTokenSecret"); }
        }

        public String LastName
        {
            get { return _lastName; }
            set { _lastName = value; OnPropertyChanged("LastName"); OnPropertyChanged("FullName"); }
        }

        public dravivioUserGender Gender
        {
            get { return _gender; }
            set { _gender = value; OnPropertyChanged("Gender"); }
        }

        public String CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; OnPropertyChanged("CountryCode"); }
        }

        public String LanguageCode
        {
            get { return _langCode; }
            set { _langCode = value; OnPropertyChanged("LanguageCode"); }
        }


        public dravivioUserUnitSystem UnitSystem
        {
            get { return _unitSystem; }
            set { _unitSystem = value; OnPropertyChanged("UnitSystem"); }
        }

        public int PreferedSportID
        {
            get { return _sportID; }
            set { _sportID = value; OnPropertyChanged("PreferedSportID"); }
        }

        [XmlIgnore]
        public string FullName
        {
            get { return String.Format("{0} {1}", FirstName, LastName); }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged("UserName"); }
        }

        public float Weight
        {
            get { return _weight; }
            // Rounds to one decimal and then clamps to 20–150: 72.46 becomes 72.5, 162.37 becomes
            // 150 and 12.0 becomes 20.
            set { _weight = (float)Math.Round(value, 1); _weight = Math.Max(20, Math.Min(150, _weight)); OnPropertyChanged("Weight"); }
        }

        public DateTime BirthDate
        {
            get { return _birthDate; }
            set { _birthDate = value; OnPropertyChanged("BirthDate"); }
        }

        public string AvatarURL
        {
            get { return _avatarURL; }
            set { _avatarURL = value; OnPropertyChanged("AvatarURL"); }
        }

        public bool AvatarChanged
        {
            get { return _avatarChanged; }
            set { _avatarChanged = value; OnPropertyChanged("AvatarChanged"); }
        }

        public float MaxHR
        {
            get { return _maxhr; }
            set { _maxhr = value; OnPropertyChanged("MaxHR"); }
        }

        public int FTP
        {
            get { return _ftp; }
            // Clamps to MIN_FTP..MAX_FTP: 30 becomes 50 and 620 becomes 500.
            set { _ftp = Math.Max(MIN_FTP, Math.Min(MAX_FTP, value)); OnPropertyChanged("FTP"); }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; OnPropertyChanged("Height"); }
        }

        public bool IsLimited
        {
            get
            {
                return _isLimited;
            }
            set
            {
                // Notifies only on an actual change.
                if (_isLimited == value) return;
                _isLimited = value;
                OnPropertyChanged("IsLimited");
            }
        }

        [dravivioSynchronizationMark(false)]
		public bool RememberMe
		{
			get { return _rememberMe; }
			set { _rememberMe = value; }
		}

        public override TimeSpan SynchronizationPeriod
        {
            get { return TimeSpan.FromSeconds(SYNC_PERIOD_USER); }
        }

        [XmlIgnore]
        public override dravivioISynchronizable[] SubSyncObjects
        {
            get
            {
                return new dravivioISynchronizable[]
                           {
                               YearStats,
                               _friends,
							   _subscription
                           };
            }
        }

        public dravivioUserZonesSettings GetHeartRateZones()
        {
            return GetZonesSettingsByType(dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate);
        }

        public dravivioUserZonesSettings GetPowerZones()
        {
            return GetZonesSettingsByType(dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power);
        }

        /// <summary>
        /// Returns the first entry of the given type if it has at least one zone. Otherwise that
        /// entry is removed and a factory default is added and returned. Any type other than Power
        /// gets heart-rate defaults. Runs under the collection lock.
        /// </summary>
        public dravivioUserZonesSettings GetZonesSettingsByType(dravivioUserZonesSettings.dravivioUserZonesSettingsType type)
        {
            lock (_zonesSettings)
            {
                var zoneSettings = _zonesSettings.FirstOrDefault(s => s.Type == type);
                if (zoneSettings != null && zoneSettings.Zones.Count > 0) return zoneSettings;
                // An entry that exists but has zero zones is dropped here, so it is not left
                // beside the new default.
                _zonesSettings.Remove(zoneSettings);
                if (type == dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power)
                {
                    zoneSettings = dravivioUserFactory.CreateDefaultPowerZones();
                }
                else
                {
                    zoneSettings = dravivioUserFactory.CreateDefaultHeartRateZones();
                }
                _zonesSettings.Add(zoneSettings);
                return zoneSettings;
            }
        }

        /// <summary>
        /// Called only for its side effect: after it runs, both the heart-rate and the power
        /// settings have usable zones.
        /// </summary>
        public void CheckZonesSettings()
        {
            GetHeartRateZones();
            GetPowerZones();
        }

        /// <summary>
        /// A null or empty list logs an error and changes nothing. Otherwise the first entry of the
        /// type is updated, and it is created first if it is missing.
        /// </summary>
        public void SetZones(dravivioUserZonesSettings.dravivioUserZonesSettingsType type, IList<dravivioUserZone> downloadedZones)
        {
            if (downloadedZones == null || downloadedZones.Count <= 0) { dravivioLogger.GetLogger(this).Error("Setting empty zones, type: " + type); return; }
            lock (_zonesSettings)
            {
                var zoneSettings = _zonesSettings.FirstOrDefault(s => s.Type == type);
                if (zoneSettings == null)
                {
                    zoneSettings = new dravivioUserZonesSettings(type);
                    _zonesSettings.Add(zoneSettings);
                }
                zoneSettings.UpdateZones(downloadedZones);
            }
        }


        /// <summary>
        /// For each of HeartRate and Power, keeps only the last entry of that type. For example,
        /// with three HeartRate entries the count is 3, and the first two are taken and removed. If
        /// anything was removed, the user is saved locally once and the cleanup is logged.
        /// </summary>
        [OldCode("6.1.2")]
        internal void RemoveSurplusZoneSettings()
        {
            bool saveAfterUpdate = false;
            dravivioUserZonesSettings.dravivioUserZonesSettingsType[] types = new dravivioUserZonesSettings.dravivioUserZonesSettingsType[] { dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate, dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power };
            for (int i = 0; i<types.Length; ++i)
            {
                var type = types[i];
                {
                    int count = _zonesSettings.Count(s => s.Type == type);
                    if (count>1)
                    {
                        // ToList fixes the set to remove before RemoveAll runs, so the Where query
                        // is not re-run against a collection that is changing.
                        var toRemove = _zonesSettings.Where(s => s.Type == type).Take(count-1).ToList();
                        _zonesSettings.RemoveAll(s => toRemove.Contains(s));
                        saveAfterUpdate = true;
                    }
                }
            }
            if (saveAfterUpdate)
            {
                SaveWithoutSynchronization();
                dravivioLogger.GetLogger(this).Error("Removed surplus zone settings");
            }
        }

        /// <summary>
        /// Acts only when a device manager is live and the bike has no device configuration. It
        /// then creates the configuration and fills it from the manager.
        /// </summary>
        private void EnsureBikeDeviceConfiguration()
        {
            if (_deviceManager != null && Bike.DeviceConfiguration == null)
            {
                dravivioLogger.GetLogger(this).Error("Need to create DeviceConfiguration");
                Bike.EnsureDeviceConfiguration();
                Bike.DeviceConfiguration.Update(_deviceManager);
            }
        }
    }
}
