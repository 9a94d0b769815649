using EvriNia.ComponentModel;

namespace EvriNia.Settings
{
    public enum Difference
    {
        [VTRepresentation(typeof(global::Resources), "txtDifferenceDistance")]
        Distance = 0,
        [VTRepresentation(typeof(global::Resources), "txtDifferenceTime")]
        Time = 1
    }
}
