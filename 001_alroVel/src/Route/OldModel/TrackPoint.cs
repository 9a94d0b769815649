/*
 * Base for a point placed along a track by its distance, with an optional latitude and longitude.
 * It announces edits through three events: onChange for most edits, onChangeGeometry only from
 * SetLatLon, and onSelectChanged for selection. Points order by distance through CompareTo, and
 * subclasses supply Clone.
 */
using System;
using System.Xml.Serialization;
namespace alroVel.Route.OldModel
{
    public abstract class TrackPoint : IComparable, ICloneable
    {
        public delegate void TrackPointAction(TrackPoint p);
        public const double MaxDistance = 1000000;

        public event TrackPointAction onChange, onChangeGeometry;
        public event TrackPointAction onSelectChanged;

        public const double GapError = 0.001;
        public const double GapWarn = 0.01;

        private bool selected;

        [XmlIgnore]
        public bool Selected
        {
            get { return selected; }
            set
            {
                // Returns early when the value is unchanged, so a repeated assignment fires no
                // event. On a real change, onSelectChanged runs before onChange.
                if (selected == value) return;
                selected = value;
                if (onSelectChanged != null)
                    onSelectChanged(this);
                CallChange();
            }
        }

        protected void CallChange()
        {
            if (onChange != null)
                onChange(this);
        }
        protected void CallChangeGeometry()
        {
            if (onChangeGeometry != null)
                onChangeGeometry(this);
        }
        
        protected double distance;


        public TrackPoint()
        {
        }

        public TrackPoint(double distance)
        {
            this.distance = distance;

        }

        protected double latitude = double.NaN;
        protected double longitude = double.NaN;

        [XmlAttribute]
        public double Distance
        {
            get { return distance; }
            set
            {
                // The early return skips notification for an equal value. NaN never equals itself,
                // so assigning NaN always raises onChange.
                if (distance == value) return;
                distance = value;
                CallChange();
            }
        }

        [XmlAttribute(AttributeName = "Lat")]
        public virtual double Latitude
        {
            get { return latitude; }
            // Unlike SetLatLon, setting one coordinate raises only onChange and not
            // onChangeGeometry.
            set
            {
                latitude = value;
                CallChange();
            }
        }

        [XmlIgnore]
        public bool LatitudeSpecified
        {
            // Follows XmlSerializer's Specified convention: when this returns false, for a NaN or
            // infinite latitude, the Lat attribute is left out of the output. Setting it to false
            // clears the latitude to NaN; setting it to true keeps the current value.
            get
            {
                return !double.IsNaN(latitude) && !double.IsInfinity(latitude);
            }
            set
            {
                if (!value)
                    latitude = double.NaN;
                CallChange();
            }
        }

        [XmlAttribute(AttributeName = "Lng")]
        public virtual double Longitude
        {
            get { return longitude; }
            set
            {
                longitude = value;
                CallChange();
            }
        }

        public virtual void SetLatLon(double lat, double lon)
        {
            // Both coordinates are assigned before any notification, so listeners never see a
            // half-updated position. Geometry listeners run before general ones.
            latitude = lat;
            longitude = lon;
            CallChangeGeometry();
            CallChange();
        }

        [XmlIgnore]
        public bool LongitudeSpecified
        {
            get
            {
                return !double.IsNaN(longitude) && !double.IsInfinity(longitude);
            }
            set
            {
                if (!value)
                    longitude = double.NaN;
                CallChange();
            }
        }

        public int CompareTo(object other)
        {
            // Casts its argument, so comparing with null or with an object that is not a
            // TrackPoint throws instead of returning an order.
            return distance.CompareTo(((TrackPoint)other).distance);
        }

        public abstract object Clone();
    }

}
