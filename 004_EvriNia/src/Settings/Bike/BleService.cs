/*
 * Handles two device messages. When a BlueGiga dongle is inserted, the logged-in user is offered a
 * switch to it. A pairing passkey request opens the passkey dialog. _passkeyDialogVisible is read
 * and written under _passkeyDialogLock and keeps a second request from opening another dialog
 * while one is shown.
 */
using alroVel;
using alroVel.Device.BLE;
using alroVel.Device.BlueGiga;
using alroVel.User;
using log4net;
using System.Reflection;
using EvriNia.Controls;
using EvriNia.Main.BackendErrors;
using Caliburn.Micro;

namespace EvriNia.Settings.Bike
{
    public class BleService
    {
        private readonly DialogService _dialogService;

        public BleService(DialogService dialogService)
        {
            _dialogService = dialogService;
        }

        bool _passkeyDialogVisible = false;
        private readonly static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private object _passkeyDialogLock = new object();

        public void Handle(dravivioDeviceBlueGigaInsertedMessage m)
        {
            var usersManager = IoC.Get<dravivioUsersManager>();

            // There is nothing to ask when no user is logged in or when BlueGiga use is already
            // switched on.
            if (usersManager.LoggedUser == null)
                return;

            if (usersManager.LoggedUser.DeviceManager.SwitchUseBlueGiga)
                return;

            // The switch is turned on only when the user answers Yes.
            if (_dialogService.ShowYesNoDialog(EvriNia.Main.BackendErrors.Resources.UseBlueGigaDialog, EvriNia.Main.BackendErrors.Resources.UseBlueGigaDialogTitle))
                usersManager.LoggedUser.DeviceManager.SwitchUseBlueGiga = true;
        }

        public void Handle(dravivioBlePairingPasskeyRequestMessage m)
        {
            bool _showBlePasskey;

            // A request that arrives while a dialog is shown is logged and dropped, not queued.
            lock (_passkeyDialogLock)
                _showBlePasskey = _passkeyDialogVisible;

            if (_showBlePasskey)
            {
                log.Warn("Another BlePasskeyView visible");
                return;
            }

            var viewModel = new BlePasskeyViewModel();
            viewModel.SetData(m.Device, m.Manager);

            lock (_passkeyDialogLock)
                _passkeyDialogVisible = true;

            // The finally block clears the flag whether ShowInDialog returns or throws, so later
            // requests can open the dialog again.
            try
            {
                BlePasskeyView.ShowInDialog(viewModel);
            }
            finally
            {
                lock (_passkeyDialogLock)
                    _passkeyDialogVisible = false;
            }
        }
    }
}
