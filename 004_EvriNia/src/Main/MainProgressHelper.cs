/*
 * Awaits a task or TaskCompletionSource while the main progress indicator is shown. It publishes
 * MainProgressMessage Show, then Hide, through the event aggregator taken from IoC, and can also
 * disable the right bar for the same span. A null input or an already completed one returns at
 * once and publishes nothing. Hide and re-enable sit in finally blocks, so they go out even when
 * the task faults or is cancelled, and the exception still propagates.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using alroVel.Threading;

namespace EvriNia.Main
{
    public static class MainProgressHelper
    {
        public static async Task WaitForTcs(TaskCompletionSource<bool> tcs, bool disableRightBar = false)
        {
            if (tcs == null) return;

            var task = tcs.Task;
            if (task.IsCompleted) return;

            var eventAggregator = GetMessenger();
            eventAggregator.PublishOnUIThread(MainProgressMessage.Show);

            if (disableRightBar)
            {
                // BeginPublishOnUIThread queues the message without waiting, while Show is
                // published with PublishOnUIThread.
                eventAggregator.BeginPublishOnUIThread(EnableRightBarMessage.Disable);
            }

            try
            {
                await task;
            }
            finally
            {
                eventAggregator.PublishOnUIThread(MainProgressMessage.Hide);

                if (disableRightBar)
                {
                    eventAggregator.BeginPublishOnUIThread(EnableRightBarMessage.Enable);
                }
            }
        }

        public static async Task<T> WaitForTask<T>(Task<T> task, bool disableRightBar = false)
        {
            if (task == null) return default(T);

            // An already completed task returns Result directly. If that task faulted, Result
            // throws an AggregateException, not the inner exception that await would rethrow.
            if (task.IsCompleted) return task.Result;

            var eventAggregator = GetMessenger();
            eventAggregator.PublishOnUIThread(MainProgressMessage.Show);

            if (disableRightBar)
            {
                eventAggregator.BeginPublishOnUIThread(EnableRightBarMessage.Disable);
            }

            try
            {
                return await task;
            }
            finally
            {
                eventAggregator.PublishOnUIThread(MainProgressMessage.Hide);

                if (disableRightBar)
                {
                    eventAggregator.BeginPublishOnUIThread(EnableRightBarMessage.Enable);
                }
            }
        }

        public static async Task WaitForTask(Task task, bool disableRightBar = false)
        {
            // Wraps the non-generic task with ToTaskT so the generic overload handles progress and
            // the right bar.
            await WaitForTask(task.ToTaskT(), disableRightBar);
        }

        private static IEventAggregator GetMessenger()
        {
            // The aggregator is resolved from the IoC container on every call rather than cached.
            return IoC.Get<IEventAggregator>();
        }
    }
}
