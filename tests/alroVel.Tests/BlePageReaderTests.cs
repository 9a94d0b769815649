/*
 * Feeds raw BLE heart rate and cycling power measurements to their readers and checks the values
 * they return.
 */
using System.Linq;
using alroVel.Device.PageReader.BLE;
using Xunit;

namespace alroVel.Tests
{
    public class BlePageReaderTests
    {
        [Fact]
        public void HeartRateAndPowerMeasurementsBecomeValues()
        {
            var heartRate = new dravivioDeviceBleHeartRateReader();
            // Flags 0x00 mean an 8-bit heart rate and 0x01 a 16-bit little-endian one, so 0x2C
            // 0x01 is 300.
            Assert.Equal(72, heartRate.ReceiveData(new byte[] { 0x00, 72 }).Single().Value);
            Assert.Equal(300, heartRate.ReceiveData(new byte[] { 0x01, 0x2C, 0x01 }).Single().Value);

            // flags: balance of the left pedal and crank revolutions; 250 W, 52 %, 10 then 11 revolutions 1 s (1024 ticks) apart
            var power = new dravivioDeviceBLEPowerReader();
            // Power 0x00FA is 250 W; balance byte 104 is in 1/2 % steps, so 52 %. A single packet
            // has no earlier revolution count, so no cadence comes out yet.
            var first = power.ReceiveData(new byte[] { 0x23, 0x00, 0xFA, 0x00, 104, 10, 0, 0x00, 0xFC });
            Assert.Equal(new[] { dravivioAttribute.Power, dravivioAttribute.PowerBalance }, first.Select(v => v.Attribute));
            Assert.Equal(new[] { 250d, 52d }, first.Select(v => v.Value));
            // The crank event time wraps from 0xFC00 (64512) to 0x0000: 65536 - 64512 = 1024
            // ticks, one revolution in 1 s, so 60 rpm.
            var second = power.ReceiveData(new byte[] { 0x23, 0x00, 0xFA, 0x00, 104, 11, 0, 0x00, 0x00 });
            Assert.Equal(60, second.Single(v => v.Attribute == dravivioAttribute.Cadence).Value, 6);
        }
    }
}
