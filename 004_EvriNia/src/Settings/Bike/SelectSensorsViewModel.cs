/*
 * Runs the sensor-selection page against one device manager: SetData has to come first, because
 * DoLoad then subscribes to that manager's discoveries, fills the list and starts a scan, and
 * DoUnload unsubscribes and stops scanning. A non-null trainer type puts the page in trainer mode,
 * where only trainer devices are listed and checking one unchecks the rest; otherwise only
 * non-trainers appear. Row checks reach Sensor_Select through the callback AddSensor sets.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Device.Trainer;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// The sensors list: the user's devices and those a scan finds; a checked device is created, an unchecked one
    /// destroyed. With a trainer type the trainer of that type becomes the bike's trainer and the scan looks for its device.
    /// </summary>
    public class SelectSensorsViewModel : ViewModelBase
    {
        private readonly BindableCollection<SelectedSensorViewModel> _sensors = new BindableCollection<SelectedSensorViewModel>();
        private dravivioDeviceMainManager _deviceManager;
        private dravivioTrainerType _trainerType;
        private bool _goBackAllowed;

        public IInfoWindow InfoWindow { private get; set; }

        public DeviceInterfacesViewModel DeviceInterfaces { get; } = new DeviceInterfacesViewModel();

        public BindableCollection<SelectedSensorViewModel> Sensors
        {
            get { return _sensors; }
        }

        public bool GoBackAllowed
        {
            get { return _goBackAllowed; }
            set
            {
                _goBackAllowed = value;
                // CanGoBack is the Caliburn.Micro-style guard name for GoBack, so only it is
                // announced; GoBackAllowed itself raises nothing.
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        public bool CanGoBack
        {
            get { return _goBackAllowed; }
        }

        public void SetData(dravivioDeviceMainManager deviceManager, dravivioTrainerType trainerType)
        {
            Preconditions.CheckArgumentNotNull(deviceManager, "deviceManager");
            _deviceManager = deviceManager;
            _trainerType = trainerType;
            DeviceInterfaces.Reload(deviceManager);

            // another trainer: the devices of the one before go
            if (trainerType != null && (deviceManager.Trainer == null || deviceManager.Trainer.TrainerType.Id != trainerType.Id))
            {
                foreach (dravivioDevice device in deviceManager.Devices.Where(d => d.DeviceInfo.IsTrainer))
                {
                    deviceManager.DestroyDevice(device);
                }
                deviceManager.Trainer = new dravivioDeviceTrainer(trainerType, deviceManager);
            }
        }

        public void ScanAgain()
        {
            // Any running scan is stopped before a new one starts, so a second call restarts the
            // search.
            _deviceManager.StopScanningDevices();
            _deviceManager.ScanForNewDevices(_trainerType);
        }

        public void GoBack()
        {
            var view = new SelectTrainerView();
            (view.GetBindModel() as SelectTrainerViewModel).SetManager(_deviceManager);
            InfoWindow.MainContent = view;
        }

        public void Close()
        {
            InfoWindow.Close();
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // Removed in DoUnload, so a page that is unloaded and loaded again holds the handler
            // once.
            _deviceManager.NewDeviceDiscovered += DeviceManager_NewDeviceDiscovered;

            // Cleared so rows from an earlier load do not pile up; rows for known devices are
            // built from the device, found ones later from their info.
            _sensors.Clear();
            foreach (dravivioDevice device in _deviceManager.Devices.Where(d => d.DeviceInfo.IsTrainer == (_trainerType != null)))
            {
                AddSensor(new SelectedSensorViewModel(device));
            }
            ScanAgain();
        }

        protected override void DoUnload()
        {
            _deviceManager.NewDeviceDiscovered -= DeviceManager_NewDeviceDiscovered;
            _deviceManager.StopScanningDevices();
            base.DoUnload();
        }

        private void AddSensor(SelectedSensorViewModel sensor)
        {
            sensor.SelectAction = Sensor_Select;
            _sensors.Add(sensor);
        }

        private void Sensor_Select(SelectedSensorViewModel sensor, bool select)
        {
            if (!select)
            {
                // The row drops its device only when the manager reports it destroyed; otherwise
                // it keeps the reference.
                if (_deviceManager.DestroyDevice(sensor.Device))
                    sensor.Device = null;
                return;
            }

            // one trainer: the one checked before gives way
            if (_trainerType != null)
            {
                // ToArray takes the checked rows before any is unchecked, so the loop does not
                // walk a query whose results change as Selected flips.
                foreach (SelectedSensorViewModel other in _sensors.Where(s => s != sensor && s.Selected).ToArray())
                {
                    other.Selected = false;
                }
            }
            sensor.Device = _deviceManager.CreateDevice(sensor.DeviceInfo);
        }

        private void DeviceManager_NewDeviceDiscovered(dravivioDeviceInfo info)
        {
            // Filtered before the hop to the UI thread, so only devices of the page's kind queue
            // work there.
            if (info.IsTrainer != (_trainerType != null))
                return;

            Execute.OnUIThread(() =>
            {
                // Checked inside the UI-thread callback, where rows are added, so a device already
                // listed by DoLoad or an earlier report is not listed twice; IsEquivalentTo
                // decides sameness.
                if (_sensors.Any(s => s.DeviceInfo.DeviceID.IsEquivalentTo(info.DeviceID)))
                    return;
                AddSensor(new SelectedSensorViewModel(info));
            });
        }
    }
}
