/*
 * Wraps one device entry in a sensor selection list, where Selected is true exactly when a device
 * is attached. Setting Selected changes nothing by itself: it passes the requested state to
 * SelectAction. The visible state changes only once Device is assigned, which raises the Selected
 * notification.
 */
using Caliburn.Micro;
using alroVel.Device;
using System;


namespace EvriNia.Settings.Bike
{
    public class SelectedSensorViewModel : PropertyChangedBase
    {
        private dravivioDevice _device;

        /// <summary>
        /// Built from device info alone, so the entry starts unselected.
        /// </summary>
        public SelectedSensorViewModel(dravivioDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Built around an existing device, so the entry starts selected.
        /// </summary>
        public SelectedSensorViewModel(dravivioDevice device)
        {
            _device = device;
            DeviceInfo = device.DeviceInfo;
        }

        public dravivioDeviceInfo DeviceInfo
        {
            get;
            private set;
        }

        public Action<SelectedSensorViewModel, bool> SelectAction
        {
            get;
            set;
        }

        public dravivioDevice Device
        {
            get { return _device; }
            set
            {
                if (_device == value)
                {
                    return;
                }

                _device = value;
                NotifyOfPropertyChange(() => Selected);
            }
        }

        public bool Selected
        {
            get { return Device != null; }
            set
            {
                // Requesting the current state again does not call the action.
                if (Selected == value)
                    return;

                SelectAction?.Invoke(this, value);
            }
        }
    }
}
