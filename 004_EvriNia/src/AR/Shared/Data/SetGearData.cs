/*
 * Serializable payload setting the gear index for the rider with the given ID.
 */
using System;

namespace EvriNia.AR.Shared.Data
{
    [Serializable]
    public class SetGearData
    {
        public int gear;
        public int ID;
    }
}
