/*
 * Runs an action at most once per timeout, driven by the owner calling Poll regularly. Once the
 * timeout has passed since the last restart, Poll fires the action, and the clock restarts from
 * that moment. Disabling makes Poll do nothing. Re-enabling restarts the clock, so a full timeout
 * must pass again before the next call.
 */
using System;

namespace MPCommon
{
    public class PollTimer
    {
        private readonly Action action;
        // DateTime.UtcNow
        private DateTime lastCall;
        private bool enabled = true;

        public PollTimer(Action action, TimeSpan timeOut)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            this.action = action;
            this.Restart(timeOut);
        }

        public TimeSpan TimeOut { get; private set; }

        public bool Enabled
        {
            get => enabled;

            set
            {
                if (this.enabled == value) return;

                if (value)
                {
                    this.Restart();
                }
                else
                {
                    this.enabled = false;
                }
            }
        }

        public void Restart()
        {
            this.lastCall = DateTime.UtcNow;
            this.enabled = true;
        }

        public void Restart(TimeSpan timeOut)
        {
            this.TimeOut = timeOut;
            this.Restart();
        }

        public void Poll()
        {
            if (!enabled) return;
            if (lastCall + TimeOut <= DateTime.UtcNow)
            {
                this.ForceInvoke();
            }
        }

        public void ForceInvoke()
        {
            // Restart runs before the action, so the next interval counts from this call, and an
            // action that sets Enabled to false leaves the timer disabled.
            Restart();
            action();
        }
    }
}
