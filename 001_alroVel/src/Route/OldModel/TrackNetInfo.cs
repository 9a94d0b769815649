/*
 * Holds the catalogue metadata of one track as an XmlSerializer-mapped record: ids, owner,
 * location, length and ascent, file sizes, rating, lock, and a packed content code. Most setters
 * call Change, which raises onChange with the instance so subscribers can react to edits. The
 * setters of AvgGrade, MaxGrade, Rating, TrackMode, TrackCheckStatus and VideoDesktopUrl do not
 * call it. Video, image, sound and GE flags are bits of the single content integer, so the
 * XmlIgnore flag properties round-trip only through the serialized ContentCode attribute. Numeric
 * fields start at int.MinValue, long.MinValue or NaN and keep those values until something is
 * assigned.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace alroVel.Route.OldModel
{
    #region NetWork
    /// <summary>
    /// Mapped to the XML type name trs. Properties marked XmlAttribute become attributes and those
    /// marked XmlElement become child elements.
    /// </summary>
    [XmlType("trs")]
    public class TrackNetInfo
    {
        /// <summary>
        /// Raised by Change with the sender as its only argument, so listeners learn that something
        /// on this instance changed but not which property.
        /// </summary>
        public event TrackNetInfoAction onChange;

        /// <summary>
        /// Serialized as child element ratc. Like every setter that calls Change, it raises
        /// onChange even when the new value equals the old one, since none of them compare the two.
        /// </summary>
        [XmlElement("ratc")]
        public int RatingCount
        {
            get
            {
                return ratingCount;
            }
            set
            {
                ratingCount = value;
                Change();
            }
        }

        /// <summary>
        /// Initial values are int.MinValue and long.MinValue for ids, codes and sizes, and NaN for
        /// coordinates, length and ascent. A fresh instance therefore holds values that differ from
        /// real zeros.
        /// </summary>
        private int gid = int.MinValue;
        private double lon = double.NaN, lat = double.NaN;
        private int cID=int.MinValue;
        private int difficulty = int.MinValue;
        private int kind = int.MinValue;
        private string name, state, city;
        private float lenght = float.NaN, ascent = float.NaN;
        /// <summary>
        /// Packed content flags: bit 2 marks a GE track, 4 video, 8 images and 16 sounds, and
        /// ContentCode exposes the whole value. The int.MinValue start has none of these bits set.
        /// </summary>
        private int content = int.MinValue;
        private int usrID = int.MinValue;
        private string hash;
        private bool ergotrack;
        private long videoSize = long.MinValue, trackSize = long.MinValue;
        private int version = int.MinValue;
        private float rating;
        private string usrName;
        private int ratingCount;
        private int checkStatus;
        private string videoDekstopUrl;
        /// <summary>
        /// The int.MinValue start keeps Islocked false until a positive lock id is assigned.
        /// </summary>
        private int lockID = int.MinValue;
        private bool dataDownloading;

        /// <summary>
        /// The track average grade
        /// </summary>
        [XmlIgnore]
        public double AvgGrade
        {
            // Kept only in memory: XmlIgnore excludes it from XML, and its setter does not call
            // Change. MaxGrade behaves the same way.
            get
            {
                return avgGrade;
            }
            set
            {
                avgGrade = value;
            }
        }

        /// <summary>
        /// The track maximal grade
        /// </summary>
        [XmlIgnore]
        public double MaxGrade
        {
            get
            {
                return maxGrade;
            }
            set
            {
                maxGrade = value;
            }
        }
        private double maxGrade;
        private double avgGrade;

        /// <summary>
        /// Excluded from XML, but unlike AvgGrade its setter raises onChange, so listeners see the
        /// download state switch.
        /// </summary>
        [XmlIgnore]
        public bool TrackDataDownloading
        {
            get
            {
                return dataDownloading;
            }
            set
            {
                dataDownloading = value;
                Change();
            }
        }

        /// <summary>
        /// Shared notification helper behind the setters. It checks for subscribers first because
        /// invoking a null event delegate would throw.
        /// </summary>
        private void Change()
        {
            if (onChange != null)
                onChange(this);
        }

        /// <summary>
        /// The name of the track owner
        /// </summary>
        [XmlElement("usr")]
        public string TrackOwnerUserName
        {
            get
            {
                return usrName;
            }
            set
            {
                usrName = value;
                Change();
            }
        }

        [XmlIgnore]
        public bool IsRated
        {
            get
            {
                // A rating of 0 reads as not rated; the Rating setter also stores any negative
                // input as 0. NaN reads as not rated too, since every comparison with NaN is
                // false.
                return rating > 0;
            }
        }

        /// <summary>
        /// The track rating
        /// </summary>
        [XmlElement("rat")]
        public float Rating
        {
            get
            {
                return rating;
            }
            set
            {
                // Clamps into the 0 to 5 range: 7.2 is stored as 5 and -1 as 0. NaN passes both
                // checks and is stored unchanged. This setter does not call Change.
                rating = value;
                if (rating < 0)
                    rating = 0;
                if (rating > 5)
                    rating = 5;
            }
        }

        /// <summary>
        /// Shows if the track is locked 
        /// </summary>
        [XmlIgnore]
        public bool Islocked
        {
            get
            {
                // Any positive LockID counts as locked; zero, negative values and the int.MinValue
                // start do not.
                return LockID > 0;
            }
        }

        /// <summary>
        /// The tracks lock id
        /// </summary>
        [XmlAttribute("lck")]
        public int LockID
        {
            get
            {
                return lockID;
            }
            set
            {
                lockID = value;
                Change();
            }
        }

        /// <summary>
        /// The tracks version
        /// </summary>
        [XmlAttribute("vrs")]
        public int Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
                Change();
            }
        }

        /// <summary>
        /// The track file size in bytes
        /// </summary>
        [XmlElement("tsz")]
        public long TrackSize
        {
            get
            {
                return trackSize;
            }
            set
            {
                trackSize = value;
                Change();
            }
        }
        /// <summary>
        /// The video file size in bytes
        /// </summary>
        [XmlElement("vsz")]
        public long VideoSize
        {
            get
            {
                return videoSize;
            }
            set
            {
                videoSize = value;
                Change();
            }
        }

        /// <summary>
        /// The tracks owner user id
        /// </summary>
        [XmlAttribute("UID")]
        public int TrackOwnerUserID
        {
            get
            {
                return usrID;
            }
            set
            {
                usrID = value;
                Change();
            }
        }

        /// <summary>
        /// Returns a track mode - plain or GE track
        /// </summary>
        [XmlIgnore]
        public TrackMode TrackMode
        {
            get
            {
                // Bit 2 of content selects GE. For example, content 6 (bits 2 and 4) gives GE with
                // video, and content 4 gives PLAIN.
                if ((content & 2) > 0)
                    return TrackMode.GE;
                else
                    return TrackMode.PLAIN;
            }
            set
            {
                // Sets bit 2 first so the subtraction only ever removes a bit that is present,
                // leaving the other flags alone. Content 6 set to PLAIN becomes 4, and content 4
                // set to GE becomes 6. This setter does not call Change.
                content |= 2;
                if (value == TrackMode.PLAIN)
                    content -= 2;
            }
        }
        [XmlAttribute("crt")]
        public int TrackCheckStatus
        {
            get
            {
                // A track without the video bit always reports 1, whatever was stored or
                // deserialized; the stored checkStatus is returned only for video tracks.
                // Serialization reads through this getter, so a non-video track is written with
                // crt set to 1.
                if (!VideoTrack)
                    return 1;
                return checkStatus;
            }
            set
            {
                checkStatus = value;
            }
        }

        /// <summary>
        /// Shows if the track contains video
        /// </summary>
        [XmlIgnore]
        public bool VideoTrack
        {
            get
            {
                return (content & 4) > 0;
            }
            set
            {
                // Uses the same set-then-subtract pattern as TrackMode, on bit 4. ContainsImages
                // and ContainsSounds repeat it on bits 8 and 16.
                content |= 4;
                if (!value)
                    content -= 4;
                Change();
            }
        }
        /// <summary>
        /// Shows if the track contains images
        /// </summary>
        [XmlIgnore]
        public bool ContainsImages
        {
            get
            {
                return (content & 8) > 0;
            }
            set
            {
                content |= 8;
                if (!value)
                    content -= 8;
                Change();
            }
        }

        /// <summary>
        /// Shows if the track contains sounds
        /// </summary>
        [XmlIgnore]
        public bool ContainsSounds
        {
            get
            {
                return (content & 16) > 0;
            }
            set
            {
                content |= 16;
                if (!value)
                    content -= 16;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a content code
        /// </summary>
        [XmlAttribute("cnt")]
        public int ContentCode
        {
            get
            {
                return content;
            }
            set
            {
                // Replaces all flag bits at once. This is how deserialization restores VideoTrack,
                // ContainsImages, ContainsSounds and TrackMode, which are XmlIgnore themselves.
                content = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a track type code
        /// </summary>
        [XmlAttribute("knd")]
        public int KindCode
        {
            get
            {
                return kind;
            }
            set
            {
                kind = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets information if the route is designed for ergotrainers
        /// </summary>
        [XmlElement("erg")]
        public bool ErgoTrack
        {
            get
            {
                return ergotrack;
            }
            set
            {
                ergotrack = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a track difficulty
        /// </summary>
        [XmlIgnore]
        public TrackDifficulty Difficulity
        {
            get
            {
                // Shares the difficulty field with DifficultyNumber, so setting either one changes
                // both. The enum view is a plain cast: an integer with no matching member comes
                // back as an undefined enum value rather than failing. Only DifficultyNumber goes
                // to XML, as dif.
                return (TrackDifficulty)difficulty;
            }
            set
            {
                difficulty = (int)value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a track difficulty number
        /// </summary>
        [XmlAttribute("dif")]
        public int DifficultyNumber
        {
            get
            {
                return difficulty;
            }
            set
            {
                difficulty = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a track key
        /// </summary>
        [XmlElement("key")]
        public string TrackHash
        {
            get
            {
                return hash;
            }
            set
            {
                hash = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a country city
        /// </summary>
        [XmlElement("cty")]
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                city = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a state
        /// </summary>
        [XmlElement("stt")]
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a country ID
        /// </summary>
        [XmlAttribute("CID")]
        public int CountryID
        {
            get
            {
                return cID;
            }
            set
            {
                cID = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets longitude
        /// </summary>
        [XmlElement("lon")]
        public double Longitude
        {
            // Longitude and Latitude each raise onChange on their own, so setting both fires the
            // event twice.
            get
            {
                return lon;
            }
            set
            {
                lon = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets latitude
        /// </summary>
        [XmlElement("lat")]
        public double Latitude
        {
            get
            {
                return lat;
            }
            set
            {
                lat = value;
                Change();
            }
        }
        /// <summary>
        /// Gets or sets a track name
        /// </summary>
        [XmlElement("nm")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets a track ID
        /// </summary>
        [XmlAttribute("ID")]
        public int GID
        {
            get
            {
                return gid;
            }
            set
            {
                gid = value;
                Change();
            }
        }
        /// <summary>
        /// Gets or sets track lenght
        /// </summary>
        [XmlElement("len")]
        public float Lenght
        {
            get
            {
                return lenght;
            }
            set
            {
                lenght = value;
                Change();
            }
        }

        /// <summary>
        /// Gets or sets track ascent
        /// </summary>
        [XmlElement("asc")]
        public float Ascent
        {
            get
            {
                return ascent;
            }
            set
            {
                ascent = value;
                Change();
            }
        }

        /// <summary>
        /// The desktop url for video
        /// </summary>
        [XmlElement("url")]
        public string VideoDesktopUrl
        {
            get
            {
                return videoDekstopUrl;
            }
            set
            {
                // Serialized as element url, but unlike the other serialized string properties its
                // setter does not raise onChange.
                videoDekstopUrl = value;
            }
        }
    }
    #endregion
}
