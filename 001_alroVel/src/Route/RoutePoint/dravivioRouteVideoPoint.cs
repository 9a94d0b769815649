/*
 * Route point that pairs the inherited distance with a video time, serialized as the XML attribute
 * time.
 */
using System.Xml.Serialization;

namespace alroVel.Route.RoutePoint
{
    public class dravivioRouteVideoPoint : dravivioRoutePoint
    {
        #region Properties

        [XmlAttribute("time")]
        public double VideoTime { get; set; }

        #endregion
    }
}
