/*
 * Refreshes one category's route overview list from the server with a find request fixed to that
 * category id. Synchronize starts the find when the base allows it, and synchronization counts as
 * running until the operation is released. A successful reply updates the list with the downloaded
 * overviews and saves it without starting another synchronization, and then success is reported. A
 * failed reply only reports failure.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Route
{
    public class dravivioRouteOverviewListSynchronizer : dravivioSynchronizer
    {
        private dravivioApiOperationRouteFind opFind;

        private dravivioRouteOverviewList overviewList;

        private dravivioRouteFindRequest request = new dravivioRouteFindRequest();

        public dravivioRouteOverviewListSynchronizer(dravivioRouteOverviewList overviewList, int categoryId) : base(overviewList)
        {
            this.overviewList = overviewList;

            // Replaces the field's default request, so every find made by this synchronizer is
            // limited to the given category.
            this.request = new dravivioRouteFindRequest()
            {
                CategoryId = categoryId
            };
        }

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

        private void opFind_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            dravivioRouteOverview[] downloaded = opFind.Result;
            overviewList.Update(downloaded);
            overviewList.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize()) return false;

            opFind = new dravivioApiOperationRouteFind(overviewList.ListOwner, this.request);
            opFind.onFinish += opFind_onFinish;
            opFind.Start();

            return true;
        }
    }
}
