/*
 * Holds the route video records; a dravivioRouteVideosSynchronizer refreshes them against the
 * server every two hours (2 × 3600 seconds).
 */
using System;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Route.RouteVideo
{
	public class dravivioRouteVideoList : dravivioSynchronizableCollection<dravivioRouteVideo>
	{
		public const double SYNC_PERIOD_VIDEO_ROUTES = 2 * 3600;


		public dravivioRouteVideoList(dravivioUser owner)
			: base(owner)
		{
		}
		protected override void CreateSynchronizer()
		{
			_synchronizer = new dravivioRouteVideosSynchronizer(this);
		}

		public override TimeSpan SynchronizationPeriod
		{
			get { return TimeSpan.FromSeconds(SYNC_PERIOD_VIDEO_ROUTES); }
		}
	}
}
