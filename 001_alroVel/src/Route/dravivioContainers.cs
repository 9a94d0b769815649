/*
 * Keeps the route overviews of one category, synchronized every two hours by a synchronizer bound
 * to that category id. Each added item passes through the shared overview cache, so the list holds
 * whatever instance the cache returns. Update merges downloaded overviews by ID, and GetById
 * searches any such collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using alroVel.Synchronization;
using alroVel.User;


namespace alroVel.Route
{
	public class dravivioRouteOverviewList : dravivioSynchronizableCollection<dravivioRouteOverview>
	{
		private static readonly TimeSpan SYNC_PERIOD = TimeSpan.FromHours(2);

		private dravivioRouteOverviewCache routeCache;

		public dravivioRouteOverviewList(dravivioUser owner, int categoryId, dravivioRouteOverviewCache routeCache) : base(owner)
		{
			this.routeCache = routeCache;
			this._synchronizer = new dravivioRouteOverviewListSynchronizer(this, categoryId);
		}

		public override TimeSpan SynchronizationPeriod => SYNC_PERIOD;

		public override void Add(dravivioRouteOverview item)
		{
			// Swaps the incoming item for the instance the cache returns, so the list and the
			// cache refer to the same object.
			item = this.routeCache.AddOrUpdate(item);

			base.Add(item);
		}
		
		#region Service methods

		public dravivioRouteOverview AddFromCache(int id)
		{
			var route = this.routeCache[id];
			// Ids that are missing from the cache are not added, and null is returned.
			if (route != null)
				this.Add(route);

			return route;
		}

		public void Update(IEnumerable<dravivioRouteOverview> downloaded)
		{
			this.Update(downloaded, o => o.ID, (o, d) => o.Update(d));
		}

		#endregion
	}

	public static class dravivioRouteOverviewListExtensions
	{
		public static dravivioRouteOverview GetById(this dravivioSynchronizableCollection<dravivioRouteOverview> thiz, int id)
		{
			// A null collection yields null instead of throwing.
			if (thiz == null)
				return null;

			return thiz.FirstOrDefault(r => r.ID == id);
		}
	}
}
