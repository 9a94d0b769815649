/*
 * Key press direction; Down is zero, so only Up sets a bit.
 */
using System;

namespace EvriNia
{
    [Flags]
    public enum KeyEvent
    {
        Down = 0,
        Up = 1
    }
}
