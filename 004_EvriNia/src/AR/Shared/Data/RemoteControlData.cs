/*
 * Serializable payload carrying a single remote-control action as an integer code.
 */
using System;
using alroVel.Training.AR;

namespace EvriNia.AR.Shared.Data
{
    [Serializable]
    public class RemoteControlData
    {
        public int action;
    }
}
