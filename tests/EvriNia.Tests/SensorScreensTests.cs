using System;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.Device.Trainer;
using alroVel.Tests;
using alroVel.User;
using Caliburn.Micro;
using EvriNia.Settings.Bike;
using Xunit;

namespace EvriNia.Tests
{
    /// <summary>
    /// The tests of one xUnit collection run one at a time; these share the data directory and the
    /// static IoC.GetInstance.
    /// </summary>
    [Collection(TestDataDir.Collection)]
    public class SensorScreensTests
    {
        [Fact]
        public void SensorsListFindsTheMockTrainerAndCheckingItConnectsTheBikesTrainer()
        {
            using (new TestDataDir())
            {
                var messenger = new EventAggregator();
                // The screens look the messenger up through Caliburn's IoC; every other type
                // resolves to null here.
                IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger : null;
                var user = new dravivioUser();
                user.SetDeviceManagerEnable(true);
                var manager = user.DeviceManager;
                dravivioTrainerType simulator = dravivioMockTrainerTypeFactory.CreateTrainerTypes()[0];

                // the trainer picked in the trainer selection opens the list, which scans for its device
                var list = new SelectSensorsViewModel();
                list.SetData(manager, simulator);
                // SetData alone makes the picked type the trainer's, before Load starts the scan.
                Assert.Same(simulator, manager.Trainer.TrainerType);
                list.Load();
                // The wait also covers the scan's end, so Single sees the whole list and not just
                // the first device found.
                TestApp.WaitFor(() => list.Sensors.Any() && !manager.ScanInProgress);
                var trainer = Assert.Single(list.Sensors);
                Assert.False(trainer.Selected);

                // Checking connects at once: the status is asserted without waiting.
                trainer.Selected = true;
                Assert.Equal(dravivioDeviceConnectionStatus.Connected, trainer.Device.ConnectionStatus);
                Assert.Same(trainer.Device, manager.Trainer.ResistanceControllerDevice);
                list.Unload();

                // picked again, the list shows the trainer checked; unchecked, its device goes
                list = new SelectSensorsViewModel();
                list.SetData(manager, simulator);
                list.Load();
                // Loaded again, the list holds the connected device object itself and is read
                // without waiting.
                Assert.Same(trainer.Device, list.Sensors.First().Device);
                list.Sensors.First().Selected = false;
                // Unchecking removes the device from the manager, not only from the trainer.
                Assert.Empty(manager.Devices);
                Assert.Null(manager.Trainer.ResistanceControllerDevice);
                list.Unload();
            }
        }

        [Fact]
        public async Task TheTrainerPickedInTheTrainerSelectionIsTheBikesTrainerAfterARestart()
        {
            using (var app = new TestApp())
            {
                dravivioUser user = await app.SignIn();
                var trainers = new dravivioTrainerFileBasedManager();
                Assert.True(await TestApiServer.Synchronize(trainers));

                // the brand's trainers listed, the one picked goes to the sensors list, which makes it the bike's trainer;
                // the user is saved when the selection's window closes
                var selection = new SelectTrainerViewModel(trainers);
                selection.SetManager(user.DeviceManager);
                selection.SelectBrand(selection.Brands.Single(b => b.Name == "Other"));
                dravivioTrainerType fluid = selection.Trainers.Single(t => t.Name == "Fluid Trainer");
                new SelectSensorsViewModel().SetData(user.DeviceManager, fluid);
                user.SaveWithoutSynchronization();
                user.SetDeviceManagerEnable(false);

                // the next start reads the user back: the bike's trainer is the fluid trainer with its power curve
                var users = new dravivioUserFileBasedManager();
                users.LoggedUser = users.GetUserById(user.Id);
                dravivioDeviceTrainer trainer = users.LoggedUser.DeviceManager.Trainer;
                Assert.Equal(fluid.Id, trainer.TrainerType.Id);
                Assert.True(trainer.GetPowerFromSpeed(10, out double power));
                Assert.Equal(210.8, power, 1);
                users.LoggedUser = null;
            }
        }
    }
}
