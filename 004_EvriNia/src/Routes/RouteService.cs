/*
 * Wraps the route manager and the AR data manager with user feedback. A fetch or sync either shows
 * the main progress overlay or runs without it, and a failure is reported as a notification
 * through the event aggregator instead of an exception. Route overviews are resolved from the
 * local cache before any download.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriNia.Main;
using EvriNia.Properties;
using log4net;
using alroVel;
using alroVel.AR;
using alroVel.Route;
using alroVel.Synchronization;
using alroVel.Threading;

namespace EvriNia.Routes {
	public class RouteService {
		private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		private readonly dravivioRouteManager _routeManager;
		private readonly dravivioARDataManager arDataManager;
		protected readonly Caliburn.Micro.IEventAggregator _messenger;

		public RouteService(dravivioRouteManager routeManager, dravivioARDataManager arDataManager, Caliburn.Micro.IEventAggregator messenger) {
			_routeManager = routeManager;
			this.arDataManager = arDataManager;
			_messenger = messenger;
		}

		/// <summary>
		/// No progress overlay; a null result publishes a download-failed error and is returned as
		/// is.
		/// </summary>
		public async Task<dravivioRoute> GetOrDownloadRouteWithoutProgress(int id) {
			var route = await _routeManager.GetOrDownloadRoute(id);
			if(route == null) {
				_messenger.PublishOnUIThread(Main.NotificationMessage.Error(Resources.errRouteDownloadFailed + " " + Properties.Resources.errInternetTryAgain));
			}
			return route;
		}

		public async Task<dravivioRoute> GetOrDownloadRoute(int id) {
			var route = await MainProgressHelper.WaitForTask(_routeManager.GetOrDownloadRoute(id));
			if(route == null) {
				_messenger.PublishOnUIThread(Main.NotificationMessage.Error(Resources.errRouteDownloadFailed + " " + Properties.Resources.errInternetTryAgain));
			} else {
				// Only a successfully fetched route is synchronized before it is returned.
				route.Synchronize();
				return route;
			}
			return route;
		}

		public async Task<dravivioRoute> GetOrDownloadRoute(dravivioRouteOverview routeOverview) {
			Preconditions.CheckArgumentNotNull(routeOverview, "routeOverview");
			return await GetOrDownloadRoute(routeOverview.ID);
		}

		/// <summary>
		/// A failure here gives a warning, while SynchronizeRoute reports it as an error.
		/// </summary>
		public async Task<bool> SynchronizeRouteWithoutProgress(dravivioRoute route) {
			Preconditions.CheckArgumentNotNull(route, "route");
			bool success = await route.SynchronizeAsync2();
			if(!success) {
				_messenger.PublishOnUIThread(Main.NotificationMessage.Warn(String.Format(Resources.txtRouteSyncFailedFmt + " " + Properties.Resources.errInternetTryAgain, route.OverView.Name)));
			}
			return success;
		}

		public async Task<bool> SynchronizeRoute(dravivioRoute route, int timeoutMs = 0) {
			Preconditions.CheckArgumentNotNull(route, "route");
			var syncTask = route.SynchronizeAsync2();
			// A timeout of zero or less waits for the sync with no limit.
			if(timeoutMs > 0) {
				syncTask = syncTask.TimeoutAfter(timeoutMs);
			}
			bool success = await MainProgressHelper.WaitForTask(syncTask, false);
			if(!success) {
				_messenger.PublishOnUIThread(Main.NotificationMessage.Error(String.Format(Resources.txtRouteSyncFailedFmt + " " + Properties.Resources.errInternetTryAgain, route.OverView.Name)));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Cached overviews are added first and the missing IDs are downloaded in one batch, so the
		/// result is not in input order. Example: ids 3, 7, 9 with only 7 cached give 7 followed by
		/// whatever the download returns for 3 and 9. An empty array returns an empty list without
		/// showing progress; a null download result leaves only the cached ones.
		/// </summary>
		public async Task<System.Collections.Generic.List<dravivioRouteOverview>> GetOrDownloadRouteOverviews(params int[] ids) {
			var routes = new System.Collections.Generic.List<dravivioRouteOverview>(ids.Length);
			var idsToDownload = new System.Collections.Generic.List<int>(ids.Length);
			foreach(var id in ids) {
				var overview = _routeManager.GetRouteOverviewById(id);
				if(overview == null) {
					idsToDownload.Add(id);
				} else {
					routes.Add(overview);
				}
			}
			if(idsToDownload.Count > 0) {
				_messenger.PublishOnUIThread(Main.MainProgressMessage.Show);
				try {
					var arrDownloads = await _routeManager.DownloadRouteOverviews(idsToDownload.ToArray());
					if(arrDownloads != null) {
						routes.AddRange(arrDownloads);
					}
				} finally {
					_messenger.PublishOnUIThread(Main.MainProgressMessage.Hide);
				}
			}
			return routes;
		}

		/// <summary>
		/// AR video is used only when the route has one and the new UI is on; then an AR route
		/// always uses it, and any other route only when UseNewUIAll is set.
		/// </summary>
		public static bool ShouldUseARVideoForRoute(dravivioRouteOverview routeOverview) {
			if(!routeOverview.HasARVideo || !EvriNia.Properties.RideSettings.Default.UseNewUI) {
				return false;
			}
			if(routeOverview.IsAR) {
				return true;
			}
			if(EvriNia.Properties.RideSettings.Default.UseNewUIAll) {
				return true;
			}
			return false;
		}

		public async Task<string> GetOrDownloadARFile(dravivioRouteOverview routeOverview) {
			Preconditions.CheckArgumentNotNull(routeOverview, "routeOverview");
			return await MainProgressHelper.WaitForTask(arDataManager.GetOrDownloadARFileAsync(routeOverview));
		}

		public void StartRefreshArFile(dravivioRouteOverview routeOverview) {
			Preconditions.CheckArgumentNotNull(routeOverview, "routeOverview");
			// The download runs on the thread pool and is not awaited, so its result and any
			// exception are not observed here.
			var _ = Task.Run(() => arDataManager.GetOrDownloadARFileAsync(routeOverview));
		}
	}
}
