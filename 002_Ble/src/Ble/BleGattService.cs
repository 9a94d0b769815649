/*
 * Wraps a Windows GATT service and looks up its characteristics, either one by uuid or all of
 * them, each wrapped in a BleGattCharacteristic. The useCache flag of each lookup becomes a
 * Windows cache mode. The device is kept only to name it in the log. Dispose releases the Windows
 * service object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Sydenor.Ble
{
    /// <summary>
    /// A GATT service of a device and the characteristics in it.
    /// </summary>
    public class BleGattService : IDisposable
    {
        /// <summary>
        /// One log4net logger for the class, named after the declaring type.
        /// </summary>
        private static log4net.ILog log = LogHelper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly GattDeviceService service;
        /// <summary>
        /// Used only for its name in the warning of GetCharacteristicsAsync.
        /// </summary>
        private readonly BluetoothLEDevice device;

        public BleGattService(GattDeviceService service, BluetoothLEDevice device)
        {
            this.service = service;
            this.device = device;
        }

        public Guid Uuid => service.Uuid;

        /// <summary>
        /// The characteristic of the given (short or full) uuid, null if the service has none.
        /// </summary>
        public async Task<BleGattCharacteristic> GetBleGattCharacteristicForUuidAsync(Guid uuid, bool useCache)
        {
            // Only the first match is wrapped. A failed status and a service without the
            // characteristic both give null, and neither is logged.
            var result = await service.GetCharacteristicsForUuidAsync(BleGattCharacteristic.DenormalizeCharacteristicUuid(uuid), CacheMode(useCache));
            if (result.Status != GattCommunicationStatus.Success || result.Characteristics.Count == 0)
            {
                return null;
            }
            return new BleGattCharacteristic(result.Characteristics[0]);
        }

        public async Task<IList<BleGattCharacteristic>> GetCharacteristicsAsync(bool useCache)
        {
            var result = await service.GetCharacteristicsAsync(CacheMode(useCache));
            if (result.Status != GattCommunicationStatus.Success)
            {
                log.Warn($"GetCharacteristics failed for {device.Name}, service {Uuid}: {result.Status}");
                // Failure gives an empty list, not null, so callers cannot tell a failed read from
                // a service with no characteristics except through this warning.
                return new List<BleGattCharacteristic>();
            }
            return result.Characteristics.Select(c => new BleGattCharacteristic(c)).ToList();
        }

        public void Dispose()
        {
            service.Dispose();
        }

        private static BluetoothCacheMode CacheMode(bool useCache)
        {
            // Cached lets Windows answer from what it already holds; Uncached makes it read the
            // device again.
            return useCache ? BluetoothCacheMode.Cached : BluetoothCacheMode.Uncached;
        }
    }
}
