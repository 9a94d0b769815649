/*
 * Samples this process's private memory every two seconds and logs it whenever it reaches a new
 * 100 MB step, so only growth in peak usage is recorded. Start disposes any existing timer and
 * creates one that fires immediately. Dispose stops it and is also called on a failed memory read;
 * both lock on the instance.
 */
using alroVel;
using alroVel.Threading;
using System;
using System.Threading;
using System.Diagnostics;
using log4net;
using System.Reflection;

namespace EvriNia.Settings
{
	public class SystemHealthService : EvriNia.Container.StartupTask, IDisposable
	{
		private static readonly ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

		private const long MB = 1024 * 1024;
		private const long MEMORY_LOG_QUANTUM = 100 * MB;
		private const int CHECK_INTERVAL = 2000;

		private Timer _timer = null;
		private readonly Process _process;
		private long _nextLogQuantum = MEMORY_LOG_QUANTUM;

		public SystemHealthService()
		{
			_process = Process.GetCurrentProcess();
		}

		public void Start()
		{
			lock (this)
			{
				Dispose();
				_timer = new Timer((TimerCallback)new TimerCallbackMonitor(TimerTick), null, 0, CHECK_INTERVAL);
			}
		}
		public void Dispose()
		{
			lock (this)
			{
				if (_timer == null) return;
				_timer.Dispose();
				_timer = null;
			}
		}

		private long GetUsedMemory()
		{
			try
			{
				_process.Refresh();
				return _process.PrivateMemorySize64;
			}
			catch (Exception ex)
			{
				log.Error("Cannot get process memory.", ex);
				Dispose();
			}
			return 0;
		}

		private void TimerTick(object state)
		{
			// With the next step at 100 MB, a 250 MB reading raises it to 300 MB and logs once,
			// and a later 280 MB reading logs nothing. A failed read returns 0, which never logs.
			long usedMemory = GetUsedMemory();
			// log only if increased next quantum
			if (usedMemory < _nextLogQuantum)
				return;

			// skip MEMORY_LOG_QUANTUM while exceeded
			while (_nextLogQuantum <= usedMemory)
				_nextLogQuantum += MEMORY_LOG_QUANTUM;

			log.Info("Max used memory: " + usedMemory);
		}
	}
}
