/*
 * Decodes a BKOOL magnitudes notification into power, speed and cadence read from fixed byte
 * offsets.
 */
namespace alroVel.Device.BLE.Characteristicdata
{
    internal class BleBkoolMagnitudes : BleCharacteristicData
    {
        public ushort InstantPower { get; }
        public double InstantSpeed { get; }
        public byte InstantCadence { get; }


        public BleBkoolMagnitudes(byte[] data) : base(data, BleApi.GUID_CHAR_BKOOL_MAGNITUDES)
        {
            this.InstantPower = BitConverterHelper.ToUInt16(data, 0);
            // Raw speed is in units of 0.001, e.g. 25000 gives 25.0.
            this.InstantSpeed = BitConverterHelper.ToUInt16(data, 2) * 0.001 /* kmh */;
            this.InstantCadence = BitConverterHelper.ToUInt8(data, 4);
        }
    }
}
