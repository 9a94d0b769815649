/*
 * Maps an XML route document onto lists of altitude, position and frame-mapping points, each keyed
 * by distance along the route. It also holds a frame rate and a title that has English and German
 * text. The lists are exposed through getter-only properties over fields created up front, so the
 * serializer adds into them instead of replacing them. GetLatLonAtPosition interpolates a
 * coordinate from the position list, which it assumes is sorted by ascending distance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace alroVel.Route.Rlv
{
    [XmlRoot("kwt")]
    public class RlvDeRoute
    {
        private List<AltitudePoint> _altitudePoints = new List<AltitudePoint>();
        private List<PositionPoint> _positionPoints = new List<PositionPoint>();
        private List<VideoMappingPoint> _videoMappingPoints = new List<VideoMappingPoint>();

        /// <summary>
        /// 25 is kept when the document has no framerate element, because deserialization only
        /// overwrites values it finds.
        /// </summary>
        public RlvDeRoute()
        {
            FrameRate = 25d;
        }

        [XmlElement("title")]
        public TrackTitle Title { get; set; }

        [XmlElement("framerate")]
        public double FrameRate { get; set; }

        [XmlArray("altitudes")]
        public List<AltitudePoint> AltitudePoints { get { return _altitudePoints; } }

        [XmlArray("positions")]
        public List<PositionPoint> PositionPoints { get { return _positionPoints; } }

        [XmlArray("mappings")]
        public List<VideoMappingPoint> VideoMappingPoints { get { return _videoMappingPoints; } }

        /// <summary>
        /// Outside the covered range the result is clamped to the first or last point. Inside it,
        /// lat and lon are interpolated linearly between the two surrounding points. NaN or an
        /// empty list yields (0, 0).
        /// </summary>
        public void GetLatLonAtPosition(double distance, out double lat, out double lon)
        {
            if (Double.IsNaN(distance) || _positionPoints.Count <= 0)
            {
                lat = 0; lon = 0;
                return;
            }

            if (distance <= _positionPoints[0].Distance)
            {
                lat = _positionPoints[0].Lat;
                lon = _positionPoints[0].Lon;
                return;
            }

            PositionPoint lastPosPoint = _positionPoints[_positionPoints.Count - 1];
            if (distance >= lastPosPoint.Distance)
            {
                lat = lastPosPoint.Lat;
                lon = lastPosPoint.Lon;
                return;
            }

            // The loop stops at the first i whose successor lies beyond the distance. The clamps
            // above guarantee that i + 1 is valid.
            int i = 0;
            for (i = 0; i < _positionPoints.Count - 1; i++)
            {
                if (_positionPoints[i + 1].Distance > distance)
                {
                    break;
                }
            }

            // Fraction of the way through the segment. For points at 0 m (lat 10) and 100 m (lat
            // 20), distance 25 gives 0.25 and lat 12.5.
            double posPoint = ((distance - _positionPoints[i].Distance) / (_positionPoints[i + 1].Distance - _positionPoints[i].Distance));
            lat = _positionPoints[i].Lat + ((_positionPoints[i + 1].Lat - _positionPoints[i].Lat) * posPoint);
            lon = _positionPoints[i].Lon + ((_positionPoints[i + 1].Lon - _positionPoints[i].Lon) * posPoint);
        }

        public class DistancePoint
        {
            public DistancePoint()
            {
            }

            [XmlAttribute("distance")]
            public double Distance { get; set; }
        }

        [XmlType("altitude")]
        public class AltitudePoint : DistancePoint
        {
            public AltitudePoint()
            {
            }

            [XmlAttribute("height")]
            public double Altitude { get; set; }
        }

        [XmlType("position")]
        public class PositionPoint : DistancePoint
        {
            public PositionPoint()
            {
            }

            [XmlAttribute("lat")]
            public double Lat { get; set; }

            [XmlAttribute("lon")]
            public double Lon { get; set; }
        }

        [XmlType("mapping")]
        public class VideoMappingPoint : DistancePoint
        {
            public VideoMappingPoint()
            {
            }

            [XmlAttribute("frame")]
            public Int32 Frame { get; set; }
        }

        public class TrackTitle
        {
            [XmlAttribute("en")]
            public string EnglishText { get; set; }

            [XmlAttribute("de")]
            public string GermanText { get; set; }

            /// <summary>
            /// German text is returned only when "de" is requested and that text is non-empty.
            /// Every other case falls back to English, which may be null.
            /// </summary>
            public string GetText(string lang)
            {
                if ("de" == lang && !String.IsNullOrEmpty(GermanText))
                {
                    return GermanText;
                }

                return EnglishText;
            }
        }
    }
}
