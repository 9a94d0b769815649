using System;
using System.Linq;

namespace alroVel.Device.BLE.Characteristicdata.FTMS
{
    /// <summary>
    /// Indoor Bike Data (0x2AD2) of the Fitness Machine Service: flags (uint16), then the fields the flags name in their
    /// order. Speed in km/h, cadence in rpm, power in W; a field the page does not hold is null.
    /// </summary>
    public class BleIndoorBikeData : BleCharacteristicData
    {
        // flag bit: the field's size in bytes (bit 0 set means the instantaneous speed is NOT present)
        private static readonly int[] FieldSizes = { 2, 2, 2, 2, 3, 2, 2, 2, 5, 1, 1, 2, 2 };

        public double? InstantSpeed { get; }
        public double? InstantCadence { get; }
        public short? InstantPower { get; }
        public byte? HeartRate { get; }

        public BleIndoorBikeData(byte[] data) : base(data, BleApi.GUID_CHAR_INDOOR_BIKE_DATA)
        {
            // Flips bit 0 so that a set bit means "present" for every field, speed included.
            int flags = BitConverterHelper.ToUInt16(data, 0) ^ 0x01;
            int offset = 2;
            // Parsing stops at the end of the data even if more flags are set.
            for (int bit = 0; bit < FieldSizes.Length && offset < data.Length; bit++)
            {
                if ((flags & (1 << bit)) == 0)
                    continue;
                // A truncated field ends parsing. Fields read before it keep their values, and the
                // rest stay null.
                if (offset + FieldSizes[bit] > data.Length)
                    break;
                switch (bit)
                {
                    // Resolution 0.01 km/h: 1234 gives 12.34 km/h.
                    case 0: InstantSpeed = BitConverterHelper.ToUInt16(data, offset) * 0.01; break;
                    // Resolution 0.5 rpm: 180 gives 90 rpm.
                    case 2: InstantCadence = BitConverterHelper.ToUInt16(data, offset) * 0.5; break;
                    // Signed, in watts.
                    case 6: InstantPower = BitConverterHelper.ToInt16(data, offset); break;
                    case 9: HeartRate = data[offset]; break;
                }
                // Present fields that are not kept are still skipped, so later offsets stay right.
                offset += FieldSizes[bit];
            }
        }
    }

    /// <summary>
    /// Fitness Machine Feature (0x2ACC): the machine's features (uint32) and the target settings it takes (uint32).
    /// </summary>
    public class BleFtmsFeature : BleCharacteristicData
    {
        [Flags]
        public enum TargetSettings : uint
        {
            Speed = 1 << 0,
            Inclination = 1 << 1,
            Resistance = 1 << 2,
            Power = 1 << 3,
            HeartRate = 1 << 4,
            BikeSimulationParams = 1 << 13,
            WheelCircumference = 1 << 14,
            SpinDown = 1 << 15,
            Cadence = 1 << 16
        }

        public uint Features { get; }
        public TargetSettings SupportedTargetSettings { get; }

        public BleFtmsFeature(byte[] data) : base(data, BleApi.GUID_CHAR_FITNESS_MACHINE_FEATURE)
        {
            // Shorter data leaves both values 0.
            if (data.Length >= 8)
            {
                // BitConverter reads in the machine's byte order.
                Features = BitConverter.ToUInt32(data, 0);
                SupportedTargetSettings = (TargetSettings)BitConverter.ToUInt32(data, 4);
            }
        }
    }

    /// <summary>
    /// Fitness Machine Control Point (0x2AD9): a request is its op code and parameters; the machine answers with the
    /// response op code, the request's op code, the result and the response's parameters.
    /// </summary>
    public class BleFtmsControlPoint : BleCharacteristicData
    {
        public const byte ResponseOpCode = 0x80;

        public enum RequestOpCode : byte
        {
            RequestControl = 0x00,
            Reset = 0x01,
            SetTargetSpeed = 0x02,
            SetTargetInclination = 0x03,
            SetTargetResistanceLevel = 0x04,
            SetTargetPower = 0x05,
            SetTargetHeartRate = 0x06,
            StartOrResume = 0x07,
            StopOrPause = 0x08,
            SetBikeSimulationParameters = 0x11,
            SetWheelCircumference = 0x12,
            SpinDown = 0x13,
            SetTargetCadence = 0x14
        }

        public enum ResultCode : byte
        {
            Success = 0x01,
            OpCodeNotSupported = 0x02,
            InvalidParameter = 0x03,
            OperationFailed = 0x04,
            ControlNotPermitted = 0x05
        }

        public byte OpCode { get; }
        public RequestOpCode RequestCode { get; }
        public ResultCode Result { get; }
        public byte[] Parameters { get; }

        public BleFtmsControlPoint(byte[] data) : base(data, BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT)
        {
            // Empty data gives 0xFF, which is neither the response op code nor a listed request op
            // code.
            OpCode = data.Length > 0 ? data[0] : (byte)0xFF;
            if (OpCode == ResponseOpCode && data.Length >= 3)
            {
                RequestCode = (RequestOpCode)data[1];
                Result = (ResultCode)data[2];
                Parameters = data.Skip(3).ToArray();
            }
            else
            {
                // Anything else is read as a request. Result then stays 0, which no ResultCode
                // names.
                RequestCode = (RequestOpCode)OpCode;
                Parameters = data.Skip(1).ToArray();
            }
        }
    }

    /// <summary>
    /// Fitness Machine Status (0x2ADA): what changed on the machine (op code) and its parameters.
    /// </summary>
    public class BleFtmsStatus : BleCharacteristicData
    {
        public enum StatusOpCode : byte
        {
            Reset = 0x01,
            StoppedOrPausedByUser = 0x02,
            StoppedBySafetyKey = 0x03,
            StartedOrResumedByUser = 0x04,
            TargetSpeedChanged = 0x05,
            TargetInclineChanged = 0x06,
            TargetResistanceLevelChanged = 0x07,
            TargetPowerChanged = 0x08,
            TargetHeartRateChanged = 0x09,
            BikeSimulationParametersChanged = 0x12,
            WheelCircumferenceChanged = 0x13,
            SpinDownStatus = 0x14,
            TargetCadenceChanged = 0x15,
            ControlPermissionLost = 0xFF
        }

        public enum SpinDownStatus : byte
        {
            Requested = 0x01,
            Success = 0x02,
            Error = 0x03,
            StopPedaling = 0x04
        }

        public StatusOpCode StatusCode { get; }
        public byte[] Parameters { get; }

        public BleFtmsStatus(byte[] data) : base(data, BleApi.GUID_CHAR_FITNESS_MACHINE_STATUS)
        {
            // Empty data gives status 0, which no StatusOpCode names, and empty parameters.
            StatusCode = data.Length > 0 ? (StatusOpCode)data[0] : 0;
            Parameters = data.Skip(1).ToArray();
        }
    }
}
