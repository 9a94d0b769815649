/*
 * Builds a route manager by overriding SetupContainers so category lists and overview caches use
 * dravivioSimpleNoStorageManager, while route details use the generic dravivioStorageManager.
 */
using log4net;

using alroVel.Notification;
using alroVel.User;

namespace alroVel.Route
{
	public class dravivioRouteNoStorageManager : dravivioRouteManager
	{
		public dravivioRouteNoStorageManager(dravivioUser user) : base(user)
		{}

		protected override void SetupContainers()
		{
			this.categoriesContainer = new dravivioSimpleNoStorageManager<dravivioCategoryRoutesList>();
			this.routeOverviewContainer = new dravivioSimpleNoStorageManager<dravivioRouteOverviewCache>();
			this.routeDetailContainer = new dravivioStorageManager<dravivioRoute>();
		}
	}
}
