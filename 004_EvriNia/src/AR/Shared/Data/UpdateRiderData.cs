/*
 * Serializable rider update: a rider ID and a batch of samples, each with a type code, a value and
 * a timestamp.
 */
using System;

namespace EvriNia.AR.Shared.Data
{
    [Serializable]
    public class Sample
    {
        public int type;
        public double value;
        public double timestamp;
    }
    
    [Serializable]
    class UpdateRiderData
    {
        public int ID;

        public Sample[] samples;
    }
}
