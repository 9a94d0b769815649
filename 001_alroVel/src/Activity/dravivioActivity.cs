/*
 * Holds one recorded workout: its metadata, timeseries, laps, pauses, pedal data and statistics,
 * plus the lifecycle state that drives synchronization. The FileName setter copies into
 * Info.DetailFileName, which is how file storage later finds the detail XML. SetAndUpdateInfo
 * refreshes an info object from this activity and then attaches it. Duration comes from
 * DurationPrecise when non-zero, otherwise from the longest timeseries. The State setter clears
 * ApiProcessId on Finished, Error and NotLoaded, and ShouldSynchronizeSelf lets the base
 * synchronizer act only while importing. Min, max and average lookups go to the per-attribute
 * statistics object, which must be set first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using alroVel.Activity.Statistic;
using alroVel.Api;
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.Training;
using alroVel.User;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace alroVel.Activity
{

    public class dravivioActivity : dravivioSynchronizationIdObject
    {
        /// <summary>
        /// Threshold for IsDurationBellowMin, compared against the timeseries duration in whole
        /// seconds.
        /// </summary>
        public const int MIN_DURATION_IN_SEC = 30;
        public const string WarmUpActivityName = "Warm Up";
        public const string CoolDownActivityName = "Cool Down";

        public dravivioActivity()
        {
            // The timeseries collection starts with notifications switched off; laps are not
            // switched off here.
            this._timeseries = new dravivioCollectionNotificator<dravivioActivityTimeseries>();
            this._timeseries.IsNotifying = false;
            this._laps = new dravivioCollectionNotificator<dravivioActivityLap>();
            // Runs before the user-taking constructor assigns owner and UserId, so the initial
            // info is built from an activity still holding default values.
            this.SetAndUpdateInfo( new dravivioActivityInfo() );
        }

        /// <summary>
        /// Sets the owner field directly rather than through the Owner setter, so any later Owner
        /// assignment on this instance throws.
        /// </summary>
        public dravivioActivity( dravivioUser user ) : this()
        {
            this._owner = user;
            this.UserId = user.Id;
            // Only this constructor creates the statistics object; the parameterless path leaves
            // Statistic null until it is assigned, and GetAverageValue, GetMaxValue and
            // GetMinValue need it.
            this._statistic = new dravivioActivityStatistic( user );
        }

        public int UserId { get; set; }

        /// <summary>
        /// A positive NetRaceID marks a net race; zero or a negative value means none.
        /// </summary>
        public bool IsNetRace => this.NetRaceID > 0;

        public string ActivityName { get; set; }

        [XmlIgnore]
        public string FileName
        {
            get { return this._fileName; }
            // Keeps the attached info's DetailFileName in step, which file storage reads to locate
            // this activity's XML; with no info only the local field changes.
            set
            {
                this._fileName = value;
                if( this.Info != null )
                {
                    this.Info.DetailFileName = value;
                }
            }
        }

        public dravivioActivityFTPResult FTPResult { get; set; }

        public dravivioStatistic ActivityStatistic { get; set; }

        public bool OldFormula { get; set; }

        public bool RaceRecord { get; set; }

        public dravivioActivityType ActivityType { get; set; }

        public dravivioTrainingType TrainingType { get; set; }

        public int Rating { get; set; }

        [XmlIgnore]
        public dravivioSport Sport { get; set; }

        /// <summary>
        /// Integer mirror of the XML-ignored Sport enum, so XmlSerializer writes the sport as a
        /// number and restores the enum from it on read.
        /// </summary>
        public int SportId
        {
            get { return (int) this.Sport; }
            set { this.Sport = (dravivioSport) value; }
        }

        public int VirtualRouteId { get; set; }

        public int IntervalId { get; set; }

        public DateTime StartTime { get; set; }

        public TimeSpan DurationPrecise { get; set; }

        /// <summary>
        /// Starts as an empty list so pauses can be added without a null check.
        /// </summary>
        public List<dravivioActivityPause> Pauses { get; set; } = new List<dravivioActivityPause>();

        /// <summary>
        /// Excluded from XML: pedal packets are kept in memory and in a separate JSON file whose
        /// path the file storage manager sets.
        /// </summary>
        [XmlIgnore]
        public dravivioActivityPedalData PedalData { get; } = new dravivioActivityPedalData();

        /// <returns> DurationPrecise if it was set, TimeseriesDuration if it wasn't </returns>
        [XmlIgnore]
        public TimeSpan AnyDuration
        {
            // Example: with DurationPrecise zero and timeseries durations of 10:00 and 10:05 the
            // result is 10:05; any non-zero DurationPrecise is returned even if it is shorter.
            get
            {
                var d = this.DurationPrecise;
                if( d != TimeSpan.Zero )
                {
                    return d;
                }
                else
                {
                    return this.TimeseriesDuration();
                }
            }
        }

        private dravivioCollectionNotificator<dravivioActivityTimeseries> _timeseries;
        private dravivioCollectionNotificator<dravivioActivityLap> _laps;
        private string _fileName;
        private dravivioActivityState _state;
        /// <summary>
        /// Write-once through the Owner setter.
        /// </summary>
        private dravivioUser _owner;
        private dravivioActivityStatistic _statistic;

        public float Distance { get; set; }

        /// <summary>
        /// Name of used exercise device
        /// </summary>
        public string DeviceType { get; set; }

        public float UserWeight { get; set; }

        public float UserFtp { get; set; }

        [SuppressMessage( "Design", "CA1008:Enums should have zero value" )]
        public enum dravivioActivityType
        {
            normal = 0,
            warmUp = 1,
            coolDown = 2
        }

        public dravivioActivityState State
        {
            get { return this._state; }
            // Moving to NotLoaded is allowed only when the state is already NotLoaded; any other
            // attempt throws before the state changes.
            set
            {
                // Cannot restart completed activity
                if( value == dravivioActivityState.NotLoaded && this._state != value )
                    throw new InvalidOperationException( "Cannot restart running of activity. Once activity is finished, cannot be run again." );

                // Remove process id once activity is finished, failed or reset
                this._state = value;
                // Finished, Error and NotLoaded each drop ApiProcessId, so no server process id
                // remains after these states; other states keep it.
                if( ( value == dravivioActivityState.Finished ) || ( value == dravivioActivityState.Error ) || ( value == dravivioActivityState.NotLoaded ) )
                {
                    this.ApiProcessId = null;
                }

                // Raised after both the state and the process id are updated, so listeners see
                // consistent values.
                this.OnPropertyChanged( "State" );
            }
        }

        public int NetRaceID { get; set; }

        public string ApiProcessId { get; set; }

        public dravivioError Error { get; set; }

        [XmlIgnore]
        public dravivioUser Owner
        {
            get { return this._owner; }
            // Owner is write-once: once it is non-null, any further assignment, even of the same
            // user, throws.
            set
            {
                if( this._owner != null )
                    throw new InvalidOperationException( "cannot rewrite Owner" );

                this._owner = value;
                // UserId is taken from the owner only when it is not already positive, so an id
                // that is already set is kept.
                if( ( this._owner != null ) && ( this.UserId <= 0 ) )
                    this.UserId = this._owner.Id;
            }
        }

        public dravivioCollectionNotificator<dravivioActivityLap> Laps => this._laps;

        public dravivioActivityStatistic Statistic
        {
            get { return this._statistic; }
            set { this._statistic = value; }
        }

        public dravivioCollectionNotificator<dravivioActivityTimeseries> Timeseries => this._timeseries;

        [XmlIgnore]
        public dravivioActivityInfo Info { get; set; }

        /// <summary>
        /// Overwrites the inherited identifier directly; internal, so only this assembly can
        /// renumber an activity.
        /// </summary>
        internal void ReplaceId( int newValue )
        {
            this._id = newValue;
        }

        public void SetVirtualRouteIdSafe( int id )
        {
            // Negative ids clamp to 0: -1 becomes 0, while 7 stays 7.
            this.VirtualRouteId = id >= 0 ? id : 0;
        }

        public void SetAndUpdateInfo( dravivioActivityInfo info )
        {
            // The info is refreshed from this activity before it is attached, so the attached info
            // already reflects the current values.
            info.UpdateFromActivity( this );
            this.Info = info;
        }

        public TimeSpan TimeseriesDuration()
        {
            // An empty collection yields zero, which keeps Max from throwing on an empty sequence.
            if( this._timeseries.Count == 0 )
            {
                return TimeSpan.Zero;
            }
            // Longest duration across all timeseries, not their sum.
            return this._timeseries.Max( a => a.Duration );
        }

        public void ComputeDurationPrecise()
        {
            // An existing non-zero value is kept; only a zero DurationPrecise is filled from the
            // timeseries, and it stays zero when there are none.
            if( this.DurationPrecise != TimeSpan.Zero )
            {
                return;
            }
            this.DurationPrecise = this.TimeseriesDuration();
        }

        /// <param name="attr"> Attribute to be filtered </param>
        /// <returns> Timeseries filtered by attribute, if not found, null </returns>
        public dravivioActivityTimeseries GetTimeseries( dravivioAttribute attr )
        {
            // The first timeseries whose attribute matches wins; later ones with the same
            // attribute are ignored.
            return this._timeseries.FirstOrDefault( x => x.Attribute == attr );
        }

        public float GetAverageValue( dravivioAttribute attribute )
        {
            return this.GetStatisticForAttribute( attribute ).Average;
        }

        public float GetMaxValue( dravivioAttribute attribute )
        {
            return this.GetStatisticForAttribute( attribute ).Max;
        }

        public float GetMinValue( dravivioAttribute attribute )
        {
            return this.GetStatisticForAttribute( attribute ).Min;
        }

        /// <returns> true if timeseries duration is less than 30 s </returns>
        public bool IsDurationBellowMin()
        {
            // Uses the timeseries duration, not DurationPrecise: 29.9 s or an activity with no
            // timeseries is below the minimum, while exactly 30 s is not.
            return this.TimeseriesDuration().TotalSeconds < MIN_DURATION_IN_SEC;
        }

        public int GetLapNumber( dravivioActivityLap lap )
        {
            // Laps are numbered from 1; a lap that is not in the list yields 0.
            return this.Laps.IndexOf( lap ) + 1;
        }

        protected override void CreateSynchronizer()
        {
            // Created lazily on first need and reused afterwards.
            if( this._synchronizer == null )
                this._synchronizer = new dravivioActivitySynchronizer( this );
        }

        protected override bool ShouldSynchronizeSelf()
        {
            // Only the Import and Importing states let the base class synchronize this object
            // itself.
            return this.State == dravivioActivityState.Import || this.State == dravivioActivityState.Importing;
        }

        /// <summary>
        /// Serialized with snake_case member names; held in ActivityStatistic, sent as the import
        /// request's statisticdata parameter and stored inside the AR device info.
        /// </summary>
        [DataContract]
        public class dravivioStatistic
        {
            [DataMember( Name = "trainer_type" )]
            public int? TrainerType { get; set; }

            [DataMember( Name = "sensors" )]
            public List<dravivioActivityStatisticDevice> Sensors { get; set; }

            [DataMember( Name = "ar" )]
            public bool IsAR { get; set; }
        }

        [DataContract]
        public class dravivioActivityStatisticDevice
        {
            [DataMember( Name = "id" )]
            public string Id { get; set; }

            [DataMember( Name = "name" )]
            public string DeviceName { get; set; }

            [DataMember( Name = "attributes" )]
            public int[] Attributes { get; set; }

            [DataMember( Name = "protocol" )]
            public string Protocol { get; set; }

            [DataMember( Name = "is_trainer" )]
            public bool IsTrainer { get; set; }
        }

        /// <summary>
        /// Requires Statistic to be set, because the lookup dereferences it directly.
        /// </summary>
        private dravivioAttributeStatistic GetStatisticForAttribute( dravivioAttribute attribute )
        {
            return this._statistic.AttributesStatistics.GetStatisticForAttribute( attribute );
        }
    }
}
