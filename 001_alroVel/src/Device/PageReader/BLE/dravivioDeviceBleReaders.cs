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
    /// A page with wheel revolutions (uint32 and the uint16 time of the last one) and crank revolutions (uint16 and the
    /// uint16 time of the last one, 1/1024 s): speed in m/s over the wheel's circumference, cadence in rpm.
    /// </summary>
    public abstract class dravivioDeviceBleRevolutionsReader : dravivioDevicePageReader, IPageReaderCirmcumference
    {
        private readonly RevolutionCounter wheel;
        private readonly RevolutionCounter crank = new RevolutionCounter(ushort.MaxValue, 1024);

        protected dravivioDeviceBleRevolutionsReader(double wheelTicksPerSecond)
        {
            wheel = new RevolutionCounter(uint.MaxValue, wheelTicksPerSecond);
        }

        public double Circumference { get; set; } = User.Bike.dravivioBike.DEFAULT_PERIMETER;

        public override void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings)
        {
            if (settings != null)
                Circumference = settings.Circumference;
        }

        /// <summary>Reads the wheel revolutions at the offset; returns the offset after them.</summary>
        protected int ReadWheel(byte[] data, int offset, List<dravivioAttributeValue> values)
        {
            if (data.Length < offset + 6)
                return data.Length;
            double? rate = wheel.Record(BitConverter.ToUInt32(data, offset), BitConverter.ToUInt16(data, offset + 4));
            if (rate.HasValue)
                values.Add(new dravivioAttributeValue(dravivioAttribute.Speed, rate.Value * Circumference));
            return offset + 6;
        }

        /// <summary>Reads the crank revolutions at the offset; returns the offset after them.</summary>
        protected int ReadCrank(byte[] data, int offset, List<dravivioAttributeValue> values)
        {
            if (data.Length < offset + 4)
                return data.Length;
            double? rate = crank.Record(BitConverter.ToUInt16(data, offset), BitConverter.ToUInt16(data, offset + 2));
            if (rate.HasValue)
                values.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, rate.Value * 60));
            return offset + 4;
        }

        /// <summary>
        /// Revolutions per second from a cumulative count and the time of its last event, both wrapping around.
        /// </summary>
        internal class RevolutionCounter
        {
            private readonly uint countMask;
            private readonly double ticksPerSecond;
            private uint lastCount;
            private ushort lastTime;
            private bool started;

            public RevolutionCounter(uint countMask, double ticksPerSecond)
            {
                this.countMask = countMask;
                this.ticksPerSecond = ticksPerSecond;
            }

            /// <summary>Null for the first event and for a repeated one.</summary>
            public double? Record(uint count, ushort time)
            {
                uint revolutions = (count - lastCount) & countMask;
                ushort ticks = unchecked((ushort)(time - lastTime));
                bool first = !started;
                started = true;
                lastCount = count;
                lastTime = time;
                if (first || ticks == 0)
                    return null;
                return revolutions * ticksPerSecond / ticks;
            }
        }
    }

    /// <summary>
    /// CSC Measurement (0x2A5B): flags, wheel revolutions (bit 0, time in 1/1024 s), crank revolutions (bit 1).
    /// </summary>
    public class dravivioDeviceBleComboReader : dravivioDeviceBleRevolutionsReader
    {
        public dravivioDeviceBleComboReader() : base(1024)
        {
        }

        public override dravivioAttributeValue[] ReceiveData(byte[] data)
        {
            if (data == null || data.Length < 1)
                return null;
            var values = new List<dravivioAttributeValue>();
            int offset = 1;
            if ((data[0] & 0x01) != 0)
                offset = ReadWheel(data, offset, values);
            if ((data[0] & 0x02) != 0)
                ReadCrank(data, offset, values);
            return values.ToArray();
        }
    }

    /// <summary>
    /// Cycling Power Measurement (0x2A63): flags (uint16), power (sint16, W), then by the flags: pedal power balance
    /// (bit 0, uint8 in 1/2 %, of the left pedal when bit 1 is set), accumulated torque (bit 2, uint16), wheel revolutions
    /// (bit 4, time in 1/2048 s) and crank revolutions (bit 5).
    /// </summary>
    public class dravivioDeviceBLEPowerReader : dravivioDeviceBleRevolutionsReader
    {
        public dravivioDeviceBLEPowerReader() : base(2048)
        {
        }

        public override dravivioAttributeValue[] ReceiveData(byte[] data)
        {
            if (data == null || data.Length < 4)
                return null;
            int flags = BitConverter.ToUInt16(data, 0);
            var values = new List<dravivioAttributeValue> { new dravivioAttributeValue(dravivioAttribute.Power, BitConverter.ToInt16(data, 2)) };
            int offset = 4;
            if ((flags & 0x01) != 0 && data.Length > offset)
            {
                if ((flags & 0x02) != 0)
                    values.Add(new dravivioAttributeValue(dravivioAttribute.PowerBalance, data[offset] / 2d));
                offset += 1;
            }
            if ((flags & 0x04) != 0)
                offset += 2;
            if ((flags & 0x10) != 0)
                offset = ReadWheel(data, offset, values);
            if ((flags & 0x20) != 0)
                ReadCrank(data, offset, values);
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
