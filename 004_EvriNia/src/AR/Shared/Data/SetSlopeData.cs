/*
 * Payload setting the slope for the rider with the given ID.
 */
using alroVel.Training.AR;

namespace EvriNia.AR.Shared.Data
{
    public class SetSlopeData
    {
        public int ID;
        public float Slope;
    }
}
