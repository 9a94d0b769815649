/*
 * Refreshes a user's yearly statistics from the server. Synchronize starts a fetch for the stats
 * owner. The finish handler copies the result into the existing stats object, saves it without
 * starting another sync, and reports success or failure. SynchronizationRunning follows the
 * operation field, which DeallocOperations unhooks and clears.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.User
{
    public class dravivioUserYearStatsSynchronizer : dravivioSynchronizer
    {
        private dravivioApiOperationGetUserYearStats _operation;
        private dravivioUserYearStats _stats;

        public dravivioUserYearStatsSynchronizer(dravivioUserYearStats stats) : base(stats)
        {
            _stats = stats;

        }

        protected override void DeallocOperations()
        {
            if (_operation != null)
            {
                _operation.onFinish -= operation_onFinish;
                _operation = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get { return _operation != null; }
        }

        void operation_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }
            // The result is copied into the same stats instance rather than replacing it, so the
            // user's reference and its onSave handler stay valid.
            _stats.UpdateFromObject(_operation.Result);
            _stats.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
            {
                return false;
            }
            _operation = new dravivioApiOperationGetUserYearStats(_stats.Owner);
            _operation.onFinish += operation_onFinish;
            _operation.Start();
            return true;
        }
    }
}
