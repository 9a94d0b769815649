using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// The information of a Bluetooth LE device: the GATT services it offers.
    /// </summary>
    public interface dravivioIBLEInfo
    {
        IEnumerable<Guid> Services { get; }
    }
}
