using System.Linq;
using alroVel.Device;
using alroVel.Device.COM.KETTLER;
using alroVel.Device.IP;
using alroVel.Device.Trainer;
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
        private static dravivioDeviceAttributeValue Value(dravivioDevice device, dravivioAttribute attribute)
        {
            return device.GetCurrectValueByAttribute(attribute);
        }

        [Fact]
        public void KettlerOnASerialLineIsFoundIdentifiedReadAndTakesTheSetPower()
        {
            var type = new dravivioTrainerType { Id = 5, Name = "Trainer", Brand = "Kettler", TrainerClass = dravivioTrainerTypeClass.KETTLER_GENERAL };
            using (var kettler = new KettlerTrainer())
            {
                dravivioApplicationBackendConfig.ComPortNames = new[] { kettler.PortName };
                var manager = UserDevices();
                try
                {
                    // the ports are listed in the background: the first scan may come before them
                    var info = WaitFor(() =>
                    {
                        var found = manager.DiscoveredDevices.OfType<dravivioDeviceComInfoKettler>().FirstOrDefault();
                        if (found == null && !manager.ScanInProgress)
                            manager.ScanForNewDevices(type);
                        return found;
                    }, i => i != null, 60);
                    Assert.Equal(dravivioDeviceComKettlerType.E3, info.KettlerType);
                    Assert.Equal("KE0042", info.DeviceID.IDValue);
                    Assert.Equal(kettler.PortName, info.ComPortName);
                    WaitFor(() => manager.ScanInProgress, scanning => !scanning);

                    var device = manager.CreateDevice(info);
                    manager.Trainer = new dravivioDeviceTrainer(type, manager);
                    Assert.Same(device, manager.Trainer.ResistanceControllerDevice);
                    WaitFor(() => device.ConnectionStatus, s => s == dravivioDeviceConnectionStatus.Connected, 30);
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
                dravivioApplicationBackendConfig.Cyclus2Address = "127.0.0.1";
                var manager = UserDevices();
                try
                {
                    Assert.True(manager.ScanForNewDevices(type));
                    WaitFor(() => manager.ScanInProgress, scanning => !scanning);
                    var info = Assert.IsAssignableFrom<dravivioDeviceIPInfo>(Assert.Single(manager.DiscoveredDevices));
                    Assert.Equal("127.0.0.1", info.IPAddress);

                    var device = manager.CreateDevice(info);
                    manager.Trainer = new dravivioDeviceTrainer(type, manager);
                    Assert.Same(device, manager.Trainer.ResistanceControllerDevice);
                    WaitFor(() => Value(device, dravivioAttribute.Cadence), v => v?.Value == 90, 30);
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
