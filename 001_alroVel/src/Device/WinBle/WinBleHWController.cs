using System;
using System.Threading;
using log4net;
using Sydenor.Ble;

namespace alroVel.Device.WinBle
{
	/// <summary>
	/// The computer's own Bluetooth LE (through Windows): whether Windows supports it, the state of its radio (checked
	/// every few seconds) and the watcher of the devices in range, which runs while the radio is on and Windows BLE is used.
	/// </summary>
	public class WinBleHWController : IDisposable
	{
		private const int StateCheckPeriod = 5000;
		private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

		private readonly Timer stateTimer;
		private dravivioWeakEvent<TypedEventHandler<WinBleHWController, object>> bleStateChanged;
		private BleState bleState = BleState.NotPresent;
		private bool enabled;
		private bool watching;

		public WinBleHWController()
		{
			IsBleSupported = BleChecker.IsBleSupported();
			if (!IsBleSupported)
				return;

			Watcher = new WinBleDeviceWatcher();
			Watcher.Stopped += Watcher_Stopped;
			stateTimer = new Timer(CheckState, null, 0, StateCheckPeriod);
		}

		public event TypedEventHandler<WinBleHWController, object> BleStateChanged
		{
			add { bleStateChanged += value; }
			remove { bleStateChanged -= value; }
		}

		public bool IsBleSupported { get; }

		public WinBleDeviceWatcher Watcher { get; }

		public BleState BleState => bleState;

		/// <summary>
		/// Uses Windows BLE for the devices (enable) or not (the devices connect through another way).
		/// </summary>
		public void CheckHwEnabled(bool enable)
		{
			if (!IsBleSupported)
				return;

			enabled = enable;
			stateTimer.Change(0, StateCheckPeriod);
		}

		public string GetSystemInfo()
		{
			return $"Windows BLE supported: {IsBleSupported}, state: {BleState}, used: {enabled}, devices in range: {Watcher?.DevicesCount ?? 0}";
		}

		public void Dispose()
		{
			stateTimer?.Dispose();
			Watcher?.Dispose();
		}

		private void Watcher_Stopped(WinBleDeviceWatcher sender, object args)
		{
			watching = false;
		}

		private async void CheckState(object state)
		{
			BleState newState;
			try
			{
				newState = await BleChecker.GetBleState();
			}
			catch (Exception ex)
			{
				log.Warn("BLE state check failed", ex);
				newState = BleState.NotPresent;
			}

			bool watch = enabled && newState == BleState.On;
			if (watch != watching)
			{
				watching = watch;
				if (watch)
					Watcher.Start();
				else
					Watcher.Stop();
			}

			if (newState == bleState)
				return;

			log.Info($"BLE state changed: {bleState} -> {newState}");
			bleState = newState;
			bleStateChanged?.Call(this, newState);
		}
	}
}
