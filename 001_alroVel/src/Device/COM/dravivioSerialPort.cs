/*
 * Wraps a SerialPort with single-owner locking. Lock records the first caller as owner and refuses
 * all others until that owner calls Unlock, and CheckAccess tests ownership, each under a private
 * lock object. When BLEAddress is set, Open allows one attempt per five seconds and swallows open
 * errors, and Close leaves the port open.
 */
using alroVel.Threading;
using System;
using System.IO.Ports;
using System.Threading;
using MethodBase = System.Reflection.MethodBase;

namespace alroVel.Device.COM
{
	public class dravivioSerialPort : IDisposable
	{
		//Allow to be used by only one device, other request just be failed.
		private object lockObject;//because device maybe a wrapper instance.
		public SerialPort internalPort { get; private set; }
		public string BLEAddress { get; set; }

		public bool BLEMode
		{
			get
			{
				return !string.IsNullOrEmpty(BLEAddress);
			}
		}

		public string PortName { get; set; }
		private DateTime lastOpen = DateTime.MinValue;

		public dravivioSerialPort(string portName)
		{
			lockObject = new object();
			PortName = portName;
			internalPort = new SerialPort(PortName);
		}

		public dravivioDevice LockDevice { get; private set; }

		public bool Open()
		{
			if (BLEMode)
			{
				// e.g. an attempt at t=0 makes calls at 2 s and 4 s only report IsOpen, and the
				// call at 6 s tries again; lastOpen changes only on a real attempt.
				if (DateTime.Now.Subtract(lastOpen).TotalSeconds < 5)
				{
					//wait a bit.
					return internalPort.IsOpen;
				}

				if(internalPort.IsOpen)
				{
					return true;
				}

				try
				{
					lastOpen = DateTime.Now;
					internalPort.Open();
				}
				catch
				{
					//nothing
				}
				return internalPort.IsOpen;
			}else
            {
                // Outside BLEMode, open errors reach the caller and success returns true.
                internalPort.Open();
                return true;
            }
		}

		public void Close()
		{
			if(!BLEMode)
			{
				internalPort.Close();
			}
		}

		public void Dispose()
		{
			if (internalPort.IsOpen)
			{
				internalPort.Close();
			}
			internalPort.Dispose();
		}

		public bool CheckAccess(dravivioDevice device)
		{
			lock (lockObject)
			{
				return LockDevice == device;
			}
		}

		public bool Lock(dravivioDevice caller)
		{
			lock (lockObject)
			{
				if (LockDevice != null && caller != LockDevice)
				{
					return false;
				}

				LockDevice = caller;
				return true;
			}
		}

		public void Unlock(dravivioDevice caller)
		{
			lock (lockObject)
			{
				if (LockDevice == caller)
				{
					LockDevice = null;
				}
			}
		}
	}
}
