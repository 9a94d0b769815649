using System;
using System.Collections.Generic;

namespace alroVel.Device.PageReader.BLE
{
    /// <summary>
    /// Heart Rate Measurement (0x2A37): flags, then the heart rate as uint8 or (flag bit 0) uint16.
    /// </summary>
    public class dravivioDeviceBleHeartRateReader : dravivioDevicePageReader
    {
        public override dravivioAttributeValue[] ReceiveData(byte[] data)
        {
            if (data == null || data.Length < 2)
                return null;
            int heartRate = (data[0] & 0x01) != 0 ? BitConverter.ToUInt16(data, 1) : data[1];
            return new[] { new dravivioAttributeValue(dravivioAttribute.HeartRate, heartRate) };
        }
    }

    /// <summary>
    /// CSC Measurement (0x2A5B): flags, wheel revolutions (uint32) and their last event time (uint16, 1/1024 s) when
    /// bit 0 is set, crank revolutions (uint16) and their last event time when bit 1 is set. Speed in m/s, cadence in rpm.
    /// </summary>
    public class dravivioDeviceBleComboReader : dravivioDevicePageReader, IPageReaderCirmcumference
    {
        private readonly dravivioRevolutionCounter wheel = new dravivioRevolutionCounter(uint.MaxValue, 1024);
        private readonly dravivioRevolutionCounter crank = new dravivioRevolutionCounter(ushort.MaxValue, 1024);

        public double Circumference { get; set; } = User.Bike.dravivioBike.DEFAULT_PERIMETER;

        public override void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings)
        {
            if (settings != null)
                Circumference = settings.Circumference;
        }

        public override dravivioAttributeValue[] ReceiveData(byte[] data)
        {
            if (data == null || data.Length < 1)
                return null;
            var values = new List<dravivioAttributeValue>();
            int offset = 1;
            if ((data[0] & 0x01) != 0 && data.Length >= offset + 6)
            {
                double? rate = wheel.Record(BitConverter.ToUInt32(data, offset), BitConverter.ToUInt16(data, offset + 4));
                if (rate.HasValue)
                    values.Add(new dravivioAttributeValue(dravivioAttribute.Speed, rate.Value * Circumference));
                offset += 6;
            }
            if ((data[0] & 0x02) != 0 && data.Length >= offset + 4)
            {
                double? rate = crank.Record(BitConverter.ToUInt16(data, offset), BitConverter.ToUInt16(data, offset + 2));
                if (rate.HasValue)
                    values.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, rate.Value * 60));
            }
            return values.ToArray();
        }
    }

    /// <summary>
    /// Cycling Power Measurement (0x2A63): flags (uint16), power (sint16, W), then by the flags: pedal power balance
    /// (bit 0, uint8 in 1/2 %, of the left pedal when bit 1 is set), accumulated torque (bit 2, uint16), wheel revolutions
    /// (bit 4, uint32 and uint16 time in 1/2048 s) and crank revolutions (bit 5, uint16 and uint16 time in 1/1024 s).
    /// </summary>
    public class dravivioDeviceBLEPowerReader : dravivioDevicePageReader, IPageReaderCirmcumference
    {
        private readonly dravivioRevolutionCounter wheel = new dravivioRevolutionCounter(uint.MaxValue, 2048);
        private readonly dravivioRevolutionCounter crank = new dravivioRevolutionCounter(ushort.MaxValue, 1024);

        public double Circumference { get; set; } = User.Bike.dravivioBike.DEFAULT_PERIMETER;

        public override void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings)
        {
            if (settings != null)
                Circumference = settings.Circumference;
        }

        public override dravivioAttributeValue[] ReceiveData(byte[] data)
        {
            if (data == null || data.Length < 4)
                return null;
            int flags = BitConverter.ToUInt16(data, 0);
            var values = new List<dravivioAttributeValue> { new dravivioAttributeValue(dravivioAttribute.Power, BitConverter.ToInt16(data, 2)) };
            int offset = 4;
            if ((flags & 0x01) != 0 && data.Length >= offset + 1)
            {
                if ((flags & 0x02) != 0)
                    values.Add(new dravivioAttributeValue(dravivioAttribute.PowerBalance, data[offset] / 2d));
                offset += 1;
            }
            if ((flags & 0x04) != 0)
                offset += 2;
            if ((flags & 0x10) != 0 && data.Length >= offset + 6)
            {
                double? rate = wheel.Record(BitConverter.ToUInt32(data, offset), BitConverter.ToUInt16(data, offset + 4));
                if (rate.HasValue)
                    values.Add(new dravivioAttributeValue(dravivioAttribute.Speed, rate.Value * Circumference));
                offset += 6;
            }
            if ((flags & 0x20) != 0 && data.Length >= offset + 4)
            {
                double? rate = crank.Record(BitConverter.ToUInt16(data, offset), BitConverter.ToUInt16(data, offset + 2));
                if (rate.HasValue)
                    values.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, rate.Value * 60));
            }
            return values.ToArray();
        }
    }

    /// <summary>
    /// Temperature Measurement (0x2A1C) of a trainer's sensor: the backend records no temperature, so no value comes of it.
    /// </summary>
    public class dravivioDeviceBLETemperatureReader : dravivioDevicePageReader
    {
        public override dravivioAttributeValue[] ReceiveData(byte[] data)
        {
            return new dravivioAttributeValue[0];
        }
    }
}
