/*
 * Payload setting the power for the rider with the given ID; ID is a property, while power is a
 * field.
 */
using alroVel.Training.AR;

namespace EvriNia.AR.Shared.Data
{
    public class SetPowerData
    {
        public float power;
        public int ID { get; set; }
    }
}
