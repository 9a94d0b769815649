using System;

namespace alroVel.Device.BLE.Characteristicdata
{
    /// <summary>
    /// A value read from a characteristic: the characteristic and its bytes.
    /// </summary>
    public interface IBleCharacteristicData
    {
        /// <summary>
        /// The UUID of the characteristic the bytes came from.
        /// </summary>
        Guid Guid { get; }
        byte[] RawData { get; }
    }
}
