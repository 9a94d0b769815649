/*
 * Debounces an action: each Invoke cancels the pending one and restarts the countdown, so of quick
 * repeated calls only the last action runs, delay milliseconds after that call, on a thread-pool
 * thread.
 */
using System;
using System.Threading;

namespace alroVel.Threading
{
    /// <summary>
    /// Runs an action once after a delay, unless cancelled before.
    /// </summary>
    public class DelayedAction
    {
        private readonly int delay;
        private CancellationTokenSource cancellation;

        public DelayedAction(int delay)
        {
            this.delay = delay;
        }

        public void Invoke(Action action)
        {
            Cancel();
            var cts = new CancellationTokenSource();
            cancellation = cts;
            System.Threading.Tasks.Task.Delay(delay, cts.Token).ContinueWith(t =>
            {
                // A cancelled delay ends as canceled, so the dropped action is skipped.
                if (!t.IsCanceled)
                {
                    action();
                }
            });
        }

        public void Cancel()
        {
            cancellation?.Cancel();
            cancellation = null;
        }
    }
}
