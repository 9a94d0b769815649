/*
 * Shows whether pedal data is supported and raises an event carrying each pedal data packet.
 */
using System;

namespace alroVel.Device.PedalData
{
    public interface IPedalDataProvider
    {
        event EventHandler<dravivioPedalDataPacket> PedalDataReceived;
        bool SupportPedalData { get; }
       
    }
}
