/*
 * Runs a synchronization as one server operation: Synchronize creates a fresh operation from the
 * factory, subscribes to its finish event and starts it. On success the typed result goes to the
 * update action before success is reported; otherwise failure is reported. A run counts as running
 * while the field holds an operation.
 */
using System;
using alroVel.Api;

namespace alroVel.Synchronization
{
    /// <summary>
    /// Synchronizes an object with one call of the server: the call's result updates the object.
    /// </summary>
    public class dravivioApiOperationSynchronizer<T> : dravivioSynchronizer
    {
        private readonly Func<dravivioApiOperation<T>> createOperation;
        private readonly Action<T> update;
        private dravivioApiOperation<T> operation;

        public dravivioApiOperationSynchronizer(dravivioISynchronizable syncObject, Func<dravivioApiOperation<T>> createOperation, Action<T> update) : base(syncObject)
        {
            this.createOperation = createOperation;
            this.update = update;
        }

        public override bool SynchronizationRunning
        {
            get { return operation != null; }
        }

        public override bool Synchronize()
        {
            // The base decides whether a run may start; when it refuses, no operation is created.
            if (!base.Synchronize())
                return false;
            operation = createOperation();
            operation.onFinish += Operation_onFinish;
            operation.Start();
            return true;
        }

        /// <summary>
        /// Unsubscribes before dropping the reference, so a discarded operation can no longer call
        /// back into this synchronizer.
        /// </summary>
        protected override void DeallocOperations()
        {
            if (operation != null)
            {
                operation.onFinish -= Operation_onFinish;
                operation = null;
            }
        }

        private void Operation_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }
            // The cast holds because each operation comes from createOperation, which returns the
            // typed operation.
            update(((dravivioApiOperation<T>)op).Result);
            SynchronizationSucceed();
        }
    }
}
