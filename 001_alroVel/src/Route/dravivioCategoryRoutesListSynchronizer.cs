/*
 * Refreshes the route category list from the server. Synchronize starts one category download when
 * the base allows it, and synchronization counts as running while that operation is held. On
 * success the downloaded categories are merged into the list and saved without triggering another
 * synchronization, and then success is reported. On failure only the failure is reported.
 */
using System.Collections.Generic;
using alroVel.Category;
using alroVel.Synchronization;

namespace alroVel.Route
{
    public class dravivioCategoryRoutesListSynchronizer : dravivioSynchronizer
    {
        private dravivioApiOperationGetRouteCategories opFind;
        private dravivioCategoryRoutesList categoryRoutesList;

        public dravivioCategoryRoutesListSynchronizer(dravivioCategoryRoutesList list)
        {
            this.categoryRoutesList = list;
        }

        /// <summary>
        /// Unhooks the finish handler and drops the operation, which is what makes
        /// SynchronizationRunning false again.
        /// </summary>
        protected override void DeallocOperations()
        {
            if (opFind != null)
            {
                opFind.onFinish -= opFind_onFinish;
                opFind = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get { return opFind != null; }
        }

        private void opFind_onFinish(Api.dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            List<dravivioCategory> downloaded = opFind.Result;
            this.categoryRoutesList.UpdateCategories(downloaded);
            this.categoryRoutesList.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize()) return false;

            opFind = new dravivioApiOperationGetRouteCategories(this.categoryRoutesList.ListOwner);
            opFind.onFinish += opFind_onFinish;
            opFind.Start();
            return true;
        }
    }
}
