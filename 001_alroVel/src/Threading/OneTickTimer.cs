/*
 * Runs a callback repeatedly with Period milliseconds between one tick's end and the next tick's
 * start, by arming a one-shot Timer and re-arming it after each callback; the sync lock guards
 * started, running and timer, and Stop or Dispose clear started so no further tick is armed.
 */
using System;
using System.Threading;

namespace alroVel.Threading
{
    /// <summary>
    /// Periodic timer whose callback never runs twice at once: the next tick is planned only after the callback returns.
    /// </summary>
    public class OneTickTimer : IDisposable
    {
        private readonly TimerCallback callback;
        private readonly object sync = new object();
        private Timer timer;
        private bool started;
        private bool running;

        public OneTickTimer(TimerCallback callback, int period)
        {
            this.callback = callback;
            this.Period = period;
            // Created with no due time, so nothing fires until Start.
            this.timer = new Timer(Tick);
        }

        /// <summary>
        /// Milliseconds between the end of one tick and the start of the next.
        /// </summary>
        public int Period { get; set; }

        public bool Started
        {
            get { return started; }
        }

        public void Start()
        {
            Start(Period);
        }

        public void Start(int dueTime)
        {
            lock (sync)
            {
                if (timer == null)
                {
                    return;
                }
                started = true;
                // While a callback runs, its finally block re-arms the timer with Period, since
                // started is now true.
                if (!running)
                {
                    timer.Change(dueTime, Timeout.Infinite);
                }
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                started = false;
                timer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void Tick(object state)
        {
            lock (sync)
            {
                if (!started)
                {
                    return;
                }
                running = true;
            }
            // The callback runs outside the lock, so Start, Stop and Dispose on other threads do
            // not wait for it.
            try
            {
                callback(this);
            }
            finally
            {
                lock (sync)
                {
                    running = false;
                    // timer is null after Dispose, which a tick already in flight must not touch.
                    if (started && timer != null)
                    {
                        timer.Change(Period, Timeout.Infinite);
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                started = false;
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
