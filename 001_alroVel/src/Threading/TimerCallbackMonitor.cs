using System.Threading;

namespace alroVel.Threading
{
    /// <summary>
    /// Wraps a timer callback so that a tick is skipped while the previous one still runs.
    /// </summary>
    public class TimerCallbackMonitor
    {
        private readonly TimerCallback callback;
        private int running;

        public TimerCallbackMonitor(TimerCallback callback)
        {
            this.callback = callback;
        }

        public void Invoke(object state)
        {
            // The flag goes from 0 to 1 atomically. A tick that overlaps a running one is dropped,
            // not queued.
            if (Interlocked.CompareExchange(ref running, 1, 0) != 0)
            {
                return;
            }
            try
            {
                callback(state);
            }
            finally
            {
                Interlocked.Exchange(ref running, 0);
            }
        }

        /// <summary>
        /// Each conversion makes a new delegate on the same instance, so all of them share one
        /// running flag.
        /// </summary>
        public static implicit operator TimerCallback(TimerCallbackMonitor monitor)
        {
            return monitor.Invoke;
        }
    }
}
