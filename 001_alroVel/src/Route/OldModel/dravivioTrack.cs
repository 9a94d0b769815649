/*
 * Describes one old-model recorded track as XmlSerializer reads it from and writes it to
 * track.xml: metadata, the altitude, interesting and video point lists, and the video file name.
 * Runtime-only state is marked XmlIgnore and must be set after loading: the track folder, an edit
 * video path, the streaming permission and network info. Dir is the root for every derived path.
 * It is joined to the fixed subfolder constants by plain concatenation, so the setter makes it end
 * with a separator.
 */
namespace alroVel.Route.OldModel
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Serialization;

	public class Track
	{
		/// <summary>
		/// maximal slope that is allowed as default
		/// </summary>
		public const double MAXIMUM_ALLOWED_SLOPE = 25.0;
		/// <summary>
		/// Each subfolder name ends in a backslash so that a file name can be appended directly.
		/// </summary>
		public const string VIDEO_DIR = @"Video\";
		public const string IMAGE_DIR = @"Images\";
		public const string SOUND_DIR = @"Sounds\";
		public const string TRACK_FILE = "track.xml";
		public const int TRACK_VIDEO_SYNC_SPEED_LIMIT = 100; // km/h

		/// <summary>
		/// Defaults to the time the object is created; a Date element in the loaded XML replaces
		/// it.
		/// </summary>
		private DateTime date = DateTime.Now;
		private bool videoStreamAllowed = true;
		[XmlIgnore]
		public bool VideoStreamAllowed
		{
			get { return videoStreamAllowed; }
			set { videoStreamAllowed = value; }
		}

		private int verze = 1;
		/// <summary>
		/// A negative gid marks a track that exists only locally; IsLocalNew and EditorRouteManager
		/// both test gid &lt; 0.
		/// </summary>
		private int gid = -1;
		private int userOwnerGID = -1;
		/// <summary>
		/// -1 means no phase; PhaseIDSpecified maps this onto the serializer's Specified
		/// convention.
		/// </summary>
		private int phaseID = -1;
		private List<AltitudePoint> altitudePoints;
		private string name;
		private string description;
		private string location;
		private TrackAction action;
		private TrackDifficulty difficulty;
		private string video;
		private string dir;
		private bool stream;
		private bool eTrack;
		private TrackMode mode;
		private TrackNetInfo netInfo;
		private List<InterestingPoint> interestingPoints;
		private List<VideoPoint> videoPoints;
		private int countryCode;
		private string kraj;
		private string mesto;
		private string checkHash;
		[XmlElement]
		public string CheckValue
		{
			get { return checkHash; }
			set { checkHash = value; }
		}
		private long origVideoSize;

		/// <summary>
		/// The lists are created here and exposed only through getters; XmlSerializer fills such
		/// get-only lists in place when loading.
		/// </summary>
		public Track()
		{
			altitudePoints = new List<AltitudePoint>();
			interestingPoints = new List<InterestingPoint>();
			videoPoints = new List<VideoPoint>();
		}

		public override string ToString()
		{
			return Name;
		}

		private string editVideoPath;
		[XmlIgnore]
		public string VideoEditFile {
			get { return editVideoPath; }
			set { editVideoPath = value;}
		}

		[XmlElement(IsNullable = true)]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if (name == value)
					return;
				name = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				if (description == value)
					return;
				description = value;
			}
		}

		[XmlElement]
		public DateTime Date
		{
			get
			{
				return date;
			}
			set
			{
				if (date == value)
					return;
				date = value;
			}
		}
		[XmlElement]
		public string Location
		{
			get
			{
				return location;
			}
			set
			{
				if (location == value)
					return;
				location = value;
			}
		}

		[XmlElement]
		public TrackAction Action
		{
			get
			{
				return action;
			}
			set
			{
				if (action == value)
					return;
				action = value;
			}
		}

		[XmlElement]
		public TrackDifficulty Difficulty
		{
			get
			{
				return difficulty;
			}
			set
			{
				if (difficulty == value)
					return;
				difficulty = value;
			}
		}

		[XmlElement]
		public string Video
		{
			get
			{
				// Stream-only tracks hide their video name unless streaming is allowed. In that
				// case VideoPath yields only VideoDir.
				if (stream && !videoStreamAllowed)
					return null;
				return video;
			}
			set
			{
				video = value;
			}
		}

		[XmlElement]
		public int CountryCode
		{
			get
			{
				return countryCode;
			}
			set
			{
				if (countryCode == value)
					return;
				countryCode = value;
			}
		}

		[XmlElement]
		public string Kraj
		{
			get
			{
				return kraj;
			}
			set
			{
				if (kraj == value)
					return;
				kraj = value;
			}
		}

		[XmlElement]
		public string Mesto
		{
			get
			{
				return mesto;
			}
			set
			{
				if (mesto == value)
					return;
				mesto = value;
			}
		}

		[XmlElement]
		public int GID
		{
			get
			{
				return gid;
			}
			set
			{
				if (gid == value)
					return;
				gid = value;
			}
		}

		[XmlIgnore]
		public bool IsLocalNew
		{
			get { return gid < 0; }
		}

		[XmlElement]
		public int UserOwnerGID
		{
			get
			{
				return userOwnerGID;
			}
			set
			{
				if (userOwnerGID == value)
					return;
				userOwnerGID = value;
			}
		}

		[XmlElement]
		public int PhaseID
		{
			get
			{
				return phaseID;
			}
			set
			{
				phaseID = value;
			}
		}

		[XmlElement]
		public long OriginalVideoSize
		{
			get
			{
				return origVideoSize;
			}
			set
			{
				origVideoSize = value;
			}
		}

		[XmlElement]
		public bool ErgoTrack
		{
			get
			{
				return eTrack;
			}
			set
			{
				eTrack = value;
			}
		}

		[XmlIgnore]
		public bool PhaseIDSpecified
		{
			get
			{
				return phaseID >= 0;
			}
			set
			{
				// The serializer writes PhaseID only when this is true. Setting it true on an
				// unset phase turns -1 into 0, and setting it false resets the phase to -1.
				if (!value)
					phaseID = -1;
				else
				{
					if (phaseID < 0) phaseID = 0;
				}
			}
		}

		[XmlElement]
		public TrackMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
			}
		}

		[XmlElement]
		public int Verze
		{
			get
			{
				return verze;
			}
			set
			{
				verze = value;
			}
		}


		[XmlElement]
		public bool StreamOnly
		{
			get
			{
				return stream;
			}
			set
			{
				stream = value;
			}
		}

		[XmlIgnore]
		public long VideoSize
		{
			get
			{
				// Returns -1 when no video is named or the file at VideoPath is missing; otherwise
				// returns the file length in bytes.
				if (string.IsNullOrEmpty(video))
					return -1;
				if (!System.IO.File.Exists(VideoPath))
					return -1;
				var inf = new System.IO.FileInfo(VideoPath);
				return inf.Length;
			}
		}

		[XmlArray()]
		public List<AltitudePoint> AltitudePoints
		{
			get
			{
				return altitudePoints;
			}
		}

		[XmlArray()]
		public List<InterestingPoint> InterestingPoints
		{
			get
			{
				return interestingPoints;
			}
		}

		[XmlArray()]
		public List<VideoPoint> VideoPoints
		{
			get
			{
				return videoPoints;
			}
		}

		[XmlIgnore]
		public string VideoPath
		{
			get
			{
				// An edit file, when set, takes precedence. Otherwise, with Dir Routes\A\ and
				// Video ride.mp4, the path is Routes\A\Video\ride.mp4. A null Dir leaves just the
				// file name.
				if (string.IsNullOrEmpty(editVideoPath))
					return VideoDir + Video;
				return editVideoPath;
			} // do not create directory - directory probably will not exist (because video is on server only)
		}

		[XmlIgnore]
		public string VideoSnapShotPath
		{
			get { return VideoDir + "snapshot.jpg"; } // do not create directory - directory probably will not exist (because video is on server only)
		}

		[XmlIgnore]
		public string Dir
		{
			get
			{
				return dir;
			}
			set
			{
				// Appends the separator when it is missing, so Routes\A becomes Routes\A\. A null
				// value is stored as is and makes the derived folder properties return null.
				if (value != null)
					if (!value.EndsWith("" + System.IO.Path.DirectorySeparatorChar))
						value = value + System.IO.Path.DirectorySeparatorChar;
				dir = value;
			}
		}

		[XmlIgnore]
		public string VideoDir
		{
			get
			{
				if (dir == null)
					return null;
				var videoPath = dir + VIDEO_DIR;
				return videoPath;
			}
		}

		[XmlIgnore]
		public string ImagesDir
		{
			get
			{
				if (dir == null)
					return null;
				var imgPath = dir + IMAGE_DIR;
				return imgPath;
			}
		}

		[XmlIgnore]
		public string SoundsDir
		{
			get
			{
				if (dir == null)
					return null;
				var soundPath = dir + SOUND_DIR;
				return soundPath;
			}
		}

		[XmlIgnore]
		public string TrackFilePath
		{
			get
			{
				if (dir == null)
					return null;
				return dir + TRACK_FILE;
			}
		}

		[XmlIgnore]
		public TrackNetInfo NetInfo { get { return netInfo; } set { netInfo = value; } }
	}
}
