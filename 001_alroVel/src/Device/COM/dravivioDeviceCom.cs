/*
 * Base class for devices on a serial port, driven by a timer and a port that one device owns at a
 * time. AllocatePort claims a dravivioSerialPort, hooks its DataReceived event and starts the
 * timer. Each tick tries OpenCom until it succeeds and then calls DoRoutine, skipping the tick
 * while another device holds the port. Incoming bytes are read under a lock on the port and handed
 * to ReceiveData. DeallocPort tears this down on a background task that AllocatePort waits for.
 */
using alroVel.Device;
using alroVel.Device.COM;
using alroVel.Threading;
using System;
using System.IO.Ports;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MethodBase = System.Reflection.MethodBase;

namespace alroVel.Device.COM
{
	public abstract class dravivioDeviceCom : dravivioDevice
	{
		private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		protected dravivioWeakEvent<DeviceAction> _DeviceScanSuccess;
		public event DeviceAction DeviceScanSuccess
		{
			add
			{
				_DeviceScanSuccess += value;
			}

			remove
			{
				_DeviceScanSuccess -= value;
			}
		}
        
        /// <summary>
        /// Null until AllocatePort and again after teardown; the object also serves as the lock
        /// that serializes opening, routine work, reads and teardown.
        /// </summary>
        protected dravivioSerialPort mainPort;
		/// <summary>
		/// Created in the constructor but started only by AllocatePort; teardown disposes it and
		/// nulls it, so the next allocation builds a new one.
		/// </summary>
		private OneTickTimer _timer;
		/// <summary>
		/// True once OpenCom succeeded or ApplyConnectionStatus ran; it decides whether a tick
		/// opens the port or runs DoRoutine, and ClosePort clears it.
		/// </summary>
		private bool opened = false;
		/// <summary>
		/// Last teardown task; AllocatePort waits on it so its mainPort check sees a finished
		/// release.
		/// </summary>
		private Task _deallocTask;

        protected int _routinePeriod = 2000;

        public dravivioDeviceCom()
		{
			_timer = new OneTickTimer((state) => { ComTimeCallback(state); }, Math.Min(RoutinePeriod,2000));//Da até 2s para o device abrir.
        }

        public dravivioDeviceCom(dravivioDeviceComInfo info)
			:this()
        {
            devInfo = info;
        }

		public dravivioDeviceCom(dravivioDeviceComInfo info, dravivioSerialPort port)
			:this(info)
		{
			AllocatePort(port);
		}

		public override dravivioDeviceConnectionStatus ConnectionStatus
		{
			get
			{
				if (mainPort == null)
					return dravivioDeviceConnectionStatus.Disconnected;
				if (mainPort.internalPort.IsOpen)
					return dravivioDeviceConnectionStatus.Connected;
				return dravivioDeviceConnectionStatus.Disconnected;
			}
		}

		public dravivioSerialPort MainPort
		{
			get
			{
				return mainPort;
			}
		}

		public override dravivioDeviceMainType MainType
		{
			get
			{
				return dravivioDeviceMainType.COM;
			}
		}

        //Routine period for devices with Routine.. Max: 2s
        protected virtual int RoutinePeriod
        {
            get
            {
                return _routinePeriod;
            }
            set
            {
                if (_routinePeriod == value)
                    return;
                _routinePeriod = value;
                if (_timer != null)
                {
                    // Only the timer period is capped; _routinePeriod keeps the requested value,
                    // e.g. 5000 is stored but the timer ticks every 2000 ms.
                    _timer.Period = Math.Min(RoutinePeriod, 2000);
                }
            }
        }

        public void AllocatePort(dravivioSerialPort port)
		{
			var pendingDealloc = _deallocTask;
			if (pendingDealloc != null)
				pendingDealloc.Wait();
			if (mainPort != null) //Você pode criar vario devices na mesma porta e cada device chama AllocatePort. Porém a porta será alocada somente 1 vez.
				return;

            mainPort = port;
            mainPort.internalPort.DataReceived += mainPort_DataReceived;
            mainPort.Lock(this);
			if (_timer == null)
				_timer = new OneTickTimer((state) => { ComTimeCallback(state); }, Math.Min(RoutinePeriod, 2000));
			_timer.Start();
            OnPropertyChanged(() => ConnectionStatus);
            log.Debug("COM device port allocated");
        }

		/// <summary>
		/// Marks the port as opened, so the next tick runs DoRoutine instead of OpenCom.
		/// </summary>
		public virtual void ApplyConnectionStatus(dravivioDevice dev, dravivioSerialPort portFuture)
		{
			opened = true;
		}

