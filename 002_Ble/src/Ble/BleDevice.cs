/*
 * Wraps one BluetoothLEDevice: it re-raises its connection-status changes, handles custom pairing,
 * and caches its GATT services as BleGattService wrappers keyed by service UUID. Pairing requests
 * of kind None or ConfirmOnly are accepted inside the class, and any other kind is passed to
 * PairingRequested subscribers. GetServicesAsync merges each scan into the cache. Dispose tears
 * the cached services down before the device.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace Sydenor.Ble
{
    public class BleDevice : IDisposable
    {
        public event EventHandler<object> ConnectionStatusChanged;
        public event EventHandler<BleDevicePairingRequestedEventArgs> PairingRequested;

        private readonly BluetoothLEDevice device;
        private readonly DeviceInformationPairing pairing;
        /// <summary>
        /// Guarded by locking on the dictionary itself. An entry replaced by a later scan is
        /// disposed first.
        /// </summary>
        private Dictionary<Guid, BleGattService> services;

        public BleDevice(BluetoothLEDevice device)
        {
            this.device = device;
            pairing = device.DeviceInformation.Pairing;
            // Both handlers are attached here, so events can fire as soon as construction ends.
            this.device.ConnectionStatusChanged += Device_ConnectionStatusChanged;
            pairing.Custom.PairingRequested += Custom_PairingRequested;
            services = new Dictionary<Guid, BleGattService>();
        }

        public ulong BluetoothAddress => device.BluetoothAddress;
        public bool CanPair => pairing.CanPair;
        public string DeviceId => device.DeviceId;
        public bool IsConnected => device.ConnectionStatus == BluetoothConnectionStatus.Connected;
        public string Name => device.Name;
        /// <summary>
        /// True only for a device that is pairable and not yet paired. A paired device gives false.
        /// </summary>
        public bool NeedPairing => pairing.CanPair && !pairing.IsPaired;
        public bool IsPaired { get => pairing.IsPaired; }

        /// <summary>
        /// Takes the caller's variable by ref so it can be set to null after disposal, then forces
        /// a collection. Passing a null reference throws.
        /// </summary>
        public static void DisposeImmediatelly(ref BleDevice device)
        {
            device.Dispose();
            device = null;
            GC.Collect();
        }

        /// <summary>
        /// Returns null both when the platform lookup throws, which is logged, and when it yields
        /// no device.
        /// </summary>
        public static async Task<BleDevice> FromIdAsync(string id)
        {
            BluetoothLEDevice bleDevice;
            try
            {
                bleDevice = await BluetoothLEDevice.FromIdAsync(id);
            } catch (Exception e)
            {
                log.Error(string.Format("FromId failed: {0}", id), e);
                return null;
            }
            return bleDevice != null ? new BleDevice(bleDevice) : null;
        }

        public void Dispose()
        {
            DisposeServices();
            device.Dispose();
        }

        public async Task<IList<BleGattService>> GetServicesAsync(bool useCache = true)
        {
            try
            {
                // useCache selects Cached or Uncached mode. Uncached asks the device itself.
                var result = await device.GetGattServicesAsync(useCache ? BluetoothCacheMode.Cached : BluetoothCacheMode.Uncached);

                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("GetServices found services for {0}, services count: {1}, result status: {2}, error: {3}",
                        Name, result.Services.Count, result.Status, result.ProtocolError));
                }

                // On any non-success status the method returns null and leaves the existing cache
                // untouched.
                if (result.Status != GattCommunicationStatus.Success)
                {
                    return null;
                }

                foreach (var service in result.Services)
                {
                    AddScannedService(service);
                }

                // Returns every cached service, including ones found by earlier scans that this
                // scan did not report.
                return services.Values.ToList();
            } catch (ObjectDisposedException ode)
            {
                log.Warn(string.Format("GetServices failed for {0}, object already disposed", Name), ode);
                return null;
            }
            catch (Exception e)
            {
                log.Warn(string.Format("GetServices failed for {0}", Name), e);
                return null;
            }
        }

        /// <summary>
        /// Already paired gives true without a platform call. A device that cannot pair gives
        /// false.
        /// </summary>
        public async Task<bool> PairAsync()
        {
            if (pairing.IsPaired)
            {
                return true;
            }

            if (!pairing.CanPair)
            {
                return false;
            }

            DevicePairingResult pairingResult = null;
            try
            {
                // Offers both kinds. ConfirmOnly requests are accepted in Custom_PairingRequested,
                // while PIN requests go out through PairingRequested.
                pairingResult = await pairing.Custom.PairAsync(DevicePairingKinds.ConfirmOnly | DevicePairingKinds.ProvidePin);
            } catch (ObjectDisposedException)
            {
                return false;
            }
            catch (Exception e)
            {
                log.Error(string.Format("Pair {0} error: {1}", Name, e));
                return false;
            }

            if (pairingResult.Status == DevicePairingResultStatus.Paired ||
                pairingResult.Status == DevicePairingResultStatus.AlreadyPaired)
            {
                return true;
            }
            else if (pairingResult.Status == DevicePairingResultStatus.OperationAlreadyInProgress)
            {
                await pairing.UnpairAsync();
                log.Info(string.Format("Pair {0} failed: {1} {2}.", Name, pairingResult.Status, pairingResult.ProtectionLevelUsed));
                return false;
            } else
            {
                log.Info(string.Format("Pair {0} failed: {1} {2}.", Name, pairingResult.Status, pairingResult.ProtectionLevelUsed));
                return false;
            }
        }

        private void Custom_PairingRequested(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
        {
            // Requests with no kind or the ConfirmOnly flag are accepted at once. Any other kind
            // is wrapped and raised. If nobody subscribes, the null-conditional call skips
            // building the wrapper and the request is left unanswered.
            if (args.PairingKind == DevicePairingKinds.None || args.PairingKind.HasFlag(DevicePairingKinds.ConfirmOnly))
            {
                args.Accept();
                return;
            }
            PairingRequested?.Invoke(this, new BleDevicePairingRequestedEventArgs(args));
        }

        private void Device_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            // Passes null as args, so subscribers read IsConnected to learn the new state.
            ConnectionStatusChanged?.Invoke(this, null);
        }

        private void DisposeServices()
        {
            IList<BleGattService> servicesToDelete;
            // Only the snapshot and clear happen under the lock. The services are disposed after
            // it is released.
            lock (services)
            {
                servicesToDelete = services.Values.ToList();
                services.Clear();
            }
            foreach (var service in servicesToDelete)
            {
                service.Dispose();
            }
        }

        private void AddScannedService(GattDeviceService service)
        {
            lock(services)
            {
                // Disposing the old wrapper for the same UUID keeps at most one live wrapper per
                // service across repeated scans.
                if (services.GetValueOrDefault(service.Uuid) != null)
                {
                    services[service.Uuid].Dispose();
                }
                services[service.Uuid] = new BleGattService(service, device);
            }
        }

        private static ILog log = LogHelper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
    }
}
