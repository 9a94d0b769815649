/*
 * Plain data holder for one pass of a workout: who rode it, when, for how long, on which device,
 * and the power and load figures recorded for it. Every property is a get/set pair over a private
 * field with no checks and no change notification, so any value, including null strings, is stored
 * as given.
 */
using System;

namespace alroVel.Workout.Passage
{
    public class dravivioWorkoutPass
    {
        /// <summary>
        /// ActivityID is filled by the passes operation from the workoutid key, not from the
        /// intervalid it queried by.
        /// </summary>
        private int _activityID;
        private int _userID;
        private string _userName;
        /// <summary>
        /// Date stays DateTime.MinValue, the default, until something sets it.
        /// </summary>
        private DateTime _date;
        /// <summary>
        /// The passes operation builds this TimeSpan from a whole number of seconds.
        /// </summary>
        private TimeSpan _duration;
        private float _powerAvg;
        private float _powerMax;
        private float _powerMin;
        /// <summary>
        /// Work is held as an int here, and the passes operation reads it as an int.
        /// </summary>
        private int _work;
        /// <summary>
        /// TSS and IF are kept as the floats read from the reply; nothing here derives one from the
        /// other.
        /// </summary>
        private float _tss;
        private float _if;
        private string _deviceName;
        /// <summary>
        /// The passes operation fills CountryCode from the usercountryid key.
        /// </summary>
        private string _countryCode;
        private string _avatarURL;

        /// <summary>
        /// UserAvatarURL is backed by _avatarURL; the names differ, so search for the field name
        /// when tracing it.
        /// </summary>
        public string UserAvatarURL
        {
            get
            {
                return this._avatarURL;
            }

            set
            {
                this._avatarURL = value;
            }
        }

        public string CountryCode
        {
            get
            {
                return this._countryCode;
            }

            set
            {
                this._countryCode = value;
            }
        }

        public string DeviceName
        {
            get
            {
                return this._deviceName;
            }

            set
            {
                this._deviceName = value;
            }
        }

        /// <summary>
        /// IF is filled from the if key of each pass.
        /// </summary>
        public float IF
        {
            get
            {
                return this._if;
            }

            set
            {
                this._if = value;
            }
        }

        public float TSS
        {
            get
            {
                return this._tss;
            }

            set
            {
                this._tss = value;
            }
        }

        public int Work
        {
            get
            {
                return this._work;
            }

            set
            {
                this._work = value;
            }
        }

        public float PowerMin
        {
            get
            {
                return this._powerMin;
            }

            set
            {
                this._powerMin = value;
            }
        }

        public float PowerMax
        {
            get
            {
                return this._powerMax;
            }

            set
            {
                this._powerMax = value;
            }
        }

        public float PowerAverage
        {
            get
            {
                return this._powerAvg;
            }

            set
            {
                this._powerAvg = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return this._duration;
            }

            set
            {
                this._duration = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return this._date;
            }

            set
            {
                this._date = value;
            }
        }

        /// <summary>
        /// UserName is filled from the nickname key rather than a name field.
        /// </summary>
        public string UserName
        {
            get
            {
                return this._userName;
            }

            set
            {
                this._userName = value;
            }
        }

        public int UserID
        {
            get
            {
                return this._userID;
            }

            set
            {
                this._userID = value;
            }
        }

        public int ActivityID
        {
            get
            {
                return this._activityID;
            }

            set
            {
                this._activityID = value;
            }
        }
    }
}
