/*
 * Holds the summary of one route as it is listed and cached: name, owner, length, slopes, rating,
 * position, certification, and the URLs and sizes of its video variants. Derived properties judge
 * availability from these fields. A video counts only when both its size and its URL are set, the
 * AR variants whenever the AR size is positive, and GPS when neither coordinate is NaN.
 * HasVideoType and CreateVideoOverview choose among the standard, HD and AR variants.
 * FillLocalVideo points the standard video at a local file, and Update takes values from a
 * downloaded instance.
 */
using alroVel.Category;
using alroVel.IO;
using alroVel.Route.RouteVideo;
using alroVel.Synchronization;
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Xml.Serialization;

namespace alroVel.Route
{
    public class dravivioRouteOverview
    {
        private int _id;
        private bool _isLocal = false;
        private string _name;
        private string _countrycode;
        private int _ownerId;
        private string _ownerUserName;
        private float _length;
        private int _difficulty;
        private bool _videoStreamRequired;
        private string _videoURL = null;
        private string _profileURL = null;
        private long _videoSize;
        private string _videoHdURL = null;
        private string _videoScreenURL;
        private long _videoHdSize;
        private long _videoSizeAR;
        private long _videoSizeHdAR;
        private float _maxSlope;
        private float _avgSlope;
        private bool _isFavourite;
        private int _upClimb;
        private int _rating;
        private double _latitude;
        private double _longitude;
        private int _certification;
        private string _promoPictureUrl;

        /// <summary>
        /// Premium and Certificated are views of the Certification code. Setting true writes 4 or
        /// 3, and setting false leaves the code unchanged. Both are XmlIgnore, so only
        /// Certification is serialized.
        /// </summary>
        [XmlIgnore]
        public bool Premium
        {
            get { return _certification == 4; }
            set { if (value) _certification = 4; }
        }

        public string PromoPictureUrl
        {
            get { return _promoPictureUrl; }
            set { _promoPictureUrl = value; }
        }

        public int Certification
        {
            get { return _certification; }
            set { _certification = value; }
        }

        public double Latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }

