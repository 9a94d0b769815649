/*
 * Decodes a JetBlack slow-change notification. Each field is kept raw, along with a scaled
 * nullable value that is null when the raw field holds its all-ones invalid marker.
 */
namespace alroVel.Device.BLE.Characteristicdata
{
    internal class BleJetBlackSlowChange : BleCharacteristicData
    {
        private const ushort InvalidUInt12Value = 0x0FFF;
        private const ushort InvalidUInt16Value = 0xFFFF;
        private const byte InvalidUInt8Value = 0xFF;

        public double? BikeWeight { get; }
        public ushort RawBikeWeight { get; }

        public ushort? TargetPower { get; }
        public ushort RawTargetPower { get; }

        public double? UserWeight { get; }
        public ushort RawUserWeight { get; }

        public double? WheelDiameter { get; }
        public byte RawWheelDiameter { get; }

        public BleJetBlackSlowChange(byte[] data) : base(data, BleApi.GUID_CHAR_JETBLACK_SLOW_CHANGE)
        {
            // Fields are assembled little-endian by hand from fixed offsets; byte 4 and the low
            // nibble of byte 7 are not read.
            this.RawTargetPower = (ushort)(data[2] | (data[3] << 8));
            this.RawUserWeight = (ushort)(data[5] | (data[6] << 8));
            // Bike weight is 12 bits: the high nibble of byte 7 supplies the low bits and byte 8
            // the high bits, e.g. 0xA0 and 0x12 give 0x12A = 298, which is 14.9 kg.
            this.RawBikeWeight = (ushort)(((data[7] & 0xF0) >> 4) | (data[8] << 4));
            this.RawWheelDiameter = data[9];
            

            // The quarter-watt product is cast back to ushort, which drops the fraction, e.g. raw
            // 1001 gives 250.
            TargetPower = (RawTargetPower == InvalidUInt16Value) ? null : (ushort?)(RawTargetPower * 0.25 /* W */);
            UserWeight = (RawUserWeight == InvalidUInt16Value) ? null : (double?)(RawUserWeight * 0.01 /* Kg */);
            BikeWeight = (RawBikeWeight == InvalidUInt12Value) ? null : (double?)(RawBikeWeight * 0.05 /* Kg */);
            WheelDiameter = (RawWheelDiameter == InvalidUInt8Value) ? null : (double?)(RawWheelDiameter * 0.01 /* m */);
        }
    }
}
