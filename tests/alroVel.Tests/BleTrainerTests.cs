/*
 * Runs FtmsBleController, KineticSmartBleController and the DFU firmware update over
 * TestBleDevice, which records writes per characteristic and lets the test push notifications or
 * script answers. Each test builds the device with the characteristics its controller uses and
 * creates the controller on it. It then feeds bytes in and compares both the values read back and
 * the exact bytes written out. The firmware test also writes an Intel HEX file to the temp folder,
 * scripts a bootloader in Answer and deletes the file when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.BLE.BrinedexUpdateFW;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;
using alroVel.Device.Command;
using Xunit;
using static alroVel.Device.BLE.BrinedexUpdateFW.BrinedexDeviceUpdateController;

namespace alroVel.Tests
{
    /// <summary>
    /// The BLE trainers' protocols and the firmware update over a device in place of Windows' BLE.
    /// </summary>
    public class BleTrainerTests
    {
        /// <summary>
        /// Wraps a typed command and starts it on the device, returning whether it started.
        /// </summary>
        private static bool Start<T>(dravivioDevice device, dravivioDeviceCommandType type, T parameter)
        {
            return new dravivioDeviceCommand<T>(type, parameter).StartOnDevice(device);
        }

        [Fact]
        public void FtmsTrainerGivesPowerCadenceAndSpeedAndTakesTargetPowerAndSlope()
        {
            var controlPoint = BleApi.GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT;
            var device = new TestBleDevice(controlPoint, BleApi.GUID_CHAR_INDOOR_BIKE_DATA, BleApi.GUID_CHAR_FITNESS_MACHINE_FEATURE);
            new FtmsBleController(device);
            Thread.Sleep(1100); // a new target goes out a second after the last one at the soonest

            // targets: power and simulation parameters; the control is asked for and given
            device.Receive(BleApi.GUID_CHAR_FITNESS_MACHINE_FEATURE, new byte[] { 0, 0, 0, 0, 0x08, 0x20, 0, 0 });
            // The target part of the feature bytes, 0x00002008, sets bit 3 (power) and bit 13
            // (simulation); the write 0x00 is Request Control.
            Assert.Equal(new byte[] { 0x00 }, device.WritesTo(controlPoint).Last());
            // Each response is 0x80, the opcode answered and 0x01 for success: first Request
            // Control, then Set Target Power (0x05).
            device.Receive(controlPoint, new byte[] { 0x80, 0x00, 0x01 });
            device.Receive(controlPoint, new byte[] { 0x80, 0x05, 0x01 });

            Assert.True(Start(device, dravivioDeviceCommandType.SetPower, 250));
            // speed 30.00 km/h, cadence 90 rpm (0.5 rpm), power 250 W
            var bikeData = new byte[] { 0x44, 0x00, 0xB8, 0x0B, 0xB4, 0x00, 0xFA, 0x00 };
            // Flags 0x0044 set cadence and power present, and bit 0 clear keeps speed present.
            // That gives 0x0BB8 = 3000 × 0.01 km/h, 0x00B4 = 180 × 0.5 rpm and 0x00FA = 250 W.
            device.Receive(BleApi.GUID_CHAR_INDOOR_BIKE_DATA, bikeData);
            Assert.Equal(250, device.GetCurrectValueByAttribute(dravivioAttribute.Power).Value);
            Assert.Equal(90, device.GetCurrectValueByAttribute(dravivioAttribute.Cadence).Value);
            // Speed is held in m/s, so 30 km/h becomes 30 / 3.6.
            Assert.Equal(30 / 3.6, device.GetCurrectValueByAttribute(dravivioAttribute.Speed).Value, 6);
            // The last control point write is Set Target Power (0x05) with 250 as 0xFA 0x00.
            Assert.Equal(new byte[] { 0x05, 0xFA, 0x00 }, device.WritesTo(controlPoint).Last());
            device.Receive(controlPoint, new byte[] { 0x80, 0x05, 0x01 });

            // 4.5 % as 0.01 %, no wind, rolling resistance 0.004 (0.0001) and wind resistance 0.52 kg/m (0.01)
            Assert.True(Start(device, dravivioDeviceCommandType.SetResistanceControlType, dravivioDeviceTrainerControlMode.SlopeControl));
            Assert.True(Start(device, dravivioDeviceCommandType.SetSlope, 4.5f));
            device.Receive(BleApi.GUID_CHAR_INDOOR_BIKE_DATA, bikeData);
            // Opcode 0x11 sets the simulation parameters: wind 0x0000, grade 0x01C2 = 450, rolling
            // resistance 40 and wind resistance 52, in the units given above.
            Assert.Equal(new byte[] { 0x11, 0x00, 0x00, 0xC2, 0x01, 40, 52 }, device.WritesTo(controlPoint).Last());
        }

        [Fact]
        public void KineticTrainerDataBecomesValuesAndItGetsItsResistance()
        {
            var device = new TestBleDevice(BleApi.GUID_CHAR_KINETIC_SMART_PowerUuid, BleApi.GUID_CHAR_KINETIC_SMART_ControlPointUuid, BleApi.GUID_CHAR_MODEL_SYSTEMID);
            // Gives the system ID characteristic a value before the controller is created.
            device.Values[BleApi.GUID_CHAR_MODEL_SYSTEMID] = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            new KineticSmartBleController(device);

            // 200 W, 32.40 km/h, 85 rpm
            device.Receive(BleApi.GUID_CHAR_KINETIC_SMART_PowerUuid, new byte[] { 200, 0, 0xA8, 0x0C, 85 });

            Assert.Equal(200, device.GetCurrectValueByAttribute(dravivioAttribute.Power).Value);
            // 0x0CA8 is 3240, so 32.40 km/h, which is 9 m/s.
            Assert.Equal(9, device.GetCurrectValueByAttribute(dravivioAttribute.Speed).Value, 3);
            Assert.Equal(85, device.GetCurrectValueByAttribute(dravivioAttribute.Cadence).Value);
            // The only control point write is the erg-mode data for 100, built by the same
            // SmartControl helper.
            Assert.Equal(Kinetic.SmartControl.SetErgModeCommandData(100), device.WritesTo(BleApi.GUID_CHAR_KINETIC_SMART_ControlPointUuid).Single());
        }

        /// <summary>
        /// Builds one Intel HEX record: byte count, 16-bit address high byte first, record type,
        /// data, then a checksum that makes all bytes sum to zero mod 256. For type 4 with data 00
        /// 00 the bytes sum to 6, so the checksum is 0xFA and the line is :020000040000FA.
        /// </summary>
        private static string HexRecord(int address, byte type, byte[] data)
        {
            var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToList();
            bytes.Add((byte)-bytes.Sum(b => b));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        [Fact]
        public void RadioFirmwareOfADeviceInItsBootModeGoesThroughTheDfuStepsInOrder()
        {
            var controlPoint = BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint;
            var packet = BleApi.GUID_CHAR_NORDIC_DFU_Packet;
            var image = Enumerable.Range(0, 13 * 16).Select(i => (byte)(i * 7)).ToArray();
            // The file has an extended address record of 0, then 13 data records of 16 bytes from
            // 0x1000 holding the 208-byte image, then an end-of-file record (:00000001FF).
            var lines = new List<string> { HexRecord(0, 4, new byte[] { 0, 0 }) };
            for (int i = 0; i < 13; i++)
                lines.Add(HexRecord(0x1000 + i * 16, 0, image.Skip(i * 16).Take(16).ToArray()));
            lines.Add(HexRecord(0, 1, new byte[0]));
            // A unique name in the temp folder; the finally block deletes it.
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "sydenor-dfu-" + Guid.NewGuid().ToString("N") + ".hex"));
            File.WriteAllLines(file.FullName, lines);

            // the DFU bootloader: answers Start DFU when the image's size has come, notes the packets every
            // interval the app asks for, answers the image's receipt and its validation
            var device = new TestBleDevice(controlPoint, packet);
            // State of the scripted bootloader: size stays -1 until the start packet arrives,
            // received counts image bytes, packets counts image writes, and interval is set by
            // opcode 8.
            int size = -1, received = 0, packets = 0, interval = 0;
            // A response notification: 0x10, the opcode answered, then 0x01 for success.
            Func<byte, KeyValuePair<Guid, byte[]>> response = op => new KeyValuePair<Guid, byte[]>(controlPoint, new byte[] { 0x10, op, 0x01 });
            device.Answer = (characteristic, data) =>
            {
                if (characteristic == packet && size < 0)
                {
                    // The first packet write is the start packet, and the application size is the
                    // 32-bit value at offset 8.
                    size = BitConverter.ToInt32(data, 8);
                    return new[] { response(1) };
                }
                if (characteristic == packet)
                {
                    received += data.Length;
                    // The write that completes the image gets the answer to Receive Image (3)
                    // instead of a receipt.
                    if (received == size)
                        return new[] { response(3) };
                    // Every interval-th packet gets a 0x11 receipt carrying the byte count so far.
                    // With 20-byte packets and an interval of 10, the tenth packet reports 200 and
                    // the eleventh completes all 208.
                    if (++packets % interval == 0)
                        return new[] { new KeyValuePair<Guid, byte[]>(controlPoint, new byte[] { 0x11 }.Concat(BitConverter.GetBytes(received)).ToArray()) };
                    return null;
                }
                // Opcode 8 sets the receipt interval from its next byte; of the other control
                // writes, only Validate (4) gets an answer.
                if (data[0] == 8)
                    interval = data[1];
                return data[0] == 4 ? new[] { response(4) } : null;
            };

            try
            {
                var update = new BrinedexDeviceUpdateController(device, "rider@example.com", "1.0");
                // The device in its boot mode shows up as needing an update, in radio recovery
                // mode.
                DeviceTests.WaitFor(() => update.Status, s => s == UpdateStatus.UpdateRequired);
                Assert.Equal(RecoveryModeType.RadioRecoveryMode, update.RecoveryMode);
                update.StartUpdateFirmware(null);
                DeviceTests.WaitFor(() => update.Status, s => s == UpdateStatus.FirmwareUpToDate);

                update.ConfirmManualUpdate(file, FWService.FirmwareType.Radio);
                // Waits for either end state, so an error fails the next assert instead of timing
                // out.
                DeviceTests.WaitFor(() => update.Status, s => s == UpdateStatus.UpdateCompletedWithoutReconnection || s == UpdateStatus.ErrorDuringUpdate, 30);

                Assert.Equal(UpdateStatus.UpdateCompletedWithoutReconnection, update.Status);
                // start the application's DFU, packet notification every 10 packets, receive, validate, activate
                Assert.Equal(new[] { "01-04", "08-0A-00", "03", "04", "05" }, device.WritesTo(controlPoint).Select(w => BitConverter.ToString(w)));
                var written = device.WritesTo(packet);
                // The start packet: eight zero bytes, then the image length as a little-endian
                // 32-bit value.
                Assert.Equal(new byte[8].Concat(BitConverter.GetBytes(image.Length)), written[0]);
                // The later packet writes, joined together, must equal the image, so all 208 bytes
                // from the HEX file went out in order.
                Assert.Equal(image, written.Skip(1).SelectMany(p => p));
                Assert.All(written.Skip(1), p => Assert.True(p.Length <= 20));
                Assert.True(update.WriteProgress > 0);
            }
            finally
            {
                file.Delete();
            }
        }
    }
}
