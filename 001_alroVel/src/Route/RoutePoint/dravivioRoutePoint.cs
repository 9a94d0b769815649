/*
 * Abstract base for route points; it holds the distance, serialized as the XML attribute dist.
 */
using System.Xml.Serialization;

namespace alroVel.Route.RoutePoint
{
    public abstract class dravivioRoutePoint
    {
        #region Properties

        [XmlAttribute("dist")]
        public double Distance { get; set; }

        #endregion
    }
}
