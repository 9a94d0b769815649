/*
 * A track point that pairs a distance along the route with a position in the video, in seconds,
 * plus a validity flag. Clones copy only the distance and the video time.
 */
using System;
using System.Xml.Serialization;

namespace alroVel.Route.OldModel
{
    public sealed class VideoPoint : TrackPoint, ICloneable
    {
        [XmlIgnore]
        public DateTime VideoTimeDateTime
        {
            get
            {
                // Expresses the seconds as a time of day on 1 January 1900; for example, 3725.5
                // becomes 01:02:05.500 on that date.
                return new DateTime(1900, 1, 1, 0, 0, 0, 0).Add(TimeSpan.FromSeconds(videoTime));
            }
            set
            {
                // Keeps only the time of day of the input and drops its date, then truncates to
                // whole seconds: 00:01:30.750 stores 90. Unlike VideoTime, this setter does not
                // raise onChange.
                videoTime = (int)
                    ((TimeSpan.FromMilliseconds(value.Millisecond)
                    .Add(TimeSpan.FromSeconds(value.Second))
                    .Add(TimeSpan.FromMinutes(value.Minute))
                    .Add(TimeSpan.FromHours(value.Hour)))
                    .TotalSeconds);
            }
        }

        [XmlAttribute]
        public double VideoTime
        {
            get
            {
                return videoTime;
            }
            set
            {
                videoTime = value;
                CallChange();
            }
        }

        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                isValid = value;
                CallChange();
            }
        }

        private bool isValid=true;

        private double videoTime;

        public VideoPoint()
        {
        }

        public VideoPoint(double distance, double videoTime)
            : base(distance)
        {
            this.videoTime = videoTime;
        }

        public override object Clone()
        {
            // Latitude, longitude and IsValid are not carried over, so the copy starts with NaN
            // coordinates and IsValid set to true.
            return new VideoPoint(distance, videoTime);
        }
    }
}
