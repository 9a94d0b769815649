/*
 * Drives the dialog where the user types a numeric passkey for a Bluetooth LE pairing request.
 * SetData must run before the view loads. Loading attaches the bonding and connection handlers,
 * Confirm forwards the parsed passkey to the bondable device, and either a BondingFinished event
 * or a switch to Connected closes the dialog. On unload, if bonding neither finished nor left the
 * device bonded, a disconnected device is removed from its manager, the owning user is saved and
 * an error notification is published. The bondingFinished flag is shared by the event handler,
 * Close and that unload check.
 */
using System;
using alroVel;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.User;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Settings.Bike
{
    public class BlePasskeyViewModel : ViewModelBase
    {        
        private readonly dravivioUsersManager usersManager;
        /// <summary>
        /// bondableDevice and device normally hold the same object seen through two types;
        /// SetTestData fills only bondableDevice and leaves device and deviceManager null.
        /// </summary>
        private dravivioIBleBondableDevice bondableDevice;
        private dravivioDevice device;
        private dravivioDeviceManager deviceManager;

        public BlePasskeyViewModel()
        {
            usersManager = IoC.Get<dravivioUsersManager>();
        }

        public IInfoWindow InfoWindow { private get; set; }

        public string EnterPasskeyText
        {
            // device is null until SetData runs, and then the null-conditional passes null as the
            // format argument.
            get { return string.Format(Resources.txtBlePasskey, device?.DeviceInfo.Name); }
        }

        private string _passkeyGui;
        public string PasskeyGui
        {
            get { return _passkeyGui; }
            set
            {
                _passkeyGui = value;
                NotifyOfPropertyChange("PasskeyGui");

                // The finally block raises CanConfirm even when parsing throws, so the Caliburn
                // guard for Confirm is refreshed on every edit.
                try
                {
                    ParsePasskey(_passkeyGui, out _passkey);
                }
                finally
                {
                    NotifyOfPropertyChange("CanConfirm");
                }
            }
        }

        private Nullable<UInt32> _passkey;

        public bool CanConfirm
        {
            get { return _passkey.HasValue; }
        }

        /// <summary>
        /// Because passkey is an out parameter that the caller binds to a field, the null written
        /// first is already stored in that field. If a validation call then throws, the field stays
        /// null and CanConfirm reads false. For input "1234" the field ends as 1234.
        /// </summary>
        public static void ParsePasskey(string s, out Nullable<UInt32> passkey)
        {
            passkey = null;

            UInt32 result;
            if (!UInt32.TryParse(s, out result))
                Validations.ThrowNotNumber();

            if (result < 0)
                Validations.ThrowNotNumber();

            passkey = result;
        }

        /// <summary>
        /// The device must be non-null and also a dravivioDevice, because the cast below depends on
        /// that check.
        /// </summary>
        public void SetData(dravivioIBleBondableDevice device, dravivioDeviceManager deviceManager)
        {
            Preconditions.CheckArgumentNotNull(device, "device");
            Preconditions.CheckArgumentNotNull(deviceManager, "deviceManager");
            Preconditions.CheckArgument(device is dravivioDevice,
                                        String.Format("{0} is not {1}", "device", typeof(dravivioDevice)));

            bondableDevice = device;
            this.device = ((dravivioDevice)device);
            this.deviceManager = deviceManager;
        }

        public void SetTestData(dravivioIBleBondableDevice device)
        {
            Preconditions.CheckArgumentNotNull(device, "device");
            bondableDevice = device;
        }        

        /// <summary>
        /// Only Device_BondingFinished sets this flag; Close and CheckStatusAndNotifyError read it
        /// to skip the cancel and error paths.
        /// </summary>
        private bool bondingFinished = false;

        public void Confirm()
        {
            InfoWindow.ProgressVisible = true;
            EnterPairingPasskey();
        }

        public void Close()
        {
            // While pairing is still pending, the request is answered with passkey 0 before the
            // window closes.
            if (!bondingFinished)
                bondableDevice.EnterPairingPasskey(0);
            InfoWindow.ProgressVisible = false;
            InfoWindow.Close();
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            SubscribeDeviceEvents();
        }

        protected override void DoUnload()
        {            
            // Handlers are detached first, so the status check below runs with no device event
            // callbacks attached.
            UnsubscribeDeviceEvents();
            CheckStatusAndNotifyError();
            base.DoUnload();
        }

        private void EnterPairingPasskey()
        {
            // With no parsed passkey nothing is sent, and the progress indicator that Confirm
            // turned on stays visible.
            if (!_passkey.HasValue)
                return;

            bondableDevice.EnterPairingPasskey(_passkey.Value);
        }

        private void CloseImmediately()
        {
            // With no view, or a view that is not a DispatcherObject, Close runs on the calling
            // thread; otherwise Close is handed to the view's dispatcher through
            // InvokeImmediately.
            var dispatcher = GetView() as DispatcherObject;
            if (dispatcher == null)
            {
                Close();
                return;
            }

            dispatcher.InvokeImmediately(Close);
        }

        private void SubscribeDeviceEvents()
        {
            bondableDevice.BondingFinished += Device_BondingFinished;

            // device is null after SetTestData, so in that case only the bonding event is
            // attached.
            if (device == null)
                return;

            device.ConnectionStatusChanged += Device_ConnectionStatusChanged;
        }

        private void UnsubscribeDeviceEvents()
        {
            bondableDevice.BondingFinished -= Device_BondingFinished;

            if (device == null)
                return;

            device.ConnectionStatusChanged -= Device_ConnectionStatusChanged;
        }

        private void CheckStatusAndNotifyError()
        {
            // A finished bonding or an already bonded device needs no cleanup and no error
            // message.
            if (bondingFinished || bondableDevice.IsBonded)
                return;

            if (device != null && device.ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
                DestroyDevice();

            // Finds another open InfoWindow, not this dialog's own window, to host the
            // notification; if there is none, a null holder is passed.
            var first =  Application.Current.Windows.OfType<InfoWindow>().
                Where(w=> w!= InfoWindow).
                FirstOrDefault();

            var notificationHolder = first?.GetNotificationControlHolder();

            _messenger.PublishOnUIThread(NotificationMessage.Error(String.Format(Resources.errBlePasskey, device?.Name) , notificationHolder));
        }

        private void DestroyDevice()
        {
            deviceManager.DestroyDevice(device);
            // Saves the first user whose BlueGiga or BLE manager is the manager the device was
            // just removed from.
            var user =
                usersManager.Users.Where(HasBondingDeviceManager).FirstOrDefault();

            user?.SaveWithoutSynchronization();
        }

        private bool HasBondingDeviceManager(dravivioUser user)
        {
            var dManager = user.DeviceManager;
            if (dManager == null)
                return false;

            return dManager.BlueGiga == deviceManager || dManager.BLEManager == deviceManager;
        }

        private void Device_ConnectionStatusChanged(dravivioDevice device)
        {
            if (device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected)
                CloseImmediately();
        }

        private void Device_BondingFinished(dravivioIBleBondableDevice device, bool success)
        {
            // The flag is set before closing, so Close sends no passkey 0 and the unload check
            // reports no error.
            bondingFinished = true;

            if (!success)
            {
                // A failed bonding also drops the connection before the dialog closes.
                this.device.Disconnect();
            }

            CloseImmediately();
        }
    }
}
