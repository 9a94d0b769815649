using System.Xml.Serialization;
namespace alroVel.Route.OldModel
{
	/// <summary>
	/// A named point along the track with optional picture, sound and video file names. Every
	/// public setter except the two edit paths raises a change notification.
	/// </summary>
	public sealed class InterestingPoint : TrackPoint, System.ICloneable
	{
		/// <summary>
		/// 10 * 1024 * 1024 bytes.
		/// </summary>
		public const int MAX_IMAGES_SIZE = 10485760;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				CallChange();
			}
		}

		/// <summary>
		/// Path to edit file (i.e. when picture is changing it is not changed in original place; it is edited at this location)
		/// </summary>
		[XmlElement]
		public string EditPath
		{
			// Changing the edit path raises no change notification.
			get { return editPath; }
			set { editPath = value; }
		}
		/// <summary>
		/// Path to edit file (i.e. when sound is changing it is not changed in original place; it is edited at this location)
		/// </summary>
		[XmlElement]
		public string EditSoundPath
		{
			get { return editSoundPath; }
			set { editSoundPath = value; }
		}

		/// <summary>
		/// Held only at run time and never written to the track file.
		/// </summary>
		[XmlIgnore]
		public System.Drawing.Image LoadedImage
		{
			get
			{
				return imageLoaded;
			}
			set
			{
				imageLoaded = value;
				CallChange();
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
				CallChange();
			}
		}

		/// <summary>
		/// True if point ist in "meantime" (title not shown until this point pass)
		/// </summary>
		[XmlAttribute]
		public bool IsMeantime
		{
			get
			{
				return isMeantime;
			}
			set
			{
				isMeantime = value;
				CallChange();
			}
		}

		/// <summary>
		/// soubor obrazku attachovaneho k bodu
		/// </summary>
		public string Image
		{
			get
			{
				return image;
			}
			set
			{
				image = value;
				CallChange();
			}
		}

		public string Sound
		{
			get
			{
				return sound;
			}
			set
			{
				sound = value;
				CallChange();
			}
		}

		public string Video
		{
			get
			{
				return video;
			}
			set
			{
				video = value;
				CallChange();
			}
		}

		public InterestingPoint()
		{
		}

		/// <summary>
		/// The constructors assign fields directly, so building a point raises no change
		/// notification.
		/// </summary>
		public InterestingPoint(double distance, string name, bool isMeantime) : this(distance, name)
		{
			this.isMeantime = isMeantime;
		}

		public InterestingPoint(double distance, string name) : this(distance)
		{
			this.name = name;
		}

		public InterestingPoint(double distance) : base(distance)
		{
		}

		/// <summary>
		/// Fields are assigned directly, so building the copy raises no notification. LoadedImage
		/// and both edit paths are left unset on the copy.
		/// </summary>
		public override object Clone()
		{
			return new InterestingPoint(distance)
				{
					latitude = latitude,
					longitude = longitude,
					name = name,
					description = description,
					isMeantime = isMeantime,
					image = image,
					sound = sound,
					video = video
				};
		}

		private string name;
		private string description;
		private bool isMeantime;
		private string image;
		private string sound;
		private string video;
		private System.Drawing.Image imageLoaded;
		private string editPath;
		private string editSoundPath;
	}
}