		public override void Connect()
		{
			base.Connect();
		}

		public virtual dravivioDeviceCom CreateConnectHelperDevice(dravivioSerialPort port)
		{
			return null;
		}

		public void DeallocPort(dravivioSerialPort p)
		{
			// Only the device that currently owns the port may release it; other callers return
			// without effect.
			if (mainPort != null && mainPort == p && mainPort.CheckAccess(this))
			{            
				// Teardown runs on the thread pool, so the caller returns before the port closes.
				_deallocTask = Task.Run(() => {
						// Locking the port waits for a tick or read in progress to finish before
						// tearing down.
						lock (mainPort)
						{
						if (mainPort == null)
							return;
						try
						{
								if (_timer != null)
								{
									_timer.Dispose();
									_timer = null;
								}
								mainPort.internalPort.DataReceived -= mainPort_DataReceived;
                            ClosePort();
						}
						catch (Exception ex)
						{
							CatchComOperationException(ex);
						}
						finally
						{
								// Ownership is released and mainPort cleared even when closing
								// throws, so the port can be allocated again.
								if(mainPort != null)
									mainPort.Unlock(this);
							mainPort = null;
						}
						OnPropertyChanged(() => ConnectionStatus);
					} 
				});
			}
		}

		public override void Disconnect()
		{
			log.Debug("COM device disconnecting");
			if (mainPort != null)
			{
				DeallocPort(mainPort);
			}
		}

		protected void CatchComOperationException(Exception ex)
		{
			// Expected serial errors are logged as warnings and anything else as an error; derived
			// types such as ObjectDisposedException fall into the InvalidOperationException case.
			switch (ex)
			{
				case ArgumentOutOfRangeException e:
					log.Warn("Wrong parameter using COM port", e);
					break;

				case System.IO.IOException e:
					log.Warn("IO exception using COM port", e);
					break;

                case UnauthorizedAccessException e:
                    log.Warn("Authorization exception using COM port", e);
                    break;

                case InvalidOperationException e:
					log.Warn("Invalid operation exception using COM port", e);
					break;

				default:
					log.Error("COM port operation problem", ex);
					break;
			}
		}

        protected virtual void ClosePort()
        {
            log.Debug("COM device port closing");
            try
            {
                // In BLEMode dravivioSerialPort.Close leaves the port open, but opened is still
                // cleared.
                if (mainPort.internalPort.IsOpen)
                {
                    mainPort.Close();
                }
                opened = false;
            }
            catch (Exception ex)
            {
                CatchComOperationException(ex);
            }
        }

		protected virtual void DoRoutine()
		{ 
        }

		protected virtual bool OpenCom()
		{
			return mainPort.Open();
		}

		protected virtual void ReceiveData(byte[] data)
		{
		}

		private void ComTimeCallback(object state)
		{
			try
			{
				if (log.IsDebugEnabled)
				{
                    log.Debug("COM time callback instance:" + GetHashCode() + "mainport=" + mainPort);
				}

				if (!mainPort.Lock(this))//other device is using this port. Then skip this time round
				{
					return;
				}
				// Holding the port lock keeps a read or teardown from running during OpenCom or
				// DoRoutine.
				lock (mainPort)
				{
					if (!opened)
					{
						if (log.IsDebugEnabled)
						{
							log.Debug("opening COM port: " + mainPort.PortName);
						}
						opened = OpenCom();
						if (log.IsDebugEnabled)
						{
							log.Debug("opening COM port: " + mainPort.PortName + " result:" + opened);
						}
					}
					else
					{
						DoRoutine();
					}
				}
			}
			catch (Exception ex)
			{
				CatchComOperationException(ex);
			}
		}

		private void mainPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the SerialPort event thread; data on a port this device does not own is left
            // unread.
            if (mainPort == null || !mainPort.CheckAccess(this))
                return;
            try
            {
                byte[] data = null;
                lock (mainPort)
                {
                    // Checked again inside the lock because teardown may have cleared mainPort
                    // while this thread waited.
                    if (mainPort == null)
                        return;
                    // Every byte buffered at this moment is read in one call; a zero count gives
                    // an empty array that is not passed on.
                    data = new byte[mainPort.internalPort.BytesToRead];
                    mainPort.internalPort.Read(data, 0, data.Length);
                }
                // ReceiveData runs outside the lock, so overrides do not hold up ticks or
                // teardown.
                if (data != null && data.Length > 0)
                    ReceiveData(data);
            }
            catch (Exception ex)
            {
                CatchComOperationException(ex);
            }
        }
	}
}
