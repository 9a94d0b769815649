/*
 * Route point that carries a geographic position: altitude, latitude and longitude, serialized as
 * the XML attributes alt, lat and lon next to the inherited distance.
 */
using System.Xml.Serialization;

namespace alroVel.Route.RoutePoint
{
    public class dravivioRouteGeometryPoint : dravivioRoutePoint
    {
        #region Properties

        [XmlAttribute("alt")]
        public double Altitude { get; set; }

        [XmlAttribute("lat")]
        public double Latitude { get; set; }

        [XmlAttribute("lon")]
        public double Longitude { get; set; }

        #endregion
    }
}
