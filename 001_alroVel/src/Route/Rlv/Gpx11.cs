/*
 * XmlSerializer mapping for part of a GPX document. A gpx root holds trk elements, each trk holds
 * trkseg elements, and each trkseg holds trkpt points with lat and lon attributes and an ele
 * child. Anything else in the file has no matching property, and the serializer skips it.
 */
using System.Xml.Serialization;

namespace alroVel.Route.Rlv
{
    [System.Xml.Serialization.XmlRootAttribute("gpx")]
    public class Gpx11
    {
        private trkType[] trkField;

        private string versionField;

        /// <summary>
        /// XmlElement on an array makes each trk a direct child of gpx, with no wrapper element;
        /// trkseg and trkpt use the same pattern.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("trk")]
        public trkType[] trk
        {
            get
            {
                return this.trkField;
            }
            set
            {
                this.trkField = value;
            }
        }

        /// <summary>
        /// This property has no attribute marker, so XmlSerializer binds it to a child element
        /// named version rather than to an attribute.
        /// </summary>
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    public class trksegType
    {
        private wptType[] trkptField;

        [System.Xml.Serialization.XmlElementAttribute("trkpt")]
        public wptType[] trkpt
        {
            get
            {
                return this.trkptField;
            }
            set
            {
                this.trkptField = value;
            }
        }
    }

    public class wptType
    {

        private double eleField;

        private double latField;

        private double lonField;


        /// <summary>
        /// Mapped as a child element. A point without ele keeps 0.0, just as lat and lon keep 0.0
        /// when their attributes are missing.
        /// </summary>
        public double ele
        {
            get
            {
                return this.eleField;
            }
            set
            {
                this.eleField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double lat
        {
            get
            {
                return this.latField;
            }
            set
            {
                this.latField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double lon
        {
            get
            {
                return this.lonField;
            }
            set
            {
                this.lonField = value;
            }
        }
    }

    public class trkType
    {
        private trksegType[] trksegField;
        [System.Xml.Serialization.XmlElementAttribute("trkseg")]
        public trksegType[] trkseg
        {
            get
            {
                return this.trksegField;
            }
            set
            {
                this.trksegField = value;
            }
        }
    }
}
