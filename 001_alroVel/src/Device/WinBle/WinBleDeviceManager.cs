/*
 * Manages Windows BLE devices on top of a hardware controller. It runs scans through a scanner fed
 * with a fixed service filter, turns the results into discovered items, and creates devices with a
 * controller chosen from their trainer class. Created devices are kept in internalDeviceList,
 * which is changed only under its lock. They are connected on creation and again when the shared
 * watcher reports them. A scan lasts from ScanForNewDevices until the scanner raises Stopped; that
 * clears the flag and detaches the scan handlers. When BLE is unsupported the constructor wires
 * nothing, and Dispose skips the matching teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using alroVel.Device.Trainer;
using alroVel.Device.BLE;
using alroVel.Message;
using System.Reflection;
using System.Diagnostics;
using alroVel.Device.Controller.DeviceInformation;
using Sydenor.Ble;

namespace alroVel.Device.WinBle
{
	public class WinBleDeviceManager : dravivioDeviceManager
	{
		// **************************************
		// * CONST ******************************
		// **************************************
		public const int SCAN_TIMEOUT_IN_SEC = 30;

		// **************************************
		// * PUBLIC *****************************
		// **************************************
		public event EventHandler<object> BleStateChanged
		{
			// Subscriptions are kept in a dravivioWeakEvent wrapper and raised from
			// Hw_BleStateChanged with this manager as sender.
			add { bleStateChanged += value; }
			remove { bleStateChanged -= value; }
		}

		public bool IsBleSupported => hw.IsBleSupported;
		public BleState BleState => hw.BleState;
		public bool IsBleOn => BleState == BleState.On;
		/// <summary>
		/// Any state other than NotPresent counts as present, even when BLE is off.
		/// </summary>
		public bool IsBlePresent => BleState != BleState.NotPresent;

		public WinBleDeviceManager(WinBleHWController hardwareController)
		{
			this.hw = hardwareController ?? throw new ArgumentNullException(nameof(hardwareController));

			// Without BLE support no handlers are attached and scanner stays null; Dispose checks
			// the same flag before tearing anything down.
			if (!IsBleSupported)
				return;

			hw.BleStateChanged += Hw_BleStateChanged;
			hw.Watcher.Added += Watcher_Added;
			hw.Watcher.Updated += Watcher_Updated;

			// The scanner is given the shared watcher and servicesScanFilter.
			scanner = new WinBleDeviceScanner(hw.Watcher, servicesScanFilter);
		}

		public override bool ScanInProgress => scanInProgress;

		public override bool ScanForNewDevices(dravivioTrainerType trainerType)
		{
			// A second call during a scan returns false and leaves the running scan untouched.
			if (ScanInProgress)
				return false;

			base.ScanForNewDevices(trainerType);

			scanInProgress = true;
			// The handlers are attached for each scan and removed in ScanStopped, so repeated
			// scans do not stack them.
			scanner.Added += Scanner_Received;
			scanner.Stopped += Scanner_Stopped;

			IEnumerable<string> excludedDevices = null;
			lock (internalDeviceList)
			{
				// IDs of devices already created are passed to the scanner as exclusions.
				excludedDevices = internalDeviceList.Select(d => d.DeviceInfo).Cast<WinBleDeviceInfo>().Select(d => d.DeviceID.IDValue);
			}
			scanner.Start(excludedDevices);

			return true;
		}

		public override string GetSystemInfo() => hw.GetSystemInfo();

		public void CheckHwEnabled(bool enable) => hw.CheckHwEnabled(enable);


		public override void StopScanningDevices()
		{
			if (!ScanInProgress)
				return;

			// This only asks the scanner to stop; scanInProgress is cleared later in ScanStopped,
			// once the scanner raises Stopped.
			scanner?.Stop();
		}

		public override dravivioDevice CreateDevice(dravivioDeviceInfo deviceInfo)
		{
			// Returns null and registers nothing for a non-WinBle info, an already created device,
			// a missing watcher or an unhandled trainer class.
			var castedDeviceInfo = deviceInfo as WinBleDeviceInfo;
			if (castedDeviceInfo == null)
				return null;

			if (IsDeviceCreated(deviceInfo))
				return null;

			if (hw.Watcher == null)
			{
				log.Warn($"Cannot create BLE device. WinBle watcher not started.");
				return null;
			}

			var dravivioBleDevice = new WinBleDevice(castedDeviceInfo);

			// Without a represented trainer the device is treated as a remote control or a generic
			// BLE device. Otherwise the trainer class picks the controller, which is built around
			// dravivioBleDevice and not kept in a field here.
			if (castedDeviceInfo.RepresentedTrainerInfo == null)
			{
				if (castedDeviceInfo.IsRemoteControl)
				{
					var rcController = new RemoteControBleController(dravivioBleDevice);
				}
				else
				{
					var genericController = new BleDeviceController(dravivioBleDevice);
				}
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.BKOOL_SMART)
			{
				var bkoolController = new BkoolBleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.JETBLACK_SMART)
			{
				var jetBlackController = new JetBlackBleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1 ||
					 castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.ELITE_POWER1)
			{
				// Also FTMS device 
				if (castedDeviceInfo.DeviceTypeHint == WinBleDeviceType.FTMS)
				{
					var ftmsController = new FtmsBleController(dravivioBleDevice);
				}
				else
				{
					var eliteController = new EliteBleController(dravivioBleDevice, castedDeviceInfo.RepresentedTrainerInfo);
				}
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.TALRODOR_POWERBEAM ||
					 castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.TALRODOR_HAMMERMAGNUS)
			{
				var talroDorErgController = new PowerBeamBleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.SRM_TRAINER)
			{
				var srmController = new SrmBleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.TALRODOR_PHANTOM5)
			{
				var ic400Controller = new IC400BleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.WAHOO_SMART1)
			{
				var kickrController = new KickrBleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.TACX_SMART1)
			{
				var tacxController = new TacxBleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.KETTLER_BLE)
			{
				var kettlerController = new KettlerBleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.KINETIC_INRIDE)
			{
				// As with the Elite classes, an FTMS hint selects the FTMS controller, which
				// matches the FTMS case in MatchTrainerType.
				if (castedDeviceInfo.DeviceTypeHint == WinBleDeviceType.FTMS)
				{
					var ftmsController = new FtmsBleController(dravivioBleDevice);
				}
				else
				{
					var kineticInRideController = new KineticInRidBleController(dravivioBleDevice);
				}
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.KINETIC_SMART)
			{
				if (castedDeviceInfo.DeviceTypeHint == WinBleDeviceType.FTMS)
				{
					var ftmsController = new FtmsBleController(dravivioBleDevice);
				}
				else
				{
					var kineticSmartController = new KineticSmartBleController(dravivioBleDevice);
				}
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.FTMS_SMART)
			{
				var ftmsController = new FtmsBleController(dravivioBleDevice);
			}
			else if (castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL ||
					 castedDeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL)
			{
				var genericController = new BleDeviceController(dravivioBleDevice);
			}
			else
			{
				// An unhandled class returns here, before the device is registered or connected.
				log.Error("NOT IMPLEMENTED DEVICE CLASS FOR BLUEGIGA" + castedDeviceInfo.RepresentedTrainerInfo.TrainerClass.Name);
				return null;
			}
			
			// The earlier IsDeviceCreated check ran outside the lock, so it is repeated inside it;
			// if two calls race for the same info, only one device is registered and the other
			// call returns null.
			lock (internalDeviceList)
			{
				if (IsDeviceCreated(deviceInfo)) // Controller must be created before!
					return null;

				internalDeviceList.Add(dravivioBleDevice);
			}

			// Pairing events are hooked only after registration, and DestroyDevice unhooks them.
			dravivioBleDevice.PairingPasskeyRequest += BleDevice_PairingPasskeyRequest;
			dravivioBleDevice.BondingFinished += BleDevice_BondingFinished;

			// DeviceAdded is raised before Connect, so listeners see the device before any
			// connection attempt.
			CallEvent(_DeviceAdded, dravivioBleDevice);
			dravivioBleDevice.Connect();
			return dravivioBleDevice;
		}

		public override bool DestroyDevice(dravivioDevice device)
		{
			lock (internalDeviceList)
			{
				// The removal decides the result: a device not in the list returns false and is
				// neither unhooked nor disconnected, so a second DestroyDevice call has no effect.
				if (!internalDeviceList.Remove(device))
					return false;
			}

			if (device is WinBleDevice winBleDevice)
			{
				winBleDevice.PairingPasskeyRequest -= BleDevice_PairingPasskeyRequest;
				winBleDevice.BondingFinished -= BleDevice_BondingFinished;
			}

			device.Disconnect();
			return true;
		}

		public override void Dispose()
		{
			base.Dispose();

			if (IsBleSupported)
			{
				// This mirrors the constructor, since the scanner and the watcher handlers exist
				// only when BLE is supported.
				scanner.Dispose();

				hw.BleStateChanged -= Hw_BleStateChanged;
				hw.Watcher.Added -= Watcher_Added;
				hw.Watcher.Updated -= Watcher_Updated;
				hw.Dispose();
			}
		}


		// **************************************
		// * PRIVATE ****************************
		// **************************************
		private readonly WinBleHWController hw;
		private dravivioWeakEvent<EventHandler<object>> bleStateChanged;
		private WinBleDeviceScanner scanner;
        private bool scanInProgress;
		/// <summary>
		/// Passed to the scanner in the constructor.
		/// </summary>
		private readonly List<Guid> servicesScanFilter = new List<Guid>()
		{
			BleApi.GUID_BKOOL_SERVICE,

			BleApi.GUID_HEARTRATE,
			BleApi.GUID_COMBO,
			BleApi.GUID_POWER,
			BleApi.GUID_POWERBEAM,
			BleApi.GUID_KICKER,
			BleApi.GUID_TACX_VORTEX,
			BleApi.GUID_TACX_FEC,
			BleApi.GUID_SRM_TRAINER,

			BleApi.GUID_ELITE_TRAINER,
			BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE,
			BleApi.GUID_KINETIC_SMART_POWERSERVICE,
			BleApi.GUID_JETBLACK_SERVICE,
			BleApi.GUID_FTMS
		};

		private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		private void Scanner_Stopped(object sender, object e)
		{
			// scanInProgress is cleared only through this handler.
			ScanStopped();
		}

		private void Scanner_Received(object sender, WinBleDeviceInfoAddedEventArgs e)
		{
			var foundDevice = e.DeviceInfo;
			// Devices that are already created are ignored.
			if (IsDeviceCreated(foundDevice))
				return;

			log.Info($"Scan found: {foundDevice.DeviceID.IDValue} {foundDevice.Name}");
			// A device matching the requested trainer type is tagged with it, so CreateDevice can
			// choose its controller. Otherwise only devices without resistance control, meaning
			// General or remote-control hints, are listed, so trainers of another type stay
			// hidden.
			if (discoverTrainerType != null && foundDevice.MatchTrainerType(discoverTrainerType))
			{
				foundDevice.RepresentedTrainerInfo = discoverTrainerType;
				AddDiscoveredItem(foundDevice, null);
			}
			else
			{
				if (!foundDevice.SupportResistanceControl)
				{
					AddDiscoveredItem(foundDevice, null);
				}
			}
		}

		private void ScanStopped()
		{
			scanInProgress = false;
			// The handlers are removed before DeviceDiscoverFinished is raised, so later scanner
			// events no longer reach this manager.
			scanner.Added -= Scanner_Received;
			scanner.Stopped -= Scanner_Stopped;
			CallEvent(_DeviceDiscoverFinished, this);
		}

		private void Hw_BleStateChanged(WinBleHWController sender, object e)
		{
			bleStateChanged?.Call(this, e);
		}

		private void Watcher_Added(WinBleDeviceWatcher sender, Sydenor.Ble.BleWatcherAddedEventArgs args)
		{
			log.Debug($"Received device from BLE watcher - {args.Device.Name}");
			// A watcher sighting reconnects a device already created with that ID; unknown IDs are
			// ignored.
			if (GetDeviceByIdValue(args.Device.Id) is WinBleDevice device)
				device.Connect();
		}

		private void Watcher_Updated(WinBleDeviceWatcher sender, Sydenor.Ble.BleWatcherAddedEventArgs args)
		{
			log.Debug($"Received device update from BLE watcher - {args.Device.Name}");
			// An update reconnects only a device that is currently Disconnected; devices in any
			// other state are left alone.
			if (GetDeviceByIdValue(args.Device.Id) is WinBleDevice device && device.ConnectionStatus == dravivioDeviceConnectionStatus.Disconnected)
				device.Connect();
		}

		private void BleDevice_PairingPasskeyRequest(dravivioIBleBondableDevice device)
		{
			dravivioApplicationBackend.PublishMessageLastInstance(new dravivioBlePairingPasskeyRequestMessage(device, this));
		}

		private void BleDevice_BondingFinished(dravivioIBleBondableDevice device, bool success)
		{
			// The warning is published only when bonding fails for a device hinted as Kettler;
			// every other result publishes nothing.
			if (device is WinBleDevice bleDevice &&
				((WinBleDeviceInfo)bleDevice.DeviceInfo).DeviceTypeHint == WinBleDeviceType.Kettler &&
				!success)
			{
				dravivioApplicationBackend.PublishMessageLastInstance(alroVelMessage.CreateWithLink(alroVelMessageLevel.Warn,
					Properties.Resources.WinBleKettlerPairingWarn,
					"https://support.example/ble-winble"));
			}
		}
	}
}
