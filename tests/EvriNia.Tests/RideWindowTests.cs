/*
 * Rides a downloaded route on the simulator trainer and checks the live data panel.
 * ConnectSimulator, which the route screen tests also use, scans with the simulator type while
 * mock devices count as real. It then creates the sensors the scan found and sets the simulator as
 * trainer. The test starts a route training with the local rider and waits on the panel for time,
 * distance, power, cadence, heart rate and a lap.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using alroVel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.Device.Trainer;
using alroVel.Route;
using alroVel.Tests;
using alroVel.Training.Profile;
using alroVel.User;
using EvriNia.Training.CurrentDataPanel;
using Xunit;

namespace EvriNia.Tests
{
    [Collection(TestDataDir.Collection)]
    public class RideWindowTests
    {
        /// <summary>The simulator as the user's trainer, with the power and heart rate sensors it finds as real ones.</summary>
        internal static void ConnectSimulator(dravivioUser user)
        {
            user.SetDeviceManagerEnable(true);
            dravivioDeviceMainManager devices = user.DeviceManager;
            dravivioTrainerType simulator = dravivioMockTrainerTypeFactory.CreateTrainerTypes()[0];
            // Set only for the scan; the finally block clears the flag even when the scan
            // assertion fails, so other tests see it off.
            dravivioApplicationBackendConfig.MockDeviceAsReal = true;
            try
            {
                Assert.True(devices.ScanForNewDevices(simulator));
                TestApp.WaitFor(() => !devices.ScanInProgress);
            }
            finally
            {
                dravivioApplicationBackendConfig.MockDeviceAsReal = false;
            }
            // Only discovered devices with at least one supported attribute are created.
            foreach (var info in devices.DiscoveredDevices.Where(i => i.SupportedAttributes.Count > 0).ToArray())
                devices.CreateDevice(info);
            devices.Trainer = new dravivioDeviceTrainer(simulator, devices);
        }

        [Fact]
        public async Task LiveDataPanelShowsTheRidersValuesAsARouteIsRidden()
        {
            using (var app = new TestApp())
            {
                dravivioUser user = await app.SignIn();
                ConnectSimulator(user);
                dravivioRoute route = await new dravivioRouteFileBasedManager(user).GetOrDownloadRoute(1);
                var training = new dravivioTrainingProfile(route, false);
                var rider = new dravivioTrainingProfileLocalUser(training, user, new dravivioActivityFileBasedManager(user));
                training.AddMember(rider);
                var panel = new CurrentDataPanelViewModel(rider, training);
                Assert.True(training.Start());

                // Waits for 3 s of ride time and more than 0.005 km, that is 5 m, on the panel.
                TestApp.WaitFor(() => panel.RideTime.Current >= TimeSpan.FromSeconds(3) && panel.DistanceWork.Distance > 0.005);
                Assert.True(panel.Power.Current > 0);
                Assert.True(panel.Power.FTP > 0);
                Assert.True(panel.Power.Avg > 0 && panel.Power.Max >= panel.Power.Avg);
                Assert.True(panel.Cadence.Current > 0);
                Assert.True(panel.HeartRate.Current > 0 && panel.HeartRate.Max > 0);
                double shown = panel.DistanceWork.Distance;
                // The panel's kilometres are checked against the rider's metres divided by 1000;
                // the rider may have moved on since the panel value was read.
                Assert.InRange(shown, 0.005, rider.Distance / 1000);     // in km, as the rider rode it
                Assert.True(panel.DistanceWork.Work > 0);

                // Once a lap is created, the panel's previous lap time must turn positive.
                Assert.True(rider.CreateLap());
                TestApp.WaitFor(() => panel.Lap.Previous > TimeSpan.Zero);
                // End and Dispose close the training before the test app is disposed.
                Assert.True(training.End());
                training.Dispose();
            }
        }
    }
}
