/*
 * Builds a route manager whose three containers all persist to files for the given user. The
 * category and overview managers wrap the manager's own categoryRoutesList and routeOverviewCache.
 */
using alroVel.User;
using alroVel.Synchronization;
using alroVel.Api;

namespace alroVel.Route
{
	public class dravivioRouteFileBasedManager : dravivioRouteManager
	{
		
		public dravivioRouteFileBasedManager( dravivioUser user) : base(user){}

		protected override void SetupContainers()
		{
			this.categoriesContainer = new dravivioCategoryRoutesListFileStorageManager(user, this.categoryRoutesList);
			this.routeOverviewContainer = new dravivioRouteOverviewCacheFileStorageManager(user, this.routeOverviewCache);
			this.routeDetailContainer = new dravivioRouteFileStorageManager(user);
		}

	}

}
