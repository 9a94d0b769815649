/*
 * Difference measures, distance or time, each linked by VTRepresentation to a Resources entry.
 */
using EvriNia.ComponentModel;

namespace EvriNia.Settings
{
    public enum Difference
    {
        [VTRepresentation(typeof(Resources), "txtDifferenceDistance")]
        Distance = 0,
        [VTRepresentation(typeof(Resources), "txtDifferenceTime")]
        Time = 1
    }
}
