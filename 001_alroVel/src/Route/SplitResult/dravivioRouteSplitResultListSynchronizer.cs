/*
 * Fetches a route's split results through one API operation and replaces the list's contents with
 * the answer. Synchronize starts the operation and keeps it in opGetSplits, which is what
 * SynchronizationRunning reports. OpGetSplits_onFinish consumes the result, and DeallocOperations
 * detaches the handler and clears the field.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Route.SplitResult
{
    /// <summary>
    /// Synchronizes a list of split results
    /// </summary>
    public class dravivioRouteSplitResultListSynchronizer : dravivioSynchronizer
    {
        private dravivioRouteSplitResultList splitList;

        public dravivioRouteSplitResultListSynchronizer(dravivioRouteSplitResultList list) : base(list)
        {
            this.splitList = list;
        }

        private dravivioApiOperationRouteSplitResults opGetSplits;

        protected override void DeallocOperations()
        {
            if (opGetSplits != null)
            {
                opGetSplits.onFinish -= OpGetSplits_onFinish;
                opGetSplits = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get { return opGetSplits != null; }
        }

        private void OpGetSplits_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            // The list is cleared and refilled from the response, never merged, and it is saved
            // before success is reported. The result is read from the opGetSplits field, so that
            // field must still be set when this handler runs.
            splitList.Clear();
            splitList.AddRange(opGetSplits.Result);

            splitList.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base refuses, no operation is created and the caller gets false.
            if (!base.Synchronize())
                return false;

            // Without a device manager or trainer, the request asks for current-formula results
            // only.
            var currentFormula = splitList.ListOwner.DeviceManager?.Trainer?.ControlTypeCurrentFormula ?? true;
            opGetSplits = new dravivioApiOperationRouteSplitResults(
                splitList.ListOwner, splitList.Route.Id, currentFormula
                );
            opGetSplits.onFinish += OpGetSplits_onFinish;
            opGetSplits.Start();
            return true;
        }
    }
}
