// Stand-in for Mapbox's MapboxTerrain.SimpleMaps namespace: the scripts import it and use none of its types.
namespace MapboxTerrain.SimpleMaps
{
    internal static class SimpleMaps
    {
    }
}
