/*
 * Exercises the user's device manager with the mock trainer simulator. It covers scanning,
 * connecting and reading values, restoring devices from the bike's configuration, trainer
 * commands, roll-down calibration and the trainer catalogue. WaitFor, UserDevices and
 * ConnectSimulator are shared helpers, and DeviceTransportTests imports them statically. Each test
 * gets its manager through a dravivioUser with the device manager enabled, then polls for values
 * and status changes instead of expecting them at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Device;
using alroVel.Device.Command;
using alroVel.Device.Controller;
using alroVel.Device.Mock;
using alroVel.Device.Trainer;
using alroVel.Device.ValueReader;
using alroVel.User;
using Xunit;
using static alroVel.Device.Controller.dravivioDeviceRollDownCalibrationController;

namespace alroVel.Tests
{
    /// <summary>
    /// The user's devices as dravivioUser builds them: the main device manager, the trainer simulator, the device tools.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class DeviceTests
    {
        /// <summary>
        /// The first trainer type from the mock factory; tests scan for it and build the trainer
        /// from it.
        /// </summary>
        private static readonly dravivioTrainerType Simulator = dravivioMockTrainerTypeFactory.CreateTrainerTypes()[0];

        /// <summary>
        /// Reads the value, then rereads it every 50 ms until done accepts it or the timeout
        /// passes. It then asserts done on the last value read, so a timeout fails with that value
        /// in the message, and returns that value. A value already done returns without sleeping.
        /// </summary>
        internal static T WaitFor<T>(Func<T> get, Func<T, bool> done, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            T value = get();
            while (!done(value) && DateTime.Now < end)
            {
                Thread.Sleep(50);
                value = get();
            }
            Assert.True(done(value), "timed out, last value " + value);
            return value;
        }

        internal static dravivioDeviceMainManager UserDevices()
        {
            var user = new dravivioUser();
            user.SetDeviceManagerEnable(true);
            return user.DeviceManager;
        }

        /// <summary>Scans for the simulator, creates the devices found with attributes and sets the trainer of that type.</summary>
        internal static dravivioDevice[] ConnectSimulator(dravivioDeviceMainManager manager)
        {
            Assert.True(manager.ScanForNewDevices(Simulator));
            WaitFor(() => manager.ScanInProgress, scanning => !scanning);
            // Only discovered entries that support some attribute become devices. The trainer is
            // set after they exist, and the tests then find the created device as its resistance
            // controller.
            var devices = manager.DiscoveredDevices.Where(i => i.SupportedAttributes.Count > 0).Select(manager.CreateDevice).ToArray();
            manager.Trainer = new dravivioDeviceTrainer(Simulator, manager);
            return devices;
        }

        [Fact]
        public void SimulatorTrainerIsFoundAndConnectedItsValuesReachTheReaderAndTheBikeKeepsIt()
        {
            var user = new dravivioUser();
            user.SetDeviceManagerEnable(true);
            var manager = user.DeviceManager;

            // With MockDeviceAsReal off, the scan yields one device and the trainer reports
            // IsMock.
            var trainer = Assert.Single(ConnectSimulator(manager));
            Assert.Equal(dravivioDeviceConnectionStatus.Connected, trainer.ConnectionStatus);
            Assert.Same(trainer, manager.Trainer.ResistanceControllerDevice);
            Assert.True(manager.Trainer.IsMock);
            using (var reader = new dravivioDeviceIndoorValuesReader(manager, manager.Trainer))
            {
                foreach (var attribute in new[] { dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.Speed })
                {
                    // Each attribute must arrive valid, through the reader, from the trainer
                    // device itself.
                    WaitFor(() => reader.GetCurrectValueByAttribute(attribute), v => v != null && v.IsValid && v.Device == trainer);
                }
            }

            // the next start of the devices restores the trainer from the bike's device configuration
            user.SetDeviceManagerEnable(false);
            user.SetDeviceManagerEnable(true);
            // A new manager replaces the old one, so the test reads it from the user again.
            manager = user.DeviceManager;
            var restored = Assert.Single(manager.Devices);
            Assert.Equal(trainer.DeviceInfo.DeviceID.IDValue, restored.DeviceInfo.DeviceID.IDValue);
            Assert.Same(restored, manager.Trainer.ResistanceControllerDevice);

            // Destroying the device also clears the trainer's resistance controller and removes
            // the device from the bike's saved configuration.
            Assert.True(manager.DestroyDevice(restored));
            Assert.Empty(manager.Devices);
            Assert.Null(manager.Trainer.ResistanceControllerDevice);
            Assert.Empty(user.Bike.DeviceConfiguration.Devices);
        }

        [Fact]
        public void OfTwoSourcesTheHigherPriorityWinsUntilItsValueIsStale()
        {
            // A static switch shared by every test in the collection, so it is reset in finally.
            // With it on, the simulator yields several devices and the trainer is no longer a
            // mock.
            dravivioApplicationBackendConfig.MockDeviceAsReal = true;
            try
            {
                var manager = UserDevices();
                var devices = ConnectSimulator(manager);
                Assert.False(manager.Trainer.IsMock);
                var trainer = manager.Trainer.ResistanceControllerDevice;
                // The power meter is the non-trainer device that supports Power.
                var powerMeter = devices.Single(d => !d.DeviceInfo.IsTrainer && d.DeviceInfo.SupportedAttributes.Contains(dravivioAttribute.Power));
                using (var reader = new dravivioDeviceIndoorValuesReader(manager, manager.Trainer))
                {
                    // While the power meter keeps sending, its value wins over the trainer's.
                    WaitFor(() => reader.GetCurrectValueByAttribute(dravivioAttribute.Power), v => v != null && v.Device == powerMeter);

                    // the power meter stops sending: its last value goes stale and the trainer's power takes over
                    ((dravivioDeviceMockInfo)powerMeter.DeviceInfo).Power = -1;
                    // Given up to 30 s for the power meter's last value to go stale.
                    WaitFor(() => reader.GetCurrectValueByAttribute(dravivioAttribute.Power), v => v != null && v.Device == trainer, 30);
                }
            }
            finally
            {
                dravivioApplicationBackendConfig.MockDeviceAsReal = false;
            }
        }

        [Fact]
        public void TrainerTakesPowerAndSlopeAndRefusesWhatItCannotDo()
        {
            var manager = UserDevices();
            var device = Assert.Single(ConnectSimulator(manager));
            var trainer = manager.Trainer;
            Assert.Same(device, trainer.ResistanceControllerDevice);
            // The simulator is controllable, so the power and slope commands below are expected to
            // start.
            Assert.Equal(dravivioDeviceTrainerMode.Controllable, trainer.ControlType);

            Assert.True(trainer.SetPower(200));
            Assert.True(trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.SlopeControl));
            Assert.True(trainer.SetSlope(4, null, null));
            Assert.True(trainer.GetSelectedResistanceMode(out var mode));
            Assert.Equal(dravivioDeviceTrainerControlMode.SlopeControl, mode);

            // a command the device does not know does not start; one it cannot run now ends with its reason
            Assert.Null(new dravivioDeviceCommand(dravivioDeviceCommandType.GetCrankLength).StartOnDeviceSynchronously(device, TimeSpan.Zero));
            var stop = new dravivioDeviceCommand(dravivioDeviceCommandType.StopRollDownCalibration).StartOnDeviceSynchronously(device, TimeSpan.Zero);
            Assert.Equal("calibration is not running", Assert.IsType<dravivioDeviceCommandFailResult>(stop).ErrorMessage);
        }

        [Fact]
        public void RollDownCalibrationRunsThroughItsStatesAndPowerMeterZeroNeedsItsSupport()
        {
            var manager = UserDevices();
            var device = Assert.Single(ConnectSimulator(manager));

            // Disposes the calibration controller before the power meter controller is built on
            // the same device.
            using (var calibration = new dravivioDeviceRollDownCalibrationController(manager.Trainer.ResistanceControllerDevice))
            {
                Assert.True(calibration.ValidDevice);
                Assert.Equal(dravivioDeviceRollDownCalibrationStatus.Idle, calibration.Status);
                Assert.True(calibration.BeginStartCalibration());
                var seen = new List<dravivioDeviceRollDownCalibrationStatus>();
                // Records only changes of status, so repeated reads while polling collapse to one
                // entry; the wait ends at Success or Failed, up to 60 s.
                var last = WaitFor(() =>
                {
                    var status = calibration.Status;
                    if (seen.Count == 0 || seen[seen.Count - 1] != status)
                        seen.Add(status);
                    return status;
                }, s => s == dravivioDeviceRollDownCalibrationStatus.Success || s == dravivioDeviceRollDownCalibrationStatus.Failed, 60);
                // Leading Idle entries are skipped, since polling may begin before the controller
                // leaves Idle; after them the order must be waiting, sprint, rolling, then the end
                // state.
                Assert.Equal(new[]
                {
                    dravivioDeviceRollDownCalibrationStatus.WaitingStartOfCalibration,
                    dravivioDeviceRollDownCalibrationStatus.Sprint,
                    dravivioDeviceRollDownCalibrationStatus.Rolling,
                    last
                }, seen.SkipWhile(s => s == dravivioDeviceRollDownCalibrationStatus.Idle));
                // IsRollDownValid holds exactly when the run ended in Success.
                Assert.Equal(last == dravivioDeviceRollDownCalibrationStatus.Success, calibration.IsRollDownValid);
            }

            // the simulator has no power meter zero: the tool does not take it
            var powerMeter = new dravivioDevicePowerMeterController(device);
            Assert.False(powerMeter.ValidDevice);
            Assert.False(powerMeter.BeginSetManualZero());
        }

        [Fact]
        public async Task TrainerCatalogueLoadsTheDefaultListOfflineAndSynchronizesFromTheServer()
        {
            using (var api = new TestApiServer())
            {
                var trainers = new dravivioTrainerFileBasedManager();
                var other = trainers.GetTrainerTypesByBrand(dravivioTrainerType.BRAND_OTHER);
                Assert.Contains(other, t => t.TrainerClass == dravivioTrainerTypeClass.MOCK);
                Assert.NotNull(other.Single(t => t.Name == "Fluid Trainer").PowerCurve);
                Assert.DoesNotContain(trainers.GetBrands(), b => b.Name == "TalroDor");

                // Synchronizing against the test server adds the TalroDor brand, marked featured.
                Assert.True(await TestApiServer.Synchronize(trainers));
                Assert.Contains(trainers.GetBrands(), b => b.Name == "TalroDor" && b.Featured);

                api.Server.Dispose();
                // Built after the server is disposed, so anything it loads comes from local data.
                var offline = new dravivioTrainerFileBasedManager();
                var magnetic = offline.GetTrainerTypesByBrand(dravivioTrainerType.BRAND_OTHER).Single(t => t.Name == "Magnetic Trainer");
                Assert.Equal(dravivioTrainerTypeClass.CLASSIC_GENERAL, magnetic.TrainerClass);
                Assert.Equal("Level 3", magnetic.ResistanceLevel);
                // a classic trainer's power comes from the speed through its power curve (speed in m/s, curve in km/h)
                Assert.Equal(4.1 * 36 + 0.02 * 36 * 36 + 0.0004 * 36 * 36 * 36, new dravivioDeviceSpeedToPowerModel(magnetic).GetPowerForSpeed(10), 3);
            }
        }
    }
}
