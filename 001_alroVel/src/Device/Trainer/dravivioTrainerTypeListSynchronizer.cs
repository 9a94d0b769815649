/*
 * Fetches trainer types from the API and merges them into the list. Synchronize starts one
 * operation once the base check passes. The finish handler either reports failure, or merges the
 * result by Id, saves and reports success. SynchronizationRunning stays true until
 * DeallocOperations unsubscribes and clears the operation.
 */
using alroVel.Api;
using alroVel.Collections;
using alroVel.Synchronization;

namespace alroVel.Device.Trainer
{
    public class dravivioTrainerTypeListSynchronizer : dravivioSynchronizer
    {
        dravivioTrainerTypeList _trainerList;
        public dravivioTrainerTypeListSynchronizer(dravivioTrainerTypeList trainerList) : base(trainerList)
        {
            _trainerList = trainerList;
        }

        protected override void DeallocOperations()
        {
            if (opGet != null)
            {
                opGet.onFinish -= OpGet_onFinish;
                opGet = null;
            }
        }


        dravivioApiOperationGetTrainers opGet;
        public override bool SynchronizationRunning
        {
            get
            {
                return (opGet != null);
            }
        }

        private void OpGet_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            var result = ((dravivioApiOperationGetTrainers)op).Result;

            _trainerList.Update(result);
            // Saves the merged list without triggering another synchronization, before success is
            // reported.
            _trainerList.SaveWithoutSynchronization();

            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize()) { return false; }

            opGet = new dravivioApiOperationGetTrainers(_trainerList.ListOwner);
            // Subscribed before Start so that a finish raised during Start still reaches the
            // handler.
            opGet.onFinish += OpGet_onFinish;
            opGet.Start();

            return true;
        }
    }
}
