using EvriNia.ComponentModel;

namespace EvriNia.Routes.GoogleMapsComponent
{
    public enum GoogleMapType
    {
        [VTRepresentation(typeof(global::Resources), "GoogleMapType_Map")]
        Map = 0,
        [VTRepresentation(typeof(global::Resources), "GoogleMapType_Satellite")]
        Satellite = 1
    }
}
