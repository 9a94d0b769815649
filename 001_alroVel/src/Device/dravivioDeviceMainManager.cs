/*
 * Gathers the device managers of every connection kind (simulator, Windows Bluetooth LE, Bluegiga,
 * ANT, COM and IP) under one manager. It subscribes to each sub-manager's events and raises device
 * additions, removals and the end of discovery again as its own. Scanning, creating and destroying
 * devices are handed to the sub-managers listed by SubManagers, which leaves out the Windows
 * manager when it is unusable and the Bluegiga one when it is not switched on. Initialize rebuilds
 * the devices and trainer stored in the configuration, and later changes to the device list or the
 * trainer are written back to that configuration.
 */
using alroVel.Device.ANT;
using alroVel.Device.BlueGiga;
using alroVel.Device.COM;
using alroVel.Device.IP;
using alroVel.Device.Mock;
using alroVel.Device.WinBle;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device
{
    /// <summary>
    /// All devices of the user: registers one sub-manager per kind of connection, hands their devices and events on,
    /// holds the trainer and keeps both in the bike's device configuration.
    /// </summary>
    public class dravivioDeviceMainManager : dravivioDeviceManager
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly dravivioDeviceMainManagerConfiguration configuration;
        private dravivioDeviceMockManager simulatorManager;
        private WinBleDeviceManager bleManager;
        private dravivioBlueGigaManager blueGigaManager;
        private dravivioDeviceAntManager antManager;
        private dravivioDeviceComManager comManager;
        private dravivioDeviceIPManager ipManager;
        private dravivioDeviceTrainer trainer;
        private bool scanning;
        private bool loading;

        public dravivioDeviceMainManager(dravivioDeviceMainManagerConfiguration configuration)
        {
            // A null configuration is replaced by an empty one, so the rest of the class never
            // checks it for null.
            this.configuration = configuration ?? new dravivioDeviceMainManagerConfiguration();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The sub-managers must exist before the loop below, since CreateDevice asks them in
            // turn.
            LoadManagers();

            // the devices and the trainer of the last run
            loading = true;
            foreach (var info in configuration.Devices.ToArray())
            {
                if (CreateDevice(info) == null)
                {
                    log.Warn($"Device from configuration not created: {info}");
                }
            }
            // The stored trainer is restored only when it has a trainer type; otherwise the
            // trainer field stays null.
            if (configuration.Trainer?.TrainerType != null)
            {
                trainer = configuration.Trainer;
                trainer.InitFromManager(this);
            }
            loading = false;
        }

        /// <summary>
        /// Creates and registers the sub-managers.
        /// </summary>
        protected virtual void LoadManagers()
        {
            simulatorManager = new dravivioDeviceMockManager();
            RegisterManager(simulatorManager);

            bleManager = new WinBleDeviceManager(new WinBleHWController());
            // The Windows manager is always constructed but registered only when usable; it gets
            // !SwitchUseBlueGiga while the Bluegiga manager gets SwitchUseBlueGiga, so the two
            // always receive opposite flags.
            if (BleManagerUsable)
            {
                RegisterManager(bleManager);
                bleManager.CheckHwEnabled(!SwitchUseBlueGiga);
            }

            blueGigaManager = new dravivioBlueGigaManager(dravivioBlueGigaHWController.Instance);
            // The Bluegiga manager is registered even when switched off, so its events are wired,
            // yet SubManagers leaves it out until the switch is on.
            RegisterManager(blueGigaManager);
            blueGigaManager.CheckHwEnabled(SwitchUseBlueGiga);

            antManager = new dravivioDeviceAntManager();
            RegisterManager(antManager);
            comManager = new dravivioDeviceComManager();
            RegisterManager(comManager);
            ipManager = new dravivioDeviceIPManager();
            RegisterManager(ipManager);
        }

        /// <summary>
        /// Subscribes to the sub-manager's events and copies the settings and the initialized
        /// state, so a manager registered after startup catches up with the main one.
        /// </summary>
        protected void RegisterManager(dravivioDeviceManager manager)
        {
            manager.NewDeviceDiscovered += SubManager_NewDeviceDiscovered;
            manager.DeviceDiscoverFinished += SubManager_DeviceDiscoverFinished;
            manager.DeviceAdded += SubManager_DeviceAdded;
            manager.DeviceRemoved += SubManager_DeviceRemoved;
            manager.DeviceConnectionStatusChanged += device_ConnectionStatusChanged;
            manager.NewValue += device_NewValue;
            if (settings != null)
            {
                manager.Settings = settings;
            }
            if (Initialized)
            {
                manager.Initialized = true;
            }
        }

        public override dravivioDeviceManager[] SubManagers
        {
            // Rebuilt on every read, so a change of the Bluegiga switch takes effect at once. The
            // order matters: CreateDevice takes the first sub-manager in this order that returns a
            // device.
            get { return new dravivioDeviceManager[] { simulatorManager, BleManagerUsable ? bleManager : null, SwitchUseBlueGiga ? blueGigaManager : null, antManager, comManager, ipManager }.Where(m => m != null).ToArray(); }
        }

        /// <summary>
        /// The devices connected through the Bluegiga dongle.
        /// </summary>
        public dravivioBlueGigaManager BlueGiga
        {
            get { return blueGigaManager; }
        }

        /// <summary>
        /// The devices on the ANT+ sticks.
        /// </summary>
        public dravivioDeviceAntManager ANTManager
        {
            get { return antManager; }
        }

        /// <summary>
        /// The devices connected through Windows' own Bluetooth LE.
        /// </summary>
        public WinBleDeviceManager BLEManager
        {
            get { return bleManager; }
        }

        private bool BleManagerUsable
        {
            // Usable only when the backend allows Windows Bluetooth LE, the manager exists and it
            // reports that the hardware supports Bluetooth LE.
            get { return BleManagerSupported && bleManager != null && bleManager.IsBleSupported; }
        }

        /// <summary>
        /// The trainer the user rides on; its device (if it has one) is found among the devices.
        /// </summary>
        public dravivioDeviceTrainer Trainer
        {
            get { return trainer; }
            set
            {
                // Setting the same trainer again writes no configuration and raises no change.
                if (trainer == value)
                    return;
                trainer = value;
                // The configuration is updated before the change is raised, so handlers that read
                // it already find the new trainer.
                configuration.Update(this);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bluetooth devices connect through the Bluegiga dongle instead of Windows.
        /// </summary>
        public bool SwitchUseBlueGiga
        {
            get { return configuration.UseBlueGiga; }
            set
            {
                if (configuration.UseBlueGiga == value)
                    return;
                configuration.UseBlueGiga = value;
                // Switching flips both Bluetooth managers at once, giving them opposite flags as
                // at startup.
                if (BleManagerUsable)
                    bleManager.CheckHwEnabled(!value);
                blueGigaManager?.CheckHwEnabled(value);
                OnPropertyChanged();
            }
        }

        public bool BleManagerSupported
        {
            get { return !dravivioApplicationBackendConfig.WinBleNotSupported; }
        }

        public override bool ScanInProgress
        {
            get { return SubManagers.Any(m => m.ScanInProgress); }
        }

        public override bool ScanForNewDevices(Trainer.dravivioTrainerType trainerType)
        {
            // A second scan is refused with false while any sub-manager is still scanning.
            if (ScanInProgress)
                return false;
            base.ScanForNewDevices(trainerType);
            scanning = true;
            bool started = false;
            foreach (var mgr in SubManagers)
            {
                // The results are combined with |=, so the scan counts as started when one
                // sub-manager starts; example: only ANT returns true, so started is true and
                // scanning stays set.
                started |= mgr.ScanForNewDevices(trainerType);
            }
            scanning = started;
            return started;
        }

        public override void StopScanningDevices()
        {
            foreach (var mgr in SubManagers)
            {
                mgr.StopScanningDevices();
            }
        }

        /// <summary>
        /// Asks the sub-managers in the SubManagers order; null when none of them can create a
        /// device from this info.
        /// </summary>
        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            foreach (var mgr in SubManagers)
            {
                var dev = mgr.CreateDevice(DeviceInfo);
                if (dev != null)
                    return dev;
            }
            return null;
        }

        public override bool DestroyDevice(dravivioDevice dev)
        {
            // Any stops at the first sub-manager that reports it destroyed the device.
            return SubManagers.Any(mgr => mgr.DestroyDevice(dev));
        }

        public override void Dispose()
        {
            base.Dispose();
            // When switched off, the Bluegiga manager is not in SubManagers, and it is disposed
            // here explicitly.
            if (!SwitchUseBlueGiga)
                blueGigaManager.Dispose();
        }

        private void SubManager_NewDeviceDiscovered(dravivioDeviceInfo info)
        {
            AddDiscoveredItem(info);
        }

        private void SubManager_DeviceDiscoverFinished(dravivioDeviceManager manager)
        {
            // Forwards the end of discovery once per scan: it is ignored when no scan was started
            // here or another sub-manager is still scanning, and clearing the flag drops any later
            // calls.
            if (!scanning || ScanInProgress)
                return;
            scanning = false;
            CallEvent(_DeviceDiscoverFinished, this);
        }

        private void SubManager_DeviceAdded(dravivioDevice dev)
        {
            DevicesChanged();
            CallEvent(_DeviceAdded, dev);
        }

        private void SubManager_DeviceRemoved(dravivioDevice dev)
        {
            DevicesChanged();
            CallEvent(_DeviceRemoved, dev);
        }

        /// <summary>
        /// After any change to the device list, the trainer is bound again to the current devices,
        /// and the configuration is saved unless Initialize is still loading.
        /// </summary>
        private void DevicesChanged()
        {
            trainer?.InitFromManager(this);
            if (!loading)
            {
                configuration.Update(this);
            }
        }
    }
}
