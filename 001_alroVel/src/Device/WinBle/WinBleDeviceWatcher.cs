/*
 * Wraps a Sydenor.Ble.BleWatcher and re-raises its Added, Updated and Stopped events with this
 * wrapper as sender, so subscribers such as the device manager see one typed source. Start and
 * Stop log failures instead of throwing, so callers never get an exception from the inner watcher.
 * Dispose detaches the Added and Stopped handlers and then stops the watcher.
 */
using System;
using System.Collections.Generic;


using log4net;

namespace alroVel.Device.WinBle
{
	public class WinBleDeviceWatcher : IDisposable
	{
		public event TypedEventHandler<WinBleDeviceWatcher, Sydenor.Ble.BleWatcherAddedEventArgs> Added
		{
			add { added += value; }
			remove { added -= value; }
		}

		public event TypedEventHandler<WinBleDeviceWatcher, Sydenor.Ble.BleWatcherAddedEventArgs> Updated
		{
			add { updated += value; }
			remove { updated -= value; }
		}

		public event TypedEventHandler<WinBleDeviceWatcher, object> Stopped
		{
			add { stopped += value; }
			remove { stopped -= value; }
		}

		public int DevicesCount => bleWatcher.DevicesCount;

		public WinBleDeviceWatcher()
		{
			// The handlers are attached once here, so Start and Stop can be called repeatedly
			// without subscribing again.
			bleWatcher = new Sydenor.Ble.BleWatcher();
			bleWatcher.Added += BleWatcher_Added;
			bleWatcher.Updated += BleWatcher_Updated;
			bleWatcher.Stopped += BleWatcher_Stopped;
		}

		public List<Sydenor.Ble.BleSimpleDeviceInfo> GetDevices()
		{
			return bleWatcher.GetDevices();
		}

		public void Start()
		{
			// Exceptions are logged and swallowed, so a failed start shows up only in the log.
			try
			{
				bleWatcher.Start();
				log.Debug("Ble watcher started.");
			}
			catch (Exception ex)
			{
				log.Error("Ble watcher start failed.", ex);
			}
		}


		public void Stop()
		{
			try
			{
				bleWatcher.Stop();
				log.Debug("Ble watcher stopped.");
			}
			catch (Exception ex)
			{
				log.Error("Ble watcher stop failed.", ex);
			}
		}

		public void Dispose()
		{
			bleWatcher.Added -= BleWatcher_Added;
			bleWatcher.Stopped -= BleWatcher_Stopped;
			Stop();
		}

		private Sydenor.Ble.BleWatcher bleWatcher;
		/// <summary>
		/// Subscriptions are held in dravivioWeakEvent wrappers and raised through Call.
		/// </summary>
		private dravivioWeakEvent<TypedEventHandler<WinBleDeviceWatcher, Sydenor.Ble.BleWatcherAddedEventArgs>> added;
		private dravivioWeakEvent<TypedEventHandler<WinBleDeviceWatcher, Sydenor.Ble.BleWatcherAddedEventArgs>> updated;
		private dravivioWeakEvent<TypedEventHandler<WinBleDeviceWatcher, object>> stopped;

		private static ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

		private void BleWatcher_Added(object sender, Sydenor.Ble.BleWatcherAddedEventArgs e)
		{
			var deviceInfo = e.Device;
			// The IsDebugEnabled check skips building the interpolated string when debug logging
			// is off.
			if (log.IsDebugEnabled)
				log.Debug($"BLE watcher device added: {deviceInfo.Name} {deviceInfo.Id}");

			added?.Call(this, e);
		}

		private void BleWatcher_Updated(object sender, Sydenor.Ble.BleWatcherAddedEventArgs e)
		{
			var updateInfo = e.Device;
			updated?.Call(this, e);
		}

		private void BleWatcher_Stopped(object sender, object args)
		{
			// Stopped carries null arguments; only the sender identifies the source.
			stopped?.Call(this, null);
		}
	}
}
