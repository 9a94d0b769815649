/*
 * Base view models for route lists. RoutesViewModel keeps the full list a subclass loads and the
 * filtered, sorted list bound to the view, and reapplies the filter whenever the shared filter
 * view model fires. SynchronizedRoutesViewModel adds a synchronizable source: it shows the cached
 * list at once, shows progress while that list is empty, and reloads when synchronization
 * succeeds.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Synchronization;
using alroVel.User;
using System.Linq;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes {
	public abstract class RoutesViewModel : SubscribedViewModelBase, IHandle<RefreshRoutesMessage> {

		protected dravivioRouteOverview[] _routes;
		public dravivioRouteOverview[] Routes {
			get { return _routes; }
			set {
				_routes = value;
				NotifyOfPropertyChange(nameof(Routes));
			}
		}

		/// <summary>
		/// The unfiltered list as last loaded; Routes holds the filtered view of it.
		/// </summary>
		protected dravivioRouteOverview[] _allRoutes;
		protected RouteFilterViewModel _filterViewModel;

		protected readonly dravivioUser _loggedUser;
		public dravivioUser LoggedUser {
			get { return _loggedUser;  }
		}

		protected readonly dravivioRouteManager _routeManager;

		/// <summary>
		/// True means table view and false thumbnails; the choice is saved to settings at once.
		/// </summary>
		public bool ViewMode {
			get {
				return Properties.Settings.Default.DefaultViewMode == DefaultViewMode.Table;
			}
			set {
				Properties.Settings.Default.DefaultViewMode= value ? DefaultViewMode.Table : DefaultViewMode.Thumbnail;;
				Properties.Settings.Default.SaveQuietly();
				NotifyOfPropertyChange(nameof(ViewMode));
			}
		}


		public RoutesViewModel() {
			_loggedUser = IoC.Get<dravivioUsersManager>().LoggedUser;
			_routeManager = IoC.Get<dravivioRouteManager>();
		}

		public virtual void SetData(RouteFilterViewModel filterViewModel) {
			_filterViewModel = filterViewModel;
			_filterViewModel.FilterAction = DoFilter;
		}



		protected override void DoLoad() {
			base.DoLoad();
			LoadRoutes();
		}


		protected override void DoUnload() {
			base.DoUnload();
		}

		protected virtual void LoadRoutes() {
		}

		protected void RoutesLoaded(dravivioRouteOverview[] allRoutes) {
			_allRoutes = allRoutes;
			DoFilter();
		}

		/// <summary>
		/// Null or empty lists pass through without the filter; otherwise SetData must already have
		/// supplied the filter view model.
		/// </summary>
		private void DoFilter() {
			if (_allRoutes == null || _allRoutes.Length == 0) {
				Routes = _allRoutes;
				return;
			}
			var filter = new RouteFilter(_filterViewModel.FilterParams);
			Routes = filter.Filter(_allRoutes, _filterViewModel.SortedBy).ToArray();
		}


		public void Handle(RefreshRoutesMessage message) {
			var routes = Routes;
			// Setting null first makes bindings see a real change and re-read the same array.
			Routes = null;	// to force property update
			Routes = routes;
		}
	}


	public abstract class SynchronizedRoutesViewModel : RoutesViewModel {

		/// <summary>
		/// Must be assigned by the subclass before DoLoad runs.
		/// </summary>
		protected dravivioSynchronizableCollection<dravivioRouteOverview> _managerList;
		private bool _synchronized;

		protected SynchronizedRoutesViewModel() {
		}

		/// <summary>
		/// Subscribes before base.DoLoad, whose LoadRoutes shows the list cached so far.
		/// </summary>
		protected override void DoLoad() {
			_managerList.SynchronizationFinished += this.RouteManager_SynchronizationFinished;
			base.DoLoad();
			if(_allRoutes == null || _allRoutes.Length == 0) {
				_synchronized = false;
				ProgressVisible(true);
			}
			// When Synchronize returns false, the progress is hidden at once instead of waiting
			// for SynchronizationFinished.
			if(!_managerList.Synchronize()) {
				HideProgressOnSynchronized();
			}
		}

		protected override void DoUnload() {
			base.DoUnload();
			_managerList.SynchronizationFinished -= this.RouteManager_SynchronizationFinished;
		}

		protected override void LoadRoutes() {
			RoutesLoaded(_managerList.ToArray());
		}

		/// <summary>
		/// On failure the cached list stays on screen; only a successful sync reloads it.
		/// </summary>
		private void RouteManager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success) {
			HideProgressOnSynchronized();
			if (!success) {
				return;
			}
			LoadRoutes();
		}

		/// <summary>
		/// Hides the progress once per time it was shown for an empty list.
		/// </summary>
		private void HideProgressOnSynchronized() {
			if(_synchronized) {
				return;
			}
			_synchronized = true;
			ProgressVisible(false);
		}
	}
}
