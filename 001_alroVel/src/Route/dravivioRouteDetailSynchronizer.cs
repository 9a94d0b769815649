/*
 * Synchronizes one route's detail with the server. Synchronize first runs the base check, then
 * starts a route detail API operation for the route's owner and overview ID. The finish handler
 * either reports failure, or copies the result into the route, saves it locally without
 * synchronization and reports success. SynchronizationRunning stays true while the operation
 * reference is held, and DeallocOperations detaches the handler and drops that reference.
 */
using alroVel.Synchronization;
using alroVel.Api;
using alroVel.User;
using System.Diagnostics.Contracts;

namespace alroVel.Route
{
    public class dravivioRouteDetailSynchronizer : dravivioSynchronizer
    {
        private dravivioApiOperationRouteDetail opGetDetail;
        private dravivioRoute route;

        public dravivioRouteDetailSynchronizer(dravivioRoute routeToSync) : base(routeToSync)
        {
            this.route = routeToSync;
        }

        protected override void DeallocOperations()
        {
            if (opGetDetail != null)
            {
                opGetDetail.onFinish -= opGetDetail_onFinish;
                opGetDetail = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return opGetDetail != null;
            }
        }

        private void opGetDetail_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            route.UpdateFromObject(opGetDetail.Result);
            route.SaveWithoutSynchronization();
            this.SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
            {
                return false;
            }

            // The route ID comes from the overview, so OverView and Owner must be set before
            // calling.
            opGetDetail = new dravivioApiOperationRouteDetail(route.Owner, route.OverView.ID);
            opGetDetail.onFinish += opGetDetail_onFinish;
            opGetDetail.Start();

            return true;
        }
    }
}
