/*
 * Runs a Windows device watcher over the Bluetooth LE association endpoints and mirrors what it
 * reports in a dictionary keyed by device id. Start creates the watcher and hooks its events. Stop
 * only asks it to stop; the cleanup happens in Watcher_Stopped, which unhooks the handlers, clears
 * the field so Start can create a new watcher, and empties the list. Watcher callbacks and callers
 * reach the dictionary from different threads, so every access takes its lock. Adds and updates
 * are raised again as Added and Updated after the lock is released; removals raise nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Enumeration;

namespace Sydenor.Ble
{
    /// <summary>
    /// Watches the Bluetooth LE devices in range (Windows' device watcher over the Bluetooth LE protocol) and keeps
    /// the list of those it sees.
    /// </summary>
    public class BleWatcher
    {
        // the association endpoints of the Bluetooth LE protocol
        private const string BluetoothLeDevices = "System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\"";
        /// <summary>
        /// Extra endpoint properties the watcher fetches, so updates can carry changes to them.
        /// </summary>
        private static readonly string[] Properties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected" };
        private static log4net.ILog log = LogHelper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly Dictionary<string, DeviceInformation> devices = new Dictionary<string, DeviceInformation>();
        private DeviceWatcher watcher;

        public event EventHandler<BleWatcherAddedEventArgs> Added;
        public event EventHandler<BleWatcherAddedEventArgs> Updated;
        public event EventHandler<object> Stopped;

        public int DevicesCount
        {
            get { lock (devices) return devices.Count; }
        }

        public List<BleSimpleDeviceInfo> GetDevices()
        {
            lock (devices)
            {
                return devices.Values.Select(ToSimple).ToList();
            }
        }

        public void Start()
        {
            // A second Start does nothing while a watcher exists, even one that is stopping; a new
            // watcher comes only after Watcher_Stopped has cleared the field.
            if (watcher != null)
            {
                return;
            }
            watcher = DeviceInformation.CreateWatcher(BluetoothLeDevices, Properties, DeviceInformationKind.AssociationEndpoint);
            watcher.Added += Watcher_Added;
            watcher.Updated += Watcher_Updated;
            watcher.Removed += Watcher_Removed;
            watcher.Stopped += Watcher_Stopped;
            watcher.Start();
        }

        public void Stop()
        {
            var w = watcher;
            if (w == null)
            {
                return;
            }
            // Only a started or fully enumerated watcher is told to stop; in any other state it is
            // left alone.
            if (w.Status == DeviceWatcherStatus.Started || w.Status == DeviceWatcherStatus.EnumerationCompleted)
            {
                w.Stop();
            }
        }

        private static BleSimpleDeviceInfo ToSimple(DeviceInformation info)
        {
            return new BleSimpleDeviceInfo(info.Id, info.Name);
        }

        private void Watcher_Added(DeviceWatcher sender, DeviceInformation info)
        {
            lock (devices)
            {
                // The indexer replaces an entry that has the same id.
                devices[info.Id] = info;
            }
            Added?.Invoke(this, new BleWatcherAddedEventArgs(ToSimple(info)));
        }

        private void Watcher_Updated(DeviceWatcher sender, DeviceInformationUpdate update)
        {
            DeviceInformation info;
            lock (devices)
            {
                // Updates for ids the watcher never added are dropped without an event.
                if (!devices.TryGetValue(update.Id, out info))
                {
                    return;
                }
                // Merges the changed properties into the stored DeviceInformation, so later
                // GetDevices calls see them too.
                info.Update(update);
            }
            Updated?.Invoke(this, new BleWatcherAddedEventArgs(ToSimple(info)));
        }

        private void Watcher_Removed(DeviceWatcher sender, DeviceInformationUpdate update)
        {
            lock (devices)
            {
                devices.Remove(update.Id);
            }
        }

        private void Watcher_Stopped(DeviceWatcher sender, object args)
        {
            log.Debug($"BLE device watcher stopped: {sender.Status}");
            sender.Added -= Watcher_Added;
            sender.Updated -= Watcher_Updated;
            sender.Removed -= Watcher_Removed;
            sender.Stopped -= Watcher_Stopped;
            // The field is cleared only if it still holds this watcher.
            if (watcher == sender)
            {
                watcher = null;
            }
            lock (devices)
            {
                // Devices are forgotten when watching stops, so GetDevices never reports ones from
                // an earlier run.
                devices.Clear();
            }
            Stopped?.Invoke(this, null);
        }
    }
}
