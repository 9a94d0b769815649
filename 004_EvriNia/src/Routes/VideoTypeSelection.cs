/*
 * Combinable video filters: Selected, Hd and Local, with None for no filter.
 */
using System;

namespace EvriNia.Routes
{
    [Flags]
    public enum VideoTypeSelection
    {
        None = 0,
        Selected = 1,
        Hd = 2,
        Local = 4
    }
}
