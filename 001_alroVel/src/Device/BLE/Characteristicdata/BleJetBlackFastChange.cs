/*
 * Decodes a JetBlack fast-change notification, mapping any raw field that is all ones to null as
 * the invalid marker.
 */
namespace alroVel.Device.BLE.Characteristicdata
{
    internal class BleJetBlackFastChange : BleCharacteristicData
    {
        private const ushort InvalidUInt16Value = 0xFFFF;
        private const byte InvalidUInt8Value = 0xFF;

        public byte? InstantCadence { get; }
        public ushort? InstantPower { get; }
        public double? InstantSpeed { get; }
        public double? Grade { get; }
        public ushort RawGrade { get; }

        public BleJetBlackFastChange(byte[] data) : base(data, BleApi.GUID_CHAR_JETBLACK_FAST_CHANGE)
        {
            byte cadence = BitConverterHelper.ToUInt8(data, 4);
            ushort speed = BitConverterHelper.ToUInt16(data, 2);
            ushort power = BitConverterHelper.ToUInt16(data, 5);
           
            // Grade is also kept raw. The decoded value is offset by 20000 and scaled by 0.01,
            // e.g. 20500 gives 5.0 and 19000 gives -10.0.
            this.RawGrade = BitConverterHelper.ToUInt16(data, 11);

            InstantCadence = (cadence == InvalidUInt8Value) ? null : (byte?)cadence;
            InstantPower = (power == InvalidUInt16Value) ? null : (ushort?)power;
            // Speed uses units of 0.001, e.g. 25000 gives 25.0.
            InstantSpeed = (speed == InvalidUInt16Value) ? null : (double?)(speed * 0.001 /* kmh */);
            Grade = (RawGrade == InvalidUInt16Value) ? null : (double?)((RawGrade - 20000) * 0.01);
        }
    }
}
