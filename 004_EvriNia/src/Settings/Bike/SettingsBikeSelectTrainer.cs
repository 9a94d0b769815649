/*
 * Opens the trainer picker as a modal InfoWindow for a user and saves the user once the window
 * closes.
 */
using alroVel;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.User;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    public static class BikeSettingsUtil
    {
        public static void SelectTrainer(dravivioUser user)
        {
            // Both the user and its device manager are required; the manager is handed to the
            // picker's view model before the window is shown.
            Preconditions.CheckArgumentNotNull(user, "user");

            dravivioDeviceMainManager dravivioManager = user.DeviceManager;
            Preconditions.CheckArgumentNotNull(dravivioManager, "user.DeviceManager");

            SelectTrainerView selectView = new SelectTrainerView();
            (selectView.GetBindModel() as SelectTrainerViewModel).SetManager(dravivioManager);

            var selectDialog = new InfoWindow()
            {
                Title = Resources.btnSelectTrainer,
                MainContent = selectView
            };


            selectDialog.SetIconPath("vt_trainer");
            selectDialog.ShowDialog();

            // Runs after ShowDialog returns, so the user is saved without synchronization every
            // time the dialog closes, whether or not a trainer was chosen.
            user.SaveWithoutSynchronization();
        }
    }
}
