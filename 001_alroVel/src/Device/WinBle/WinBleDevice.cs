/*
 * Connects a Bluetooth LE device and feeds its data to the controller. Connect sets the status to
 * Connecting and runs ConnectAsync on the thread pool. ConnectAsync opens the device, pairs it
 * when needed, collects every characteristic of every service into a shared map and subscribes to
 * the notifying ones. On any failure, Close empties that map and the status returns to
 * Disconnected. Notifications and reads both pass through Receive, which gives the data to the
 * Controller first and then raises BleDataReceived. Reads and writes look characteristics up in
 * the map, so they find nothing before the open finishes or after Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Device.BLE;
using alroVel.Device.Command;
using log4net;
using Sydenor.Ble;

namespace alroVel.Device.WinBle
{
	/// <summary>
	/// A Bluetooth LE device connected through Windows: it opens the device, finds its services and characteristics,
	/// subscribes to those the protocols read and hands their data to its controller; it bonds with the devices that
	/// need it (Kettler), asking for the passkey.
	/// </summary>
	public class WinBleDevice : BleDeviceBase, dravivioIBleBondableDevice
	{
		private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

		/// <summary>
		/// Keyed by the characteristics' NormalizedUuid; this dictionary object is also the lock
		/// that guards the services set.
		/// </summary>
		private readonly Dictionary<Guid, BleGattCharacteristic> characteristics = new Dictionary<Guid, BleGattCharacteristic>();
		private readonly HashSet<Guid> services = new HashSet<Guid>();
		/// <summary>
		/// Guards only the changes of connectionStatus; the status events are raised after the lock
		/// is released.
		/// </summary>
		private readonly object statusLock = new object();
		private BleDevice bleDevice;
		/// <summary>
		/// The device's pending pairing request, stored by BleDevice_PairingRequested and taken
		/// once by EnterPairingPasskey.
		/// </summary>
		private BleDevicePairingRequestedEventArgs pairingRequest;
		private dravivioDeviceConnectionStatus connectionStatus = dravivioDeviceConnectionStatus.Disconnected;
		private dravivioWeakEvent<dravivioBlePairingPasskeyRequestAction> pairingPasskeyRequest;
		private dravivioWeakEvent<dravivioBleBondingFinishedAction> bondingFinished;

		public WinBleDevice(WinBleDeviceInfo info)
		{
			DeviceInfo = info;
		}

		public override event CharacteristicDataEvent BleDataReceived;

		public event dravivioBlePairingPasskeyRequestAction PairingPasskeyRequest
		{
			add { pairingPasskeyRequest += value; }
			remove { pairingPasskeyRequest -= value; }
		}

		public event dravivioBleBondingFinishedAction BondingFinished
		{
			add { bondingFinished += value; }
			remove { bondingFinished -= value; }
		}

		public override dravivioDeviceConnectionStatus ConnectionStatus => connectionStatus;

		public override dravivioDeviceMainType MainType => dravivioDeviceMainType.BLE;

		/// <summary>
		/// False while no device is open.
		/// </summary>
		public bool IsBonded => bleDevice?.IsPaired ?? false;

		private WinBleDeviceInfo Info => (WinBleDeviceInfo)DeviceInfo;

		/// <summary>
		/// Only a Disconnected device starts a connect; calls made while Connecting or Connected
		/// return at once. The outcome arrives later through ConnectionStatusChanged, because
		/// ConnectAsync runs on the thread pool.
		/// </summary>
		public override void Connect()
		{
			lock (statusLock)
			{
				if (connectionStatus != dravivioDeviceConnectionStatus.Disconnected)
					return;
				connectionStatus = dravivioDeviceConnectionStatus.Connecting;
			}
			CallEvent(_ConnectionStatusChanged, this);
			Task.Run(ConnectAsync);
		}

		/// <summary>
		/// Close detaches the device's handlers and clears bleDevice first, so events the closing
		/// device still raises fail the sender check in BleDevice_ConnectionStatusChanged.
		/// </summary>
		public override void Disconnect()
		{
			base.Disconnect();
			Close();
			SetStatus(dravivioDeviceConnectionStatus.Disconnected);
		}

		public void EnterPairingPasskey(uint passkey)
		{
			// The exchange lets each request be answered at most once, even when two calls race.
			var request = Interlocked.Exchange(ref pairingRequest, null);
			if (request == null)
				return;

			// A passkey of 0 completes the request without accepting it; any other value is sent
			// as six digits with leading zeros, so 1234 becomes "001234".
			if (passkey != 0)
				request.Accept(passkey.ToString("D6"));
			request.Complete();
		}

		public override bool SupportCharacterictic(Guid characteristic)
		{
			return GetCharacteristic(characteristic) != null;
		}

		public override bool SupportService(Guid service)
		{
			lock (characteristics)
				return services.Contains(service);
		}

		public override void ReadCharacteristicData(Guid characteristic)
		{
			var ch = GetCharacteristic(characteristic);
			if (ch == null)
				return;

			Task.Run(async () =>
			{
				try
				{
					var data = await ch.ReadValueAsync();
					if (data != null)
						Receive(characteristic, data);
				}
				catch (Exception ex)
				{
					log.Warn($"Read of {characteristic} on {Name} failed", ex);
				}
			});
		}

		public override bool WriteCharacteristicData(Guid characteristic, byte[] data)
		{
			var ch = GetCharacteristic(characteristic);
			// Uses write without response whenever the characteristic allows it, and does not wait
			// for the result.
			return ch != null && WriteCharacteristicData(characteristic, data, !ch.SupportWriteWithoutResponse, false);
		}

		public override bool WriteCharacteristicData(Guid characteristic, byte[] data, bool withResponse, bool wait)
		{
			var ch = GetCharacteristic(characteristic);
			if (ch == null || !ch.IsWritable)
				return false;

			// Blocks the caller until the write is done and returns its result; running the write
			// on the thread pool keeps the blocking wait off the caller's synchronization context.
			if (wait)
				return Task.Run(() => Write(ch, data, withResponse)).GetAwaiter().GetResult();

			// started here, so the writes go out in the order they are asked for
			_ = Write(ch, data, withResponse);
			return true;
		}

		public override bool StartCommand(dravivioDeviceCommand cmd)
		{
			// The controller is asked only when one exists and the base check finds the command
			// supported.
			return Controller != null && base.StartCommand(cmd) && Controller.StartCommand(cmd);
		}

		protected override void SetSupportedCommands()
		{
			// This also runs from the base constructor, where no controller is set yet, so it
			// yields an empty list there.
			supportedCommands = Controller?.GetSupportedCommands() ?? new dravivioDeviceCommandType[0];
		}

		private async Task ConnectAsync()
		{
			bool connected = false;
			try
			{
				connected = await OpenAsync();
			}
			catch (Exception ex)
			{
				log.Error($"Connect of {Name} failed", ex);
			}

			// A failed or throwing open releases whatever it had attached, so the status becomes
			// Connected only after the characteristic map is complete.
			if (!connected)
				Close();
			SetStatus(connected ? dravivioDeviceConnectionStatus.Connected : dravivioDeviceConnectionStatus.Disconnected);
		}

		private async Task<bool> OpenAsync()
		{
			// Drops any device left from an earlier open before a new one is fetched.
			Close();
			var device = await BleDevice.FromIdAsync(DeviceInfo.DeviceID.IDValue);
			if (device == null)
				return false;

			bleDevice = device;
			// The handlers are attached before pairing, so a passkey request raised during
			// PairAsync is already stored and forwarded.
			device.PairingRequested += BleDevice_PairingRequested;
			device.ConnectionStatusChanged += BleDevice_ConnectionStatusChanged;

			// Only devices hinted as Kettler that still need pairing are bonded; BondingFinished
			// reports the result either way, and a failed bond ends the connect.
			if (Info.DeviceTypeHint == WinBleDeviceType.Kettler && device.NeedPairing)
			{
				bool bonded = await device.PairAsync();
				CallEvent(bondingFinished, this, bonded);
				if (!bonded)
					return false;
			}

			var gattServices = await device.GetServicesAsync(false);
			if (gattServices == null || gattServices.Count == 0)
				return false;

			// Gathered outside the lock because the loop awaits; the results go into the shared
			// map in one locked step.
			var found = new List<BleGattCharacteristic>();
			foreach (var service in gattServices)
			{
				foreach (var ch in await service.GetCharacteristicsAsync(false))
				{
					ch.ValueChanged += Characteristic_ValueChanged;
					found.Add(ch);
				}
			}
			lock (characteristics)
			{
				services.UnionWith(gattServices.Select(s => s.Uuid));
				foreach (var ch in found)
					characteristics[ch.NormalizedUuid] = ch;
			}

			// A missing device name is looked up as an empty string.
			var name = Info.DeviceName ?? "";
			foreach (var ch in found.Where(c => c.IsNotifying && BleApi.GetCharacteristicConfigurationDescriptorValue(c.NormalizedUuid, name) != BleCharacteristicConfigurationDescriptorValue.None))
			{
				// A failed subscription is only logged; the connect still succeeds.
				if (!await ch.SubscribeAsync())
					log.Warn($"Subscription to {ch.NormalizedUuid} of {Name} failed");
			}
			return true;
		}

		private void Close()
		{
			// The exchange ensures only one caller gets the device to detach and dispose; the
			// characteristic handlers are removed even when no device was open.
			var device = Interlocked.Exchange(ref bleDevice, null);
			lock (characteristics)
			{
				foreach (var ch in characteristics.Values)
					ch.ValueChanged -= Characteristic_ValueChanged;
				characteristics.Clear();
				services.Clear();
			}
			if (device == null)
				return;

			device.PairingRequested -= BleDevice_PairingRequested;
			device.ConnectionStatusChanged -= BleDevice_ConnectionStatusChanged;
			device.Dispose();
		}

		private void SetStatus(dravivioDeviceConnectionStatus status)
		{
			lock (statusLock)
			{
				// An unchanged status raises no event.
				if (connectionStatus == status)
					return;
				connectionStatus = status;
			}
			log.Info($"{Name}: {status}");
			CallEvent(_ConnectionStatusChanged, this);
		}

		private BleGattCharacteristic GetCharacteristic(Guid characteristic)
		{
			lock (characteristics)
				return characteristics.GetValueOrDefault(characteristic);
		}

		private async Task<bool> Write(BleGattCharacteristic ch, byte[] data, bool withResponse)
		{
			try
			{
				if (await ch.WriteValueAsync(data, withResponse))
					return true;
				log.Warn($"Write to {ch.NormalizedUuid} of {Name} failed");
			}
			catch (Exception ex)
			{
				log.Warn($"Write to {ch.NormalizedUuid} of {Name} failed", ex);
			}
			// Both a refused write and an exception end here as false, after being logged.
			return false;
		}

		private void Receive(Guid characteristic, byte[] data)
		{
			try
			{
				Controller?.ReceiveData(characteristic, data);
			}
			catch (Exception ex)
			{
				// A controller exception is logged so that BleDataReceived is still raised for the
				// same data.
				log.Error($"Data of {characteristic} from {Name} not handled", ex);
			}
			BleDataReceived?.Invoke(this, characteristic, data);
		}

		private void Characteristic_ValueChanged(object sender, byte[] data)
		{
			Receive(((BleGattCharacteristic)sender).NormalizedUuid, data);
		}

		private void BleDevice_ConnectionStatusChanged(object sender, object args)
		{
			var device = bleDevice;
			// Events from a replaced device are ignored, and so are events during Connecting,
			// since ConnectAsync sets that outcome itself.
			if (sender != device || connectionStatus == dravivioDeviceConnectionStatus.Connecting)
				return;

			if (device.IsConnected)
			{
				SetStatus(dravivioDeviceConnectionStatus.Connected);
			}
			else if (connectionStatus == dravivioDeviceConnectionStatus.Connected)
			{
				Controller?.DeviceDisconnected();
				SetStatus(dravivioDeviceConnectionStatus.Disconnected);
			}
		}

		private void BleDevice_PairingRequested(object sender, BleDevicePairingRequestedEventArgs args)
		{
			// A later request replaces one that has not been answered.
			pairingRequest = args;
			CallEvent(pairingPasskeyRequest, this);
		}
	}
}
