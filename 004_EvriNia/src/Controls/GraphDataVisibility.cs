/*
 * Bit flags choosing which graph series show; All (31) combines all five flags.
 */
using System;

namespace EvriNia.Controls
{
    [Flags]
    public enum GraphDataVisibility
    {
        None = 0,
        ProfileInMain = 1,
        PowerInMain = 2,
        RateInMain = 4,
        ProfileInPreview = 8,
        PowerInPreview = 16,
        All = 31
    }
}
