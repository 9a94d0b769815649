/*
 * Exposes three flags for the settings screen: whether an ANT stick is present, whether Bluetooth
 * LE is available, and whether BlueGiga is the chosen BLE path. Reload swaps the device manager.
 * It detaches handlers from the old manager, attaches them to the new one and recomputes every
 * flag, or clears all flags when the manager is null. Manager events keep the flags current until
 * unload detaches them.
 */
using alroVel;
using alroVel.Device;
using System;
using System.ComponentModel;

namespace EvriNia.Settings.Bike
{
    public class DeviceInterfacesViewModel : ViewModelBase
    {
        private bool isAnt;

        public bool IsAnt
        {
            get { return isAnt; }
            set
            {
                // Each setter returns early when the value is unchanged, so repeated assignments
                // raise no change notification.
                if (isAnt == value)
                    return;
                isAnt = value;
                NotifyOfPropertyChange("IsAnt");
            }
        }

        private bool isBle;

        public bool IsBle
        {
            get { return isBle; }
            set
            {
                if (isBle == value)
                    return;
                isBle = value;
                NotifyOfPropertyChange("IsBle");
            }
        }

        private bool isBlueGigaSwitched;
        public bool IsBlueGigaSwitched
        {
            get { return isBlueGigaSwitched; }
            set
            {
                if (isBlueGigaSwitched == value)
                    return;
                isBlueGigaSwitched = value;
                NotifyOfPropertyChange("IsBlueGigaSwitched");
            }
        }

        private dravivioDeviceMainManager _deviceManager;

        public void Reload(dravivioDeviceMainManager deviceManager)
        {
            // Handlers are detached before the field is replaced, so calling Reload again with the
            // same manager does not attach them twice.
            UnregisterDeviceManagerEvents();

            _deviceManager = deviceManager;

            RegisterDeviceManagerEvents();

            if (_deviceManager != null)
            {
                // The handlers are called directly to compute the initial state instead of waiting
                // for the first event.
                ANTManager_ANTStickEvent(null);
                BlueGigaOrBleChanged(this, EventArgs.Empty);
            }
            else
                ClearAttrs();
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // Reapplies the stored manager on each load, which re-attaches the handlers that
            // DoUnload removed.
            Reload(_deviceManager);
        }

        protected override void DoUnload()
        {
            base.DoUnload();
            UnregisterDeviceManagerEvents();
        }

        private void RegisterDeviceManagerEvents()
        {
            if (_deviceManager != null)
            {
                _deviceManager.ANTManager.ANTStickInserted +=
                        ANTManager_ANTStickEvent;

                _deviceManager.ANTManager.ANTStickRemoved +=
                       ANTManager_ANTStickEvent;

                _deviceManager.BLEManager.BleStateChanged +=
                    BlueGigaOrBleChanged;

                _deviceManager.BlueGiga.BlueGigaInsertedOrEjected +=
                    BlueGigaOrBleChanged;

                // Changes to the manager's SwitchUseBlueGiga property reach this view model
                // through this handler.
                _deviceManager.PropertyChanged +=  _deviceManager_PropertyChanged;
                                
            }
        }

        private void UnregisterDeviceManagerEvents()
        {
            if (_deviceManager != null)
            {
                _deviceManager.ANTManager.ANTStickInserted -=
                    ANTManager_ANTStickEvent;

                _deviceManager.ANTManager.ANTStickRemoved -=
                   ANTManager_ANTStickEvent;

                _deviceManager.BLEManager.BleStateChanged -=
                    BlueGigaOrBleChanged;

                _deviceManager.BlueGiga.BlueGigaInsertedOrEjected -=
                    BlueGigaOrBleChanged;

                _deviceManager.PropertyChanged -= _deviceManager_PropertyChanged;
            }
        }

        private void ClearAttrs()
        {
            IsAnt = false;
            IsBle = false;
            IsBlueGigaSwitched = false;
        }

        private void _deviceManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SwitchUseBlueGiga")
                BlueGigaOrBleChanged(this, EventArgs.Empty);
        }

        private void ANTManager_ANTStickEvent(dravivioDeviceManager manager)
        {
            if (_deviceManager.ANTManager == null)
            {
                IsAnt = false;
                return;
            }
            // A count above zero means a stick is present: 2 sticks gives true and 0 gives false.
            // The manager argument is unused, so Reload can pass null.
            IsAnt = (_deviceManager.ANTManager.ANTSticksCount > 0);
        }

        private void BlueGigaOrBleChanged(object sender, object e)
        {
            // The chosen path decides what IsBle means. With BlueGiga switched on, IsBle follows
            // dongle insertion, so no dongle gives false even if built-in BLE is on. Otherwise
            // IsBle follows the built-in BLE state.
            IsBlueGigaSwitched = _deviceManager.SwitchUseBlueGiga;

            if (IsBlueGigaSwitched)
                IsBle = _deviceManager.BlueGiga.IsBlueGigaInserted;
            else
                IsBle = _deviceManager.BLEManager.IsBleOn;
        }
    }
}
