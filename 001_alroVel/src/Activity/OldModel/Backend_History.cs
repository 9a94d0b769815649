/*
 * Converts an in-memory activity into a flat training record that XmlSerializer can write, and
 * writes it out. fromDravivioActivity copies the scalar fields and maps the source training and
 * activity types onto the record's own enums. It also fills the sample, pause and section lists.
 * ToXmlStream then refreshes each sample's indexes and serializes the whole record.
 * TrackRecordSplit and TrainingRecordPause are small value holders written as attributes or child
 * elements, and TrainingFtpResult carries the outcome of an FTP test when there is one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using alroVel.Training;

namespace alroVel.Activity.OldModel
{
    /// <summary>
    /// Outcome of an FTP test. fromDravivioActivity fills it only for FTP-test activities whose
    /// source result is non-null.
    /// </summary>
    public class TrainingFtpResult
    {
        public bool success { get; set; }

        public float newvalue { get; set; }
    }

	/// <summary>
	/// Serialized under the element name Pause inside the TrainingPauses array. Both values are
	/// copied unchanged from the activity pause, so they keep its units.
	/// </summary>
	[XmlType("Pause")]
	public class TrainingRecordPause
	{
		public double Start { get; set; }
		public double Duration { get; set; }

		public static TrainingRecordPause FromActivityPause(dravivioActivityPause apause)
		{
			return new TrainingRecordPause {Start = apause.Start, Duration = apause.Duration};
		}
	}

    /// <summary>
    /// A distance and time pair written as the attributes dist and time. Time is a TimeSpan view
    /// over the same seconds field and is excluded from XML, so the value is stored only once.
    /// </summary>
    public class TrackRecordSplit
    {
        private double time;
        private double dist;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild splits when it reads them.
        /// </summary>
        public TrackRecordSplit()
        {
        }

        /// <summary>
        /// Takes distance first, then time.
        /// </summary>
        public TrackRecordSplit(double dst, double tm)
        {
            time = tm;
            dist = dst;
        }

        [XmlAttribute("time")]
        public double TimeInSeconds
        {
            get { return time; }
            set { time = value; }
        }

        [XmlIgnore]
        public TimeSpan Time
        {
            get { return TimeSpan.FromSeconds(time); }
            // Keeps fractional seconds, so 1.5 s stays 1.5.
            set { time = value.TotalSeconds; }
        }

        [XmlAttribute("dist")]
        public double Distance
        {
            get { return dist; }
            set { dist = value; }
        }
    }

    public class TrainingRecord
	{
		/// <summary>
		/// A new record's base type defaults to freeride, the first member. fromDravivioActivity
		/// keeps that default for any training type its switch does not list.
		/// </summary>
		public enum TrainingRecordActivityBaseType
		{
			freeride, route, workout, ftptest, onlinerace, outdoor
		};
		 
		/// <summary>
		/// warmup is the first member and therefore the default. It stays in place when the source
		/// activity type is not one of the three mapped cases.
		/// </summary>
		public enum TrainingRecordActivityType
		{
			warmup, cooldown, normal
		};
		 
		private int nRecordID;
		private string userNick;
		private int trackID;
		private int workoutID;
		private bool trackRec;
		private int trackRate;
		private int energy;
		private int workKJ;
		
		private string deviceName;
		private double dist;
		private double ascent;
		private double descent;
		private DateTime start = DateTime.MinValue;
		private string name;
		private bool passage;
		private int timeZone;
		private int fitnessID;
		private dravivioSport sport = dravivioSport.Unknown;

		private TrainingRecordActivityType activityType;
		private TrainingFtpResult ftpresult;
		private TrainingRecordActivityBaseType activityBaseType;
        private TimeSpan raceTime = TimeSpan.Zero;
        private TimeSpan raceTimeUnOffical = TimeSpan.Zero;
        /// <summary>
        /// -1 marks no online race. fromDravivioActivity overwrites it with the activity's
        /// NetRaceID.
        /// </summary>
        private int raceID = -1;
        /// <summary>
        /// -1 means not set, and CalculationVersion reports it as 0. Only race records set it
        /// explicitly.
        /// </summary>
        private int calculationVersion =-1;

        /// <summary>
        /// The four lists are created up front and exposed through getter-only properties.
        /// XmlSerializer fills such collections by adding to the existing instance, so they must
        /// not be null.
        /// </summary>
        private List<TrackRecordSplit> splitTimes = new List<TrackRecordSplit>(); 

        private List<TrainingRecordSection> sections = new List<TrainingRecordSection>();
		protected List<TrainingRecordSample> manager = new List<TrainingRecordSample>();
		private List<TrainingRecordPause> pauses = new List<TrainingRecordPause>();

		/// <summary>
		/// Works out the machine's UTC offset in whole hours. The current UTC clock reading is
		/// relabelled as local time without any conversion, and subtracting it from DateTime.Now
		/// leaves the offset. For example, UTC 10:00 against local 12:00 gives 2. A half-hour
		/// offset is rounded by Math.Round.
		/// </summary>
		public TrainingRecord()
		{
			// find timezone
			DateTime nowUTC = DateTime.UtcNow;
			DateTime localNow = new DateTime(nowUTC.Year, nowUTC.Month, nowUTC.Day, nowUTC.Hour, nowUTC.Minute, nowUTC.Second, nowUTC.Millisecond, DateTimeKind.Local);

			timeZone = (int)Math.Round(DateTime.Now.Subtract(localNow).TotalHours);
		}

	    public TrainingFtpResult FTPTestResult
	    {
	        get { return ftpresult; }
	        set { ftpresult = value; }
	    }

        [XmlElement]
        public int RecordID
        {
            get { return nRecordID; }
            set { nRecordID = value; }
        }

        public TrainingRecordActivityBaseType ActivityBaseType
        {
            get { return activityBaseType; }
            set { activityBaseType = value; }
        }

        public TrainingRecordActivityType ActivityType
        {
            get { return activityType; }
            set { activityType = value; }
        }

        [XmlElement]
        public int FitnessID
        {
            get { return fitnessID; } 
            set { fitnessID = value; }
        }

        [XmlElement("trainingName")]
        public string TrainingName
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement("CalcVersion")]
        public int CalculationVersion
        {
            get { return Math.Max(calculationVersion, 0); }
            set { calculationVersion = value; }
        }

        [XmlElement]
        public int WorkKJ
        {
            get { return workKJ; }
            set { workKJ = value; }
        }

        [XmlElement]
        public int NetRaceID
        {
            get { return raceID; }
            set { raceID = value; }
        }

        [XmlElement]
        public int TimeZone   
        { 
            get { return timeZone; } 
            set { timeZone = value; }
        }

        [XmlIgnore]
        public dravivioSport Sport
        {
            get { return sport; }
            set { sport = value; }
        }

        /// <summary>
        /// Sport is ignored by XML and travels as this integer instead. Reading casts any integer
        /// back to dravivioSport, even one that has no named member.
        /// </summary>
        [XmlElement]
        public int SportID
        {
            get { return (int)sport; }
            set { sport = (dravivioSport)value; }
        }

        [XmlElement("passage")]        
		public bool TrackPassage
		{
			get { return passage; }
			set { passage = value; }
		}

        [XmlElement("ascent")]
		public double RecordAscent
		{
			get { return ascent; }
			set { ascent = value; }
		}

        [XmlElement("descent")]
		public double RecordDecent
		{
			get { return descent; }
			set { descent = value; }
		}

        [XmlElement("device")]
		public string DeviceName
		{
			get { return deviceName; }
			set { deviceName = value; }
		}

        /// <summary>
        /// Stored as a TimeSpan and written as total seconds. Only race records set it, so other
        /// records write 0.
        /// </summary>
        [XmlElement("racetime")]        
		public double RaceTimeInSeconds
		{
			get { return raceTime.TotalSeconds; }
			set { raceTime = TimeSpan.FromSeconds(value); }
		}

        [XmlElement("kj")]
		public int Energy
		{
			get { return energy; }
			set { energy = value; }
		}

        [XmlElement("trackrate")]
        public int TrackRating
		{
			get { return trackRate; }
			set
	        {
                // A value outside 1 to 5 is silently ignored and the previous rating stays.
                // Setting 6 after 4 leaves 4, and an unrated record keeps 0.
                if(value <1 || value > 5) return;               
	            trackRate = value;
	        }
		}

        [XmlElement("trackrec")]
        public bool TrackRecord
		{
			get { return trackRec; }
			set { trackRec = value; }
		}

        [XmlElement("track")]
        public int TrackID
		{
			get { return trackID; }
			set { trackID = value; }
		}

        [XmlElement("workoutid")]
        public int WorkoutID  
		{
			get { return workoutID; }
			set { workoutID = value; }
		}

        [XmlElement("user")]
		public string UserNick
		{
			get { return userNick; }
			set { userNick = value; }
		}

        [XmlElement("start")]
        public DateTime RecordStart
		{
			get { return start; }
			// Drops the milliseconds and relabels the value as local time without converting it.
			// For example, 10:15:30.750 UTC is stored as 10:15:30 local.
			set { start = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, DateTimeKind.Local); }
		}

        [XmlElement("dist")]
        public double RecordDistance
		{
			get { return dist; }
			set { dist = value; }
		}

        [XmlArray("samples")]
		public List<TrainingRecordSample> Samples
		{
			get { return manager; }
		}

		[XmlArray("TrainingPauses")]
		public List<TrainingRecordPause> TrainingPauses
		{
			get { return pauses; }
		}

		[XmlArray]
		public List<TrackRecordSplit> Splits
		{
			get { return splitTimes; }
		}

		[XmlArray]
		public List<TrainingRecordSection> Sections
		{
			get { return sections; }
		}

		/// <summary>
		/// Writes the record indented and without an XML declaration. The writer is disposed at the
		/// end, but XmlWriterSettings.CloseOutput defaults to false, so the caller's stream stays
		/// open.
		/// </summary>
		public void ToXmlStream(Stream stream)
		{
			var settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			settings.Indent = true;

			using(XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				// Runs before Serialize so that each sample's indexes are current in the written
				// output.
				foreach (var sample in manager)
					sample.UpdateIndexes();
				
				XmlSerializer serializer = new XmlSerializer(typeof(TrainingRecord));
				serializer.Serialize(writer, this);
			}
		}
        
        /// <summary>
        /// Returns null for a null activity. Otherwise it builds a new record, whose TimeZone comes
        /// from the constructor rather than from the activity.
        /// </summary>
        public static TrainingRecord fromDravivioActivity(dravivioActivity activity)
        {
            if (activity == null)
                return null;

            TrainingRecord record = new TrainingRecord();
			record.UserNick = activity.Owner.UserName;
			record.Sport = activity.Sport;
            record.RecordStart = activity.StartTime;
            record.RecordDistance = activity.Distance;
            record.DeviceName = activity.DeviceType;
            // A route counts as passed whenever a positive virtual route id is present.
            record.TrackPassage = activity.VirtualRouteId > 0;
            record.TrackID = activity.VirtualRouteId;
            record.TrainingName = activity.ActivityName;
            record.WorkoutID = activity.IntervalId;
            // Statistic.Work is in kJ and is rounded to the nearest integer, so 720.6 becomes 721.
            record.WorkKJ = (int)Math.Round(activity.Statistic.Work);
			record.NetRaceID = activity.NetRaceID;

            switch (activity.TrainingType)
            {
				case dravivioTrainingType.FreeRide:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.freeride;
                    break;

				case dravivioTrainingType.FTPTest:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.ftptest;
					// The result object is created only when the activity has one, so
					// FTPTestResult stays null otherwise.
					if (activity.FTPResult != null)
					{
						record.FTPTestResult = new TrainingFtpResult
						{
	                        success = activity.FTPResult.Success, 
	                        newvalue = activity.FTPResult.NewValue
						};
					}
					break;

				case dravivioTrainingType.OnlineRace:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.onlinerace;
                    break;

				case dravivioTrainingType.Route:
					// A route ridden within an online race, meaning a positive NetRaceID, is
					// recorded as onlinerace. Any other route is recorded as route.
					if (activity.NetRaceID > 0)
					    record.ActivityBaseType = TrainingRecordActivityBaseType.onlinerace;
					else
                        record.ActivityBaseType = TrainingRecordActivityBaseType.route;
                    break;

				case dravivioTrainingType.Workout:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.workout;
                    break;

				case dravivioTrainingType.Outdoor:
					record.ActivityBaseType = TrainingRecordActivityBaseType.outdoor;
					break;
            }

            // A race record stores its precise duration as the race time and flags the formula
            // used: 0 for the old formula, 1 otherwise. Other records keep -1, which reads back as
            // 0.
            if (activity.RaceRecord)
            {
                record.RaceTimeInSeconds = activity.DurationPrecise.TotalSeconds;
                record.CalculationVersion = activity.OldFormula ? 0 : 1;
            }

            // Each lap becomes a section with the same name, distance range and time range.
            foreach (dravivioActivityLap lap in activity.Laps)
                record.Sections.Add(new TrainingRecordSection
                {
                    Name = lap.Name,
                    DistanceEnd = lap.EndDistance,
                    DistanceStart = lap.StartDistance,
                    End = lap.EndTime,
                    Start = lap.StartTime
                });

            // A null timeseries or pause collection is skipped and leaves its list empty. Each
            // timeseries becomes one sample.
            if (activity.Timeseries != null)
                record.Samples.AddRange(activity.Timeseries.Select(ts => TrainingRecordSample.fromDravivioActivityTimeseries(ts)));

            if (activity.Pauses != null)
				record.TrainingPauses.AddRange(activity.Pauses.Select(TrainingRecordPause.FromActivityPause));

            // Assigns the field directly. An activity type not listed here leaves warmup, the enum
            // default.
            switch (activity.ActivityType)
            {
                case dravivioActivity.dravivioActivityType.normal:
                    record.activityType = TrainingRecordActivityType.normal;
                    break;

                case dravivioActivity.dravivioActivityType.coolDown:
                    record.activityType = TrainingRecordActivityType.cooldown;
                    break;

                case dravivioActivity.dravivioActivityType.warmUp:
                    record.activityType = TrainingRecordActivityType.warmup;
                    break;  
            }

            return record;
        }
    }
}
