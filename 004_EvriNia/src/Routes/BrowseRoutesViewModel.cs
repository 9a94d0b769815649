/*
 * Starts a route search from a SearchRoutesMessage and keeps the sorted results for the view.
 * Without the map the search starts at once; with it, a viewport request goes out first, and its
 * response fills the request's bounding box before BeginFind. The manager's FindFinished event
 * brings results back, which are sorted by the current key, exposed through Routes and announced
 * with a count notification. Unsubscribe detaches both the aggregator subscription and the
 * FindFinished handler added in the constructor.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.User;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes
{
	public class BrowseRoutesViewModel : ViewAware,
		IHandle<SearchRoutesMessage>, IHandle<CancelSearchingMessage>, IHandle<SortBrowseRoutesMessage>,
		IHandle<CurrentViewportResponseMessage>, IHandle<RefreshRoutesMessage>
	{
		private readonly dravivioRouteManager _routeManager;
		private readonly IEventAggregator _messenger;
		private readonly dravivioUser _loggedUser;
		private dravivioRouteOverview[] _routes;
		private SortedBy _sortedBy;

		/// <summary>
		/// Static, so the last search's map choice is shared by every instance.
		/// </summary>
		public static bool UseMap;

		public dravivioUser LoggedUser
		{
			get { return _loggedUser; }
		}
		public ObservableCollection<dravivioRouteOverview> Routes
		{
			// Builds a new collection from the array on each read, so every Routes notification
			// hands the view a fresh copy.
			get { return new ObservableCollection<dravivioRouteOverview>(_routes); }
		}
		public bool ViewMode
		{
			get { return Properties.Settings.Default.DefaultViewMode == DefaultViewMode.Table; }
			set
			{
				// True means Table, and the choice is saved to user settings at once, so it
				// persists across sessions.
				Properties.Settings.Default.DefaultViewMode = value ? DefaultViewMode.Table : DefaultViewMode.Thumbnail;
				Properties.Settings.Default.SaveQuietly();
				NotifyOfPropertyChange(() => ViewMode);
			}
		}

		public BrowseRoutesViewModel(SearchRoutesMessage message)
		{
			_routeManager = IoC.Get<dravivioRouteManager>();
			_messenger = IoC.Get<IEventAggregator>();
			_loggedUser = IoC.Get<dravivioApplicationBackend>().LoggedUser;
			_routes = new dravivioRouteOverview[0];
			_sortedBy = SortedBy.Name;
			// Attached before Handle starts the first search, so that search's completion reaches
			// this instance.
			_routeManager.FindFinished += routeManager_RouteFindFinished;

			Handle(message);
			if (message.ForceMapView)
				ViewMode = false;
		}

		private void routeManager_RouteFindFinished(dravivioRouteManager manager)
		{
			// Ignores completions raised by any manager other than this instance's.
			if (!manager.Equals(_routeManager))
				return;

			StopSearching();

			var routes = manager.FindingRoutesResult;

			if (routes == null || routes.Length == 0)
			{
				_routes = new dravivioRouteOverview[0];
			}
			else
			{
				_routes = RouteFilter.Sort(routes, _sortedBy).ToArray();
			}

			NotifyOfPropertyChange(() => Routes);

			// A count of 100 or more picks the wording for a capped result: 100 routes shows the
			// limit text, while 99 does not.
			var msg = _routes.Length < 100 ? Resources.txtRoutesFoundFmt : Resources.txtRoutesFoundWithLimitFmt;
			_messenger.PublishOnUIThread(NotificationMessage.Info(String.Format(msg, _routes.Length), this));
			_messenger.PublishOnUIThread(MainProgressMessage.Hide);
		}
		private void StartSearching(dravivioRouteFindRequest request)
		{
			_messenger.PublishOnUIThread(new SearchingStartedMessage());

			// If BeginFind throws, the stopped message undoes the started message published above
			// before the exception propagates.
			try
			{
				_routeManager.BeginFind(request);
			}
			catch
			{
				StopSearching();
				throw;
			}
		}
		private void StopSearching()
		{
			_messenger.PublishOnUIThread(new SearchingStoppedMessage());
		}

		public void Subscribe()
		{
			_messenger.Subscribe(this);
		}
		public void Unsubscribe()
		{
			_messenger.Unsubscribe(this);
			_routeManager.FindFinished -= routeManager_RouteFindFinished;
		}

		public void Handle(SearchRoutesMessage message)
		{
			UseMap = message.UseMap;
			_sortedBy = message.SortedBy;

			// With the map, the search waits for a CurrentViewportResponseMessage, handled below,
			// which then starts it.
			if (!UseMap)
				StartSearching(message.Request);
			else
				_messenger.PublishOnUIThread(new CurrentViewportRequestMessage(message.Request));
		}
		public void Handle(CancelSearchingMessage message)
		{
			_routeManager.CancelFindRoutes();
			StopSearching();

			_messenger.PublishOnUIThread(NotificationMessage.Info(Resources.txtSearchingCanceled, this));
			// _routes is cleared without a Routes notification, so the view keeps the old list
			// until the next one, such as a RefreshRoutesMessage.
			_routes = new dravivioRouteOverview[0];
		}
		public void Handle(SortBrowseRoutesMessage message)
		{
			// Re-sorts the held results only when the key actually changes.
			if (_sortedBy != message.SortBy)
			{
				_sortedBy = message.SortBy;

				_routes = RouteFilter.Sort(_routes, _sortedBy).ToArray();
				NotifyOfPropertyChange(() => Routes);
			}
		}
		public void Handle(CurrentViewportResponseMessage message)
		{
			// With no viewport, the request is sent without its bounds being filled.
			if (message.Viewport == null)
			{
				StartSearching(message.Request);
				return;
			}
			message.Request.NorthEastLatitude = message.Viewport.NorthEast.Latitude;
			message.Request.NorthEastLongitude = message.Viewport.NorthEast.Longitude;
			message.Request.SouthWestLatitude = message.Viewport.SouthWest.Latitude;
			message.Request.SouthWestLongitude = message.Viewport.SouthWest.Longitude;
			StartSearching(message.Request);
		}

		public void Handle(RefreshRoutesMessage message)
		{
			NotifyOfPropertyChange(() => Routes);
		}

		public void GoBack()
		{
			_messenger.PublishOnUIThread(new MainNavigateMessage(new CategoriesView()));
		}
	}
}
