/*
 * Lists routes that have a downloaded video: on load it collects the route IDs of all stored
 * videos, resolves them to route overviews, cached or downloaded, and passes them to the base
 * class for filtering and display.
 */
using Caliburn.Micro;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.User;
using System.Linq;
using System;

namespace EvriNia.Routes {
	public class DownloadedRoutesViewModel : RoutesViewModel {
		private readonly dravivioRouteVideoManager _videoManager;
		private readonly RouteService _routeService;

		public DownloadedRoutesViewModel() {
			_videoManager = IoC.Get<dravivioRouteVideoManager>();
			_routeService = IoC.Get<RouteService>();
		}

		protected override void DoLoad() {
			base.DoLoad();
			LoadDownloadedRoutes();
		}

		private async void LoadDownloadedRoutes() {
			// IDs are not deduplicated here, so several videos of one route give repeated IDs.
			var routeIds = _videoManager.AllVideos.Select(v => v.RouteID).ToArray();
			RoutesLoaded((await _routeService.GetOrDownloadRouteOverviews(routeIds)).ToArray());
		}
	}
}
