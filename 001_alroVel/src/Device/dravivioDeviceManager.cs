/*
 * Base for device managers, which own a notifying device list and re-raise each member device's
 * value and connection events as their own. The constructor hooks the list's add and remove
 * notifications, so membership changes alone attach or detach those subscriptions. The manager
 * hands out a one-time settings environment, and a tree of optional sub-managers shares it through
 * Settings, Devices and Dispose. Discovery results collect in discoveredDevices through
 * AddDiscoveredItem; the scan, create and destroy hooks do nothing in the base and are meant for
 * subclasses.
 */
using alroVel.Collections;
using alroVel.Device.Command;
using alroVel.Device.Trainer;
using alroVel.Device.ValueReader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device
{
    public abstract class dravivioDeviceManager : dravivioPropertyChangeNotificator, dravivioIDeviceValuesProvidersContainer, IDisposable
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        public delegate void dravivioDeviceManagerAction(dravivioDeviceManager manager);
        public delegate void dravivioDeviceTrainerAddedAction(dravivioDeviceManager manager, dravivioDevice trainerDevice, dravivioTrainerType trainerType);

        /// <summary>
        /// Raised by AddDiscoveredItem for each info it lists.
        /// </summary>
        protected dravivioWeakEvent<dravivioDeviceInfo.dravivioDeviceInfoAction> _NewDeviceDiscovered;
        public event dravivioDeviceInfo.dravivioDeviceInfoAction NewDeviceDiscovered
        {
            add { _NewDeviceDiscovered += value; }
            remove { _NewDeviceDiscovered -= value; }
        }

        protected dravivioWeakEvent<DeviceAction> _DeviceAdded;
        public event DeviceAction DeviceAdded
        {
            add { _DeviceAdded += value; }
            remove { _DeviceAdded -= value; }
        }

        protected dravivioWeakEvent<DeviceAction> _DeviceRemoved;
        public event DeviceAction DeviceRemoved
        {
            add { _DeviceRemoved += value; }
            remove { _DeviceRemoved -= value; }
        }

        protected dravivioWeakEvent<DeviceAction> _DeviceConnectionStatusChanged;
        public event DeviceAction DeviceConnectionStatusChanged
        {
            add { _DeviceConnectionStatusChanged += value; }
            remove { _DeviceConnectionStatusChanged -= value; }
        }

        protected dravivioWeakEvent<dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction> _NewValue;
        public event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue
        {
            add { _NewValue += value; }
            remove { _NewValue -= value; }
        }
        protected dravivioWeakEvent<dravivioDeviceManagerAction> _DeviceDiscoverFinished;
        public event dravivioDeviceManagerAction DeviceDiscoverFinished
        {
            add { _DeviceDiscoverFinished += value; }
            remove { _DeviceDiscoverFinished -= value; }
        }

        /// <summary>
        /// Holds the devices this manager owns. Readers lock on this list and copy out of it, so
        /// callers never iterate it directly.
        /// </summary>
        protected dravivioCollectionNotificator<dravivioDevice> internalDeviceList = new dravivioCollectionNotificator<dravivioDevice>();

        protected List<dravivioDeviceInfo> discoveredDevices = new List<dravivioDeviceInfo>();

        public dravivioDeviceManager()
        {
            internalDeviceList.ItemAdded += internalDeviceList_ItemAdded;
            internalDeviceList.ItemRemoved += internalDeviceList_ItemRemoved;
        }

        /// <summary>
        /// The list passes the removed device as sender. Detaching both handlers stops that device
        /// from feeding this manager's events before DeviceRemoved is raised.
        /// </summary>
        private void internalDeviceList_ItemRemoved(object sender, EventArgs e)
        {
            dravivioDevice dev = (dravivioDevice)sender;
            dev.NewValue -= device_NewValue;
            dev.ConnectionStatusChanged -= device_ConnectionStatusChanged;
            dev.Settings = settings;
            CallEvent(_DeviceRemoved, dev);
        }

        /// <summary>
        /// Subscribing here makes each device's values and connection changes reappear as NewValue
        /// and DeviceConnectionStatusChanged. The device also receives the current settings, which
        /// may still be null if Settings has not been assigned yet.
        /// </summary>
        private void internalDeviceList_ItemAdded(object sender, EventArgs e)
        {
            dravivioDevice dev = (dravivioDevice)sender;
            dev.NewValue += device_NewValue;
            dev.ConnectionStatusChanged += device_ConnectionStatusChanged;
            dev.Settings = settings;
            CallEvent(_DeviceAdded, dev);
        }

        /// <summary>
        /// Virtual, so a subclass can react to the change before or instead of forwarding it.
        /// </summary>
        protected virtual void device_ConnectionStatusChanged(dravivioDevice dev)
        {
            CallEvent(_DeviceConnectionStatusChanged, dev);
        }

        protected virtual void device_NewValue(dravivioDeviceAttributeValue val)
        {
            CallEvent(_NewValue, val);
        }

        /// <summary>
        /// Copies the list under the lock, so the caller gets a snapshot that later list changes do
        /// not affect. It covers only this manager's own devices; Devices adds the sub-managers'
        /// devices.
        /// </summary>
        public dravivioDevice[] GetDevices()
        {
            lock (internalDeviceList)
            {
                return internalDeviceList.ToArray(internalDeviceList.Count);
            }
        }

        /// <summary>
        /// Uses exact string equality on the ID value and returns null when nothing matches.
        /// Sub-managers' devices are not searched.
        /// </summary>
        public dravivioDevice GetDeviceByIdValue(string idValue)
        {
            lock (internalDeviceList)
            {
                return internalDeviceList.FirstOrDefault((obj) => { return obj.DeviceInfo.DeviceID.IDValue == idValue; });
            }
        }

        /// <summary>
        /// Works as a one-way flag. The first set to true runs Initialize once; setting true again
        /// does nothing, and setting false after true throws.
        /// </summary>
        internal bool Initialized
        {
            get
            {
                return initialized;
            }
            set
            {
                if (value == false && initialized == true)
                    throw new InvalidOperationException("cannot mark manager that is not initialized if already is !!!");

                if (value == initialized)
                    return;

                initialized = true;

                Initialize();
            }
        }
        protected virtual void Initialize() { }

        /// <summary>
        /// Null in the base class; Settings, Devices and Dispose each check for null before walking
        /// sub-managers.
        /// </summary>
        public virtual dravivioDeviceManager[] SubManagers { get { return null; } }

        private bool initialized;

        protected dravivioIDeviceEnvironment settings;
        /// <summary>
        /// Settings can be assigned only once. Assigning the same value is a no-op, and assigning a
        /// different value over a non-null one throws. The first assignment goes to every current
        /// device and each non-null sub-manager, so the whole tree shares one environment. Devices
        /// added later get it in internalDeviceList_ItemAdded.
        /// </summary>
        public virtual dravivioIDeviceEnvironment Settings
        {
            get
            {
                return settings;
            }
            set
            {
                if (settings == value)
                    return;

                if (settings != null)
                    throw new InvalidOperationException("Cannot rewrite settings environment here is possible just one time setup");

                settings = value;
                foreach (var dev in GetDevices())
                {
                    dev.Settings = settings;
                }
                var mgrs = SubManagers;
                if (mgrs != null)
                {
                    foreach (var mgr in mgrs)
                    {
                        if (mgr != null)
                            mgr.Settings = settings;
                    }
                }
            }
        }

        /// <summary>
        /// Works recursively: own devices first, then each sub-manager's Devices, which include
        /// that sub-manager's own sub-managers. For example, 2 own devices plus one sub-manager
        /// holding 3 give an array of 5.
        /// </summary>
        public dravivioDevice[] Devices
        {
            get
            {
                dravivioDevice[] allDevics = GetDevices();
                if (SubManagers == null || SubManagers.Length == 0)
                    return allDevics;

                List<dravivioDevice> devs = new List<dravivioDevice>();
                devs.AddRange(allDevics);
                foreach (var mgr in SubManagers)
                {
                    if (mgr != null)
                        devs.AddRange(mgr.Devices);
                }
                return devs.ToArray();
            }
        }

        public virtual dravivioDeviceInfo[] DiscoveredDevices
        {
            get
            {
                return discoveredDevices.ToArray();
            }
        }

        public virtual bool HasAnyDiscoveredDevice
        {
            get
            {
                return discoveredDevices.Count > 0;
            }
        }

        public virtual bool ScanInProgress
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns false without touching the list while a scan is in progress. Otherwise it
        /// records the requested trainer type and drops earlier results, still returning false
        /// because the base class starts no scan.
        /// </summary>
        public virtual bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            if (ScanInProgress)
                return false;

            discoverTrainerType = trainerType;

            discoveredDevices.Clear();
            return false;
        }
        public virtual void StopScanningDevices()
        {
        }

        public virtual dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            return null;
        }
        public virtual bool DestroyDevice(dravivioDevice dev)
        {
            return false;
        }

        /// <summary>
        /// Matches with IsEquivalentTo on the device IDs, not the string equality that
        /// GetDeviceByIdValue uses.
        /// </summary>
        public bool IsDeviceCreated(dravivioDeviceInfo info)
        {
            lock (internalDeviceList)
            {
                return internalDeviceList.Any((dev) => { return dev.DeviceInfo.DeviceID.IsEquivalentTo(info.DeviceID); });
            }
        }

        protected dravivioTrainerType discoverTrainerType;

        #region dravivioIDeviceValuesProvidersContainer members
        /// <summary>
        /// Array covariance lets the device array serve as the provider array, so the providers
        /// include the sub-managers' devices.
        /// </summary>
        public IDeviceValuesProvider[] ValuesProviders
        {
            get
            {
                IDeviceValuesProvider[] values = Devices;
                return values;
            }
        }
        #endregion

        public virtual string GetSystemInfo()
        {
            return null;
        }

        /// <summary>
        /// A one-argument call binds to this overload, which forwards the info with no trainer type
        /// attached.
        /// </summary>
        protected void AddDiscoveredItem(dravivioDevice dev)
        {
            AddDiscoveredItem(dev.DeviceInfo);
        }
        protected void AddDiscoveredItem(dravivioDevice dev, dravivioTrainerType trnType = null)
        {
            AddDiscoveredItem(dev.DeviceInfo, trnType);
        }

        /// <summary>
        /// A given trnType is written onto the info before it is listed, so NewDeviceDiscovered
        /// listeners already see it. There is no duplicate check, so adding the same info twice
        /// lists it twice.
        /// </summary>
        protected virtual void AddDiscoveredItem(dravivioDeviceInfo info, dravivioTrainerType trnType = null)
        {
            if (trnType != null)
            {
                info.RepresentedTrainerInfo = trnType;
            }
            discoveredDevices.Add(info);
            CallEvent(_NewDeviceDiscovered, info);
        }

        /// <summary>
        /// Disconnects this manager's own devices first, then disposes each sub-manager, which
        /// repeats the process for its own devices.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var dev in GetDevices())
            {
                dev.Disconnect();
            }
            var mgrs = SubManagers;
            if (mgrs == null)
                return;
            foreach (var mgr in mgrs)
            {
                mgr.Dispose();
            }
        }
    }
}
