/*
 * Wraps a device with a Selected flag for list binding. Device and DeviceInfo are fixed at
 * construction, and Selected raises notification only on an actual change.
 */
using Caliburn.Micro;
using alroVel.Device;

namespace EvriNia.Settings.Bike
{
    public class SelectedMultiRemoteViewModel: PropertyChangedBase
    {
        private bool _selected;

        public SelectedMultiRemoteViewModel(dravivioDevice device)
        {
            Device = device;
            // DeviceInfo is read once here, so device must not be null.
            DeviceInfo = device.DeviceInfo;
        }

        public dravivioDevice Device { get; }

        public dravivioDeviceInfo DeviceInfo { get; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if(_selected == value)
                    return;
                _selected = value;
                NotifyOfPropertyChange("Selected");
            }
        }
    }
}