        public double Longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }

        /// <summary>
        /// The coordinates default to 0, not NaN, so a new instance reports HasGps true unless NaN
        /// is assigned.
        /// </summary>
        public bool HasGps
        {
            get { return !double.IsNaN(_latitude) && !double.IsNaN(_longitude); }
        }

        public int Rating
        {
            get { return _rating; }
            set { _rating = value; }
        }

        public int UpClimb
        {
            get { return _upClimb; }
            set { _upClimb = value; }
        }

        [XmlIgnore]
        public bool Certificated
        {
            get { return _certification == 3; }
            set { if (value) _certification = 3; }
        }

        public bool IsFavourite
        {
            get { return _isFavourite; }
            set { _isFavourite = value; }
        }

        public float AverageSlope
        {
            get { return _avgSlope; }
            set { _avgSlope = value; }
        }

        public float MaxSlope
        {
            get { return _maxSlope; }
            set { _maxSlope = value; }
        }

        public bool VideoStreamRequired
        {
            get { return _videoStreamRequired; }
            set { _videoStreamRequired = value; }
        }

        public string VideoURL
        {
            get { return _videoURL; }
            set { _videoURL = value; }
        }

        /// <summary>
        /// AR URLs are derived from the regular URLs through GetArVideoUrl. Both are null when
        /// HasARVideo is false, that is when VideoSizeAR is 0 or less.
        /// </summary>
        public string VideoURLForAR
        {
            get
            {
                if (this.HasARVideo)
                {
                    return dravivioRouteVideo.GetArVideoUrl(this.VideoURL);
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// HD AR availability is also tested against the standard AR size, not VideoHdSizeAR.
        /// </summary>
        public string VideoHdURLForAR
        {
            get
            {
                if (this.HasARVideo)
                {
                    return dravivioRouteVideo.GetArVideoUrl(this.VideoHdURL);
                }
                else
                {
                    return null;
                }
            }
        }

        public long VideoSize
        {
            get { return _videoSize; }
            set { _videoSize = value; }
        }
        public long VideoSizeAR
        {
            get { return _videoSizeAR; }
            set { _videoSizeAR = value; }
        }
        public long VideoHdSizeAR
        {
            get { return _videoSizeHdAR; }
            set { _videoSizeHdAR = value; }
        }

        public bool HasARVideo
        {
            get
            {
                return this.VideoSizeAR > 0L;
            }
        }

        /// <summary>
        /// Example: size 1000 with a null or empty URL gives false.
        /// </summary>
        public bool HasVideo
        {
            get
            {
                return _videoSize > 0 && !string.IsNullOrEmpty(_videoURL);
            }
        }

        public long VideoHdSize
        {
            get { return _videoHdSize; }
            set { _videoHdSize = value; }
        }

        public string VideoHdURL
        {
            get { return _videoHdURL; }
            set { _videoHdURL = value; }
        }

        public bool HasVideoHd
        {
            get
            {
                return _videoHdSize > 0 && !string.IsNullOrEmpty(_videoHdURL);
            }
        }

        public string VideoScreenURL
        {
            get { return _videoScreenURL; }
            set { _videoScreenURL = value; }
        }

        public string ProfileURL
        {
            get { return _profileURL; }
            set { _profileURL = value; }
        }

        /// <summary>
        /// Returns the same URL as ProfileURL.
        /// </summary>
        public string ProfileTransparentURL
        {
            get { return ProfileURL; }
        }
        
        public string ARFileUrl { get; set; }

        /// <summary>
        /// Decided by ARFileUrl alone, independent of HasARVideo.
        /// </summary>
        public bool IsAR
        {
            get { return !string.IsNullOrEmpty(ARFileUrl); }
        }

        public int Difficulty
        {
            get { return _difficulty; }
            set { _difficulty = value; }
        }

        public float Length
        {
            get { return _length; }
            set { _length = value; }
        }

        /// <summary>
        /// Length divided by 1000; for example, 12500 gives 12.5.
        /// </summary>
        public float LengthKm
        {
            get { return _length / 1000.0f; }
        }

        public int OwnerId
        {
            get { return _ownerId; }
            set { _ownerId = value; }
        }

        public string OwnerUserName
        {
            get { return _ownerUserName; }
            set { _ownerUserName = value; }
        }
        public string CountryCode
        {
            get { return _countrycode; }
            set { _countrycode = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [dravivioSynchronizationMark(false)]
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// IDs of zero or below count as created locally; for example, 0 and -3 both give true.
        /// </summary>
        [XmlIgnore]
        public bool CreatedLocally
        {
            get { return _id <= 0; }
        }

        [XmlIgnore]
        public bool IsLocal
        {
            get { return _isLocal; }
            set { _isLocal = value; }
        }

        /// <summary>
        /// For an AR request it returns false if there is no AR video. Otherwise the answer is the
        /// plain HasVideo or HasVideoHd check, so HD AR has no separate test. Example: isHd and
        /// isAr true, VideoSizeAR 50, HD size 0 gives false.
        /// </summary>
        public bool HasVideoType(bool isHd, bool isAr)
        {
            if(isAr && !HasARVideo)
            {
                return false;
            }
            if(!isHd)
            {
                return HasVideo;
            }
            else
            {
                return HasVideoHd;
            }
        }

        /// <summary>
        /// Copies the chosen variant's URL and size plus both flags. No availability check is made,
        /// so an unavailable variant gives whatever URL (possibly null) and size are stored.
        /// </summary>
        public dravivioRouteVideoOverview CreateVideoOverview(bool isHd, bool isVideoAR)
        {
            var rvoView = new dravivioRouteVideoOverview();
            if (isVideoAR)
            {
                rvoView.VideoURL = isHd ? this.VideoHdURLForAR : this.VideoURLForAR;
                rvoView.VideoSize = isHd ? this.VideoHdSizeAR : this.VideoSizeAR;
            }
            else
            {
                rvoView.VideoURL = isHd ? this.VideoHdURL : this.VideoURL;
                rvoView.VideoSize = isHd ? this.VideoHdSize : this.VideoSize;
            }
            rvoView.IsHd = isHd;
            rvoView.IsAR = isVideoAR;
            return rvoView;
        }

        /// <summary>
        /// A null file clears the standard video. Otherwise the URL becomes the file's absolute
        /// file URI and the size its length, or 0 if the file does not exist, which makes HasVideo
        /// false.
        /// </summary>
        public void FillLocalVideo(FileInfo file)
        {
            if(file == null)
            {
                this.VideoURL = null;
                this.VideoSize = 0;
                return;
            }
            this.VideoURL = new Uri(file.FullName).AbsoluteUri;
            if (file.Exists)
            {
                this.VideoSize = file.Length;
            }
            else
            {
                this.VideoSize = 0;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Hands this instance and the downloaded one to dravivioUpdateHelper.UpdateFromObject,
        /// with this instance as the target.
        /// </summary>
        public void Update(dravivioRouteOverview downloaded)
        {
            dravivioUpdateHelper.UpdateFromObject(this, downloaded);
        }
    }
}
