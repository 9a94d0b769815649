/*
 * Synchronizes one dashboard with the server. Synchronize starts a single GetDashboard request,
 * and its finish handler either reports failure or copies the result into the dashboard and the
 * shared notification list. Both are saved without triggering another synchronization. While the
 * request object is held the synchronizer reports itself as running, and DeallocOperations
 * detaches the handler and drops the request.
 */
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Dashboard
{
    public class dravivioDashboardSynchronizer : dravivioSynchronizer
    {
        #region private

        dravivioDashboard _dashboard;
        dravivioApiOperationGetDashboard _opGet;

        #endregion //private

        public dravivioDashboardSynchronizer(dravivioDashboard dashboard) : base(dashboard)
        {
            _dashboard = dashboard;
        }

        protected override void DeallocOperations()
        {
            if (_opGet != null)
            {
                _opGet.onFinish -= OpGet_onFinish;
                _opGet = null;
            }
        }

        public override bool SynchronizationRunning => _opGet != null;

        private void OpGet_onFinish(dravivioApiOperation op)
        {
            // A successful call with a null Result also counts as a failure, so the dashboard is
            // left untouched.
            if (!op.Success || _opGet.Result == null)
            {
                SynchronizationFail();
                return;
            }

            var downloaded = _opGet.Result;

            // The dashboard is updated and saved before the notifications, which are merged with
            // remove false, so stored notifications missing from this response stay in the list.
            _dashboard.Update(downloaded.Item1);
            _dashboard.SaveWithoutSynchronization();

            _dashboard.NotificationList.Update(downloaded.Item2, false);
            _dashboard.NotificationList.SaveWithoutSynchronization();

            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base refuses, no request is created and false is returned.
            if (!base.Synchronize())
                return false;

            _opGet = new dravivioApiOperationGetDashboard(_dashboard.Owner);
            _opGet.onFinish += OpGet_onFinish;
            _opGet.Start();

            return true;
        }

    }

}
