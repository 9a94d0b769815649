/*
 * Discovers BLE devices through a WinBleDeviceWatcher, inspects each new device's GATT services on
 * a background task, and raises Added with a WinBleDeviceInfo for devices that qualify. Start
 * first replays devices the watcher already knows, then subscribes to new ones and schedules Stop
 * after ScanTimeout. Stop, or the watcher stopping, unsubscribes and raises Stopped. Each id is
 * recorded in ignoreDeviceIds so it is inspected once per scan, and ids passed to Start are
 * skipped. Classification depends on the services found: PowerBeam devices are typed from their
 * PnP ID, a Nordic UART device with a matching manufacturer becomes a remote control, and others
 * must match the optional service filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Sydenor.Ble;
using alroVel.Device.BLE;
using alroVel.Threading;

namespace alroVel.Device.WinBle
{
	public class WinBleDeviceScanner : IDisposable
	{
		private const int ScanTimeout = 30_000;
		private readonly WinBleDeviceWatcher watcher;
		/// <summary>
		/// Holds both caller-supplied ids and ids already seen this scan; AddDevice checks and adds
		/// under a lock.
		/// </summary>
		private readonly HashSet<string> ignoreDeviceIds = new HashSet<string>();
		/// <summary>
		/// A null filter accepts every device in the branches that consult it.
		/// </summary>
		private IEnumerable<Guid> scanServiceFilter;
		private DelayedAction scanTimeout;
		private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

		public event TypedEventHandler<WinBleDeviceScanner, WinBleDeviceInfoAddedEventArgs> Added;
		public event TypedEventHandler<WinBleDeviceScanner, object> Stopped;

		public WinBleDeviceScanner(
			WinBleDeviceWatcher watcher,
			IEnumerable<Guid> scanServiceFilter)
		{
			Preconditions.CheckArgumentNotNull(watcher, nameof(watcher));

			this.watcher = watcher;
			this.scanServiceFilter = scanServiceFilter;
		}

		public void Dispose()
		{
			UnsubscribeBleWatcher();
		}

		/// <summary>
		/// Ids from an earlier scan are cleared by Stop, so Start after Stop inspects known devices
		/// again.
		/// </summary>
		public void Start(IEnumerable<string> ignoreDeviceIds)
		{
			if (ignoreDeviceIds != null)
				this.ignoreDeviceIds.UnionWith(ignoreDeviceIds);
			foreach (var device in watcher.GetDevices()) {
				AddDevice(device);
			}
			watcher.Added += BleWatcher_DeviceConnectionChanged;
			watcher.Stopped += BleWatcher_Stopped;
			// A new delayed action is created on each Start; its pending call to Stop is cancelled
			// by UnsubscribeBleWatcher.
			scanTimeout = new DelayedAction(ScanTimeout);
			scanTimeout.Invoke(Stop);
		}

		/// <summary>
		/// Clearing the ids after unsubscribing lets the next scan inspect every device again.
		/// </summary>
		public void Stop()
		{
			UnsubscribeBleWatcher();
			ignoreDeviceIds.Clear();
			Stopped?.Invoke(this, null);
		}

		/// <summary>
		/// Maps known services to attributes: the combo service adds speed and cadence, heart rate
		/// adds heart rate, and power, SRM trainer and FTMS each add power; other services add
		/// nothing.
		/// </summary>
		private static void UpdateInfoAttributes(WinBleDeviceInfo deviceInfo)
		{
			foreach (var service in deviceInfo.Services) {
				if (service == BleApi.GUID_COMBO) {
					deviceInfo.AddSupportedAttributes(dravivioAttribute.Speed, dravivioAttribute.Cadence);
				} else if (service == BleApi.GUID_HEARTRATE) {
					deviceInfo.AddSupportedAttribute(dravivioAttribute.HeartRate);
				} else if (service == BleApi.GUID_POWER) {
					deviceInfo.AddSupportedAttribute(dravivioAttribute.Power);
				} else if (service == BleApi.GUID_SRM_TRAINER) {
					deviceInfo.AddSupportedAttribute(dravivioAttribute.Power);
				} else if (service == BleApi.GUID_FTMS) {
					deviceInfo.AddSupportedAttribute(dravivioAttribute.Power);
				}
			}
		}

		private void AddDevice(BleSimpleDeviceInfo device)
		{
			var id = device.Id;
			// Check and add happen together under the lock, so the replay in Start and watcher
			// events racing for one id schedule only one inspection.
			lock (ignoreDeviceIds) {
				if (ignoreDeviceIds.Contains(id)) return;
				ignoreDeviceIds.Add(id);
			}
			if (log.IsDebugEnabled)
				log.Debug($"BLE scan new device found: {device.Name} {id}");
			// The task is not awaited: the watcher callback returns at once and Added is raised
			// later from the thread pool.
			Task.Run(() => CheckDeviceInfo(id));
		}

		private void BleWatcher_DeviceConnectionChanged(
			WinBleDeviceWatcher sender,
			BleWatcherAddedEventArgs e)
		{
			AddDevice(e.Device);
		}

		private void BleWatcher_Stopped(WinBleDeviceWatcher sender, object args)
		{
			UnsubscribeBleWatcher();
			Stopped?.Invoke(this, null);
		}

		private async Task CheckDeviceInfo(string id)
		{
			// On failure the id stays in ignoreDeviceIds, so it is not retried during this scan.
			var device = await BleDevice.FromIdAsync(id);
			if (device == null) {
				log.Warn($"Cannot create device from id: {id}");
				return;
			}
			var name = device.Name;
			var bleGattServices = await device.GetServicesAsync(false);

			// A device with no services is disposed and not reported.
			if (bleGattServices == null || bleGattServices.Count <= 0) {
				log.Warn($"BLE device has no services: {name}, id: {id}");
				BleDevice.DisposeImmediatelly(ref device);
				return;
			}

			var serviceGuuids = bleGattServices.Select(s => s.Uuid).ToList();

			// This branch does not consult scanServiceFilter; the device is disposed after the PnP
			// ID read and reported only if the read returned data.
			if (serviceGuuids.Contains(BleApi.GUID_POWERBEAM) && serviceGuuids.Contains(BleApi.GUID_DEVICE_INFO_SERVICE)) {
				var deviceInfoService = bleGattServices.First(s => s.Uuid.Equals(BleApi.GUID_DEVICE_INFO_SERVICE));
				var pnpIdData = await GetPnPIdData(deviceInfoService);
				BleDevice.DisposeImmediatelly(ref device);
				if (pnpIdData != null) {
					var deviceType = WinBleDeviceInfo.GetDeviceTypeFromPnPId(pnpIdData);
					var info = CreateDeviceInfo(id, name, serviceGuuids, deviceType);
					Added?.Invoke(this, new WinBleDeviceInfoAddedEventArgs { DeviceInfo = info });
				} else if (log.IsDebugEnabled)
					log.Debug($"Can not get PnPID value, device: {name}, id: {id}");
			} else if (serviceGuuids.Contains(BleApi.GUID_NORDIC_UART) && serviceGuuids.Contains(BleApi.GUID_DEVICE_INFO_SERVICE)) {
				var deviceInfoService = bleGattServices.First(s => s.Uuid.Equals(BleApi.GUID_DEVICE_INFO_SERVICE));
				var manufactureName = await GetManufactureName(deviceInfoService);
				BleDevice.DisposeImmediatelly(ref device);
				// The comparison ignores case; a failed read gives null, which does not match and
				// falls through to the service filter.
				if (string.Equals(manufactureName, "o_synce", StringComparison.InvariantCultureIgnoreCase)) {
					const WinBleDeviceType deviceType = WinBleDeviceType.OSyncRemoteControl;
					var info = CreateDeviceInfo(id, name, serviceGuuids, deviceType);
					info.IsRemoteControl = true;
					Added?.Invoke(this, new WinBleDeviceInfoAddedEventArgs { DeviceInfo = info });
				} else if (scanServiceFilter == null || scanServiceFilter.Intersect(serviceGuuids).Any()) {
					var deviceType = WinBleDeviceInfo.GetDeviceTypeHint(name, serviceGuuids);
					var info = CreateDeviceInfo(id, name, serviceGuuids, deviceType);
					Added?.Invoke(this, new WinBleDeviceInfoAddedEventArgs { DeviceInfo = info });
				} else if (log.IsDebugEnabled)
					log.Debug($"Found device does not match service filter, device: {name}, id: {id}");
			} else {
				// Devices outside both special cases are disposed at once; any service shared with
				// the filter is enough to report them.
				BleDevice.DisposeImmediatelly(ref device);
				if (scanServiceFilter == null || scanServiceFilter.Intersect(serviceGuuids).Any()) {
					var deviceType = WinBleDeviceInfo.GetDeviceTypeHint(name, serviceGuuids);
					var info = CreateDeviceInfo(id, name, serviceGuuids, deviceType);
					Added?.Invoke(this, new WinBleDeviceInfoAddedEventArgs { DeviceInfo = info });
				} else if (log.IsDebugEnabled)
					log.Debug($"Found device does not match service filter, device: {name}, id: {id}");
			}
		}

		/// <summary>
		/// Attributes are derived from the same service list stored on the info object.
		/// </summary>
		private WinBleDeviceInfo CreateDeviceInfo(string id, string name, List<Guid> services, WinBleDeviceType typeHint)
		{
			var info = new WinBleDeviceInfo(id) { DeviceName = name, Services = services, DeviceTypeHint = typeHint };
			UpdateInfoAttributes(info);
			return info;
		}

		/// <summary>
		/// Returns null when the characteristic is missing or any exception occurs, so the caller
		/// logs and reports nothing.
		/// </summary>
		private async Task<byte[]> GetPnPIdData(BleGattService service)
		{
			byte[] pnpIdData = null;
			try {
				var pnpIdCh = await service.GetBleGattCharacteristicForUuidAsync(BleApi.GUID_CHAR_PnP_ID, true);
				if (pnpIdCh != null) {
					pnpIdData = await pnpIdCh.ReadValueAsync();
				}
				return pnpIdData;
			} catch (Exception e) {
				if (log.IsDebugEnabled)
					log.Debug("Error when retrieving PnpId characteristic values", e);
				return null;
			}
		}

		/// <summary>
		/// The raw characteristic bytes are decoded as UTF-8; a missing characteristic or any
		/// exception yields null.
		/// </summary>
		private async Task<string> GetManufactureName(BleGattService service)
		{
			string manufacturName = null;
			try {
				var manufacturNameCh = await service.GetBleGattCharacteristicForUuidAsync(BleApi.GUID_CHAR_MANUFACTURER_NAME, true);
				if (manufacturNameCh != null) {
					var manufacturNameData = await manufacturNameCh.ReadValueAsync();
					manufacturName = System.Text.Encoding.UTF8.GetString(manufacturNameData);
				}
				return manufacturName;
			} catch (Exception e) {
				if (log.IsDebugEnabled)
					log.Debug("Error when retrieving Manufacture name characteristic values", e);
				return null;
			}
		}

		/// <summary>
		/// Removes the Added subscription and cancels the pending timeout; inspections already
		/// running continue and may still raise Added.
		/// </summary>
		private void UnsubscribeBleWatcher()
		{
			watcher.Added -= BleWatcher_DeviceConnectionChanged;
			scanTimeout?.Cancel();
		}
	}
}
