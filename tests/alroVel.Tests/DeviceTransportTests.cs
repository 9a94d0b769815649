using System.Linq;
using alroVel.Device;
using alroVel.Device.ANT;
using alroVel.Device.BlueGiga;
using alroVel.Device.COM.KETTLER;
using alroVel.Device.IP;
using alroVel.Device.Trainer;
using ANT_Managed_Library;
using BLED112;
using Cyclus2;
using Kettler;
using Xunit;
using static alroVel.Tests.DeviceTests;

namespace alroVel.Tests
{
    /// <summary>
    /// Trainers on the other transports the main device manager registers, each against its stand-in.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class DeviceTransportTests
    {
        /// <summary>
        /// Trainer type of the Kettler class, used to scan for and build the Kettler trainer; the
        /// Cyclus2 test also builds its trainer with it.
        /// </summary>
        internal static readonly dravivioTrainerType KettlerType = new dravivioTrainerType { Id = 5, Name = "Trainer", Brand = "Kettler", TrainerClass = dravivioTrainerTypeClass.KETTLER_GENERAL };

        /// <summary>Scans once for the Kettler on the listed COM ports.</summary>
        internal static dravivioDeviceComInfoKettler FindKettler(dravivioDeviceMainManager manager)
        {
            Assert.True(manager.ScanForNewDevices(KettlerType));
            // Waits up to 60 s for the Kettler to appear, then for the scan to end before
            // returning.
            var info = WaitFor(() => manager.DiscoveredDevices.OfType<dravivioDeviceComInfoKettler>().FirstOrDefault(), i => i != null, 60);
            WaitFor(() => manager.ScanInProgress, scanning => !scanning);
            return info;
        }

        private static dravivioDeviceAttributeValue Value(dravivioDevice device, dravivioAttribute attribute)
        {
            return device.GetCurrectValueByAttribute(attribute);
        }

        [Fact]
        public void AntPlusTrainerAndHeartRateStrapGiveTheirValuesAndTheTrainerTakesTheTargetPowerPage()
        {
            const ushort trainerNumber = 4242, strapNumber = 77;
            var type = new dravivioTrainerType { Id = 2, Name = "Smart Trainer (ANT+ FE-C)", Brand = "Other", TrainerClass = dravivioTrainerTypeClass.SMART_ANTFEC_ONLY };
            // FE-C general page (speed 8.5 m/s), trainer page (85 rpm, 210 W); heart rate page (142 bpm)
            var general = new byte[] { 0x10, 25, 0, 0, 0x34, 0x21, 0xFF, 0 };
            // On the trainer page, byte 2 is the cadence, 85, and byte 5 is the low byte of the
            // power, 210.
            var trainerData = new byte[] { 0x19, 1, 85, 0, 0, 210, 0, 0 };
            // The heart rate is the last byte, 142.
            var heartRate = new byte[] { 0, 0xFF, 0xFF, 0xFF, 0, 0, 1, 142 };
            // Sends all three pages once; the polls below call it every time, so the devices keep
            // hearing them while the test waits.
            void InRange()
            {
                ANT_Common.Transmit(trainerNumber, dravivioDeviceAntDefine.ANT_DEVICE_TYPE_FITNESS_EQUIPMENT, 5, general);
                ANT_Common.Transmit(trainerNumber, dravivioDeviceAntDefine.ANT_DEVICE_TYPE_FITNESS_EQUIPMENT, 5, trainerData);
                ANT_Common.Transmit(strapNumber, dravivioDeviceAntDefine.ANT_DEVICE_TYPE_HEARTRATE, 1, heartRate);
            }

            // One simulated stick is plugged in before the manager is built; finally unplugs it
            // for later tests.
            ANT_Common.SticksPlugged = 1;
            var manager = UserDevices();
            try
            {
                WaitFor(() => manager.ANTManager.ANTSticksCount, n => n == 1);
                Assert.True(manager.ScanForNewDevices(type));
                // The scan must find two entries, the trainer and the strap.
                var found = WaitFor(() => { InRange(); return manager.DiscoveredDevices; }, d => d.Length == 2);
                manager.StopScanningDevices();
                Assert.False(manager.ANTManager.ScanInProgress);
                var trainer = manager.CreateDevice(found.Single(i => i.IsTrainer));
                var strap = manager.CreateDevice(found.Single(i => !i.IsTrainer));
                // Set after the devices exist, the trainer picks up the created FE-C device as its
                // resistance controller.
                manager.Trainer = new dravivioDeviceTrainer(type, manager);
                Assert.Same(trainer, manager.Trainer.ResistanceControllerDevice);

                // each device listens on a channel of its own
                WaitFor(() => { InRange(); return Value(strap, dravivioAttribute.HeartRate); }, v => v?.Value == 142);
                Assert.Equal(dravivioDeviceConnectionStatus.Connected, trainer.ConnectionStatus);
                Assert.Equal(210, Value(trainer, dravivioAttribute.Power).Value);
                Assert.Equal(85, Value(trainer, dravivioAttribute.Cadence).Value);
                Assert.Equal(8.5, Value(trainer, dravivioAttribute.Speed).Value, 3);

                Assert.True(manager.Trainer.SetPower(250));
                // Page 49 is the FE-C target power page; bytes 6-7 hold power little-endian in
                // 0.25 W steps, so 250 W is sent as 1000.
                WaitFor(() => { InRange(); return ANT_Common.Received(trainerNumber).LastOrDefault(p => p[0] == 49); }, p => p != null && (p[6] | p[7] << 8) == 250 * 4);
            }
            finally
            {
                manager.Dispose();
                ANT_Common.SticksPlugged = 0;
            }
        }

        [Fact]
        public void BluegigaDongleFindsAHeartRateStrapConnectsToItAndReadsItsNotifications()
        {
            var type = new dravivioTrainerType { Id = 3, Name = "Smart Trainer (FTMS)", Brand = "Other", TrainerClass = dravivioTrainerTypeClass.FTMS_SMART };
            // A peripheral with a 6-byte address that offers the heart rate service 0x180D with
            // its measurement characteristic 0x2A37.
            var strap = new Peripheral(new byte[] { 6, 5, 4, 3, 2, 1 }, "HRM strap", (0x180D, new ushort[] { 0x2A37 }));
            using (var dongle = new Bled112Dongle())
            {
                dongle.Add(strap);
                // Points the manager at the fake dongle's port through static configuration;
                // finally sets it back to null.
                dravivioApplicationBackendConfig.BlueGigaPortName = dongle.PortName;
                var manager = UserDevices();
                try
                {
                    manager.SwitchUseBlueGiga = true;
                    // Bluegiga use is switched on, and scanning waits until the manager sees the
                    // dongle inserted.
                    WaitFor(() => manager.BlueGiga.IsBlueGigaInserted, inserted => inserted);
                    Assert.True(manager.ScanForNewDevices(type));
                    var info = WaitFor(() => manager.DiscoveredDevices.OfType<dravivioDeviceInfoBlueGiga>().FirstOrDefault(), i => i != null);
                    Assert.Equal("HRM strap", info.Name);
                    // The strap is found by a scan with a trainer type, but not as a trainer, and
                    // its service gives it heart rate support.
                    Assert.False(info.IsTrainer);
                    Assert.Contains(dravivioAttribute.HeartRate, info.SupportedAttributes);
                    manager.StopScanningDevices();

                    var device = manager.CreateDevice(info);
                    WaitFor(() => device.ConnectionStatus, s => s == dravivioDeviceConnectionStatus.Connected, 30);
                    // A flags byte of 0 means an 8-bit heart rate, so 142 bpm; the notification is
                    // sent again on every poll.
                    WaitFor(() => { dongle.Notify(strap, 0x2A37, new byte[] { 0, 142 }); return Value(device, dravivioAttribute.HeartRate); }, v => v?.Value == 142);
                }
                finally
                {
                    manager.SwitchUseBlueGiga = false;
                    manager.Dispose();
                    dravivioApplicationBackendConfig.BlueGigaPortName = null;
                }
            }
        }

        [Fact]
        public void KettlerOnASerialLineIsFoundIdentifiedReadAndTakesTheSetPower()
        {
            using (var kettler = new KettlerTrainer())
            {
                dravivioApplicationBackendConfig.ComPortNames = new[] { kettler.PortName };
                var manager = UserDevices();
                try
                {
                    var info = FindKettler(manager);
                    Assert.Equal(dravivioDeviceComKettlerType.E3, info.KettlerType);
                    Assert.Equal("KE0042", info.DeviceID.IDValue);
                    Assert.Equal(kettler.PortName, info.ComPortName);

                    var device = manager.CreateDevice(info);
                    manager.Trainer = new dravivioDeviceTrainer(KettlerType, manager);
                    Assert.Same(device, manager.Trainer.ResistanceControllerDevice);
                    WaitFor(() => device.ConnectionStatus, s => s == dravivioDeviceConnectionStatus.Connected, 30);
                    // Cadence 90 arriving shows the connection is reading data.
                    WaitFor(() => Value(device, dravivioAttribute.Cadence), v => v?.Value == 90);

                    Assert.True(manager.Trainer.SetPower(150));
                    WaitFor(() => kettler.Power, p => p == 150);
                    WaitFor(() => Value(device, dravivioAttribute.Power), v => v?.Value == 150);
                }
                finally
                {
                    manager.Dispose();
                    dravivioApplicationBackendConfig.ComPortNames = null;
                }
            }
        }

        [Fact]
        public void Cyclus2OnTheNetworkConnectsIsReadAndTakesTheSetPower()
        {
            var type = new dravivioTrainerType { Id = 6, Name = "Cyclus2", Brand = "Cyclus2", TrainerClass = dravivioTrainerTypeClass.CYCLUS2_GENERAL };
            using (var cyclus = new Cyclus2Ergometer())
            {
                // Points the Cyclus2 address at loopback; finally sets it back to its earlier
                // value.
                dravivioApplicationBackendConfig.Cyclus2Address = "127.0.0.1";
                var manager = UserDevices();
                try
                {
                    Assert.True(manager.ScanForNewDevices(type));
                    WaitFor(() => manager.ScanInProgress, scanning => !scanning);
                    // Exactly one network device is discovered, at that address.
                    var info = Assert.IsAssignableFrom<dravivioDeviceIPInfo>(Assert.Single(manager.DiscoveredDevices));
                    Assert.Equal("127.0.0.1", info.IPAddress);

                    var device = manager.CreateDevice(info);
                    manager.Trainer = new dravivioDeviceTrainer(KettlerType, manager);
                    Assert.Same(device, manager.Trainer.ResistanceControllerDevice);
                    WaitFor(() => Value(device, dravivioAttribute.Cadence), v => v?.Value == 90, 30);
                    // Once cadence has arrived, heart rate 130 is read from the same device.
                    Assert.Equal(130, Value(device, dravivioAttribute.HeartRate).Value);

                    Assert.True(manager.Trainer.SetPower(180));
                    WaitFor(() => cyclus.TargetPower, p => p == 180, 30);
                    WaitFor(() => Value(device, dravivioAttribute.Power), v => v?.Value == 180);
                }
                finally
                {
                    manager.Dispose();
                    dravivioApplicationBackendConfig.Cyclus2Address = "192.168.0.1";
                }
            }
        }
    }
}
