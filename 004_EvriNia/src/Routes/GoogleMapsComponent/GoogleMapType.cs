/*
 * Map display types, each linked by VTRepresentation to a Resources entry.
 */
using EvriNia.ComponentModel;

namespace EvriNia.Routes.GoogleMapsComponent
{
    public enum GoogleMapType
    {
        [VTRepresentation(typeof(Resources), "GoogleMapType_Map")]
        Map = 0,
        [VTRepresentation(typeof(Resources), "GoogleMapType_Satellite")]
        Satellite = 1
    }
}
