/*
 * Base class holding the raw payload and characteristic GUID that each decoded BLE characteristic
 * type passes up from its constructor.
 */
using System;

namespace alroVel.Device.BLE.Characteristicdata
{
    public abstract class BleCharacteristicData : IBleCharacteristicData
    {

        public BleCharacteristicData(byte[] data, Guid guid)
        {
            this.RawData = data;
            this.Guid = guid;
        }

        public Guid Guid { get; }
        public byte[] RawData { get; }
    }
}
