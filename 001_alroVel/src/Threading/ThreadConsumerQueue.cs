/*
 * Lets producers hand items to one background consumer thread without blocking: Add drops and
 * counts an item when the bounded collection is full or closed, and StartConsumer's thread takes
 * items in order until Dispose closes adding.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace alroVel.Threading
{
    /// <summary>
    /// Bounded queue whose items are handled one by one by its own consumer thread.
    /// </summary>
    public class ThreadConsumerQueue<T> : IDisposable
    {
        private readonly BlockingCollection<T> queue;
        private readonly string name;
        private int addFailures;

        public ThreadConsumerQueue(int boundedCapacity, string name)
        {
            this.queue = new BlockingCollection<T>(boundedCapacity);
            this.name = name;
        }

        public Thread ConsumerThread { get; private set; }

        public bool IsAddingCompleted
        {
            get { return queue.IsAddingCompleted; }
        }

        /// <summary>
        /// Number of items dropped because the queue was full or closed.
        /// </summary>
        public int AddFailures
        {
            get { return addFailures; }
        }

        public void StartConsumer(Action<T> consumer, int maxStackSize)
        {
            ConsumerThread = new Thread(() =>
            {
                // Blocks while empty and ends once adding is completed and every queued item is
                // taken.
                foreach (T item in queue.GetConsumingEnumerable())
                {
                    consumer(item);
                }
            }, maxStackSize)
            {
                Name = name,
                IsBackground = true
            };
            ConsumerThread.Start();
        }

        public void Add(T item)
        {
            try
            {
                // Without a timeout TryAdd returns false at once when full, and after
                // CompleteAdding it throws InvalidOperationException; both count as failures.
                if (queue.TryAdd(item))
                {
                    return;
                }
            }
            catch (InvalidOperationException)
            {
            }
            Interlocked.Increment(ref addFailures);
        }

        public void Dispose()
        {
            queue.CompleteAdding();
            // Waits at most five seconds for the consumer to drain what is left; no wait if
            // StartConsumer never ran.
            ConsumerThread?.Join(TimeSpan.FromSeconds(5));
        }
    }
}
