/*
 * Hosts an embedded Chromium browser that shows a map page driven by a GoogleMaps object, and
 * keeps that map in step with the routes in the DataContext. GoogleMaps asks for work through
 * events: this control runs or evaluates scripts in the browser, changes its address, and reacts
 * to place predictions, route clicks, drags and readiness. Routes are drawn only after the main
 * frame has loaded, and again on every DataContext change after that. It also answers viewport
 * requests over the event aggregator, and on Unload it disposes the browser and removes its
 * handlers.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Route.RoutePoint;
using System.Collections.ObjectModel;
using EvriNia.Helper;
using EvriNia.Routes.Messages;
using Caliburn.Micro;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Controls;
using System.Globalization;
using CefSharp;

#endregion

namespace EvriNia.Routes
{
	public partial class BrowseRoutesMap : IHandle<CurrentViewportRequestMessage>, INotifyPropertyChanged
	{
		#region Construction & Destruction

		public BrowseRoutesMap()
		{
			// _googleMap is created before InitializeComponent and registered with the browser
			// under the name geApp right after, before any address is set through SourceChanged.
			_googleMap = new GoogleMaps();

			InitializeComponent();

			Browser.JavascriptObjectRepository.Register("geApp", _googleMap, false, null);
			new VtWebBrowserObjectBinder(Browser, new[] { "geApp" });

			messenger = IoC.Get<IEventAggregator>();
			routeManager = IoC.Get<dravivioRouteManager>();
			messenger.Subscribe(this);

			// Handlers are attached before InitializeGoogleMaps so that events raised while it
			// runs, such as SourceChanged setting Browser.Address, are not lost.
			_googleMap.OnEvaluateScript += googleMap_OnEvaluateScript;
			_googleMap.OnInvokeScript += googleMap_OnInvokeScript;
			_googleMap.OnShowRouteDetail += _googleMap_OnShowRouteDetail;
			_googleMap.SourceChanged += googleMap_SourceChanged;
			_googleMap.OnLocationsFound += _googleMap_OnLocationsFound;
			_googleMap.OnDragEnd += _googleMap_OnDragEnd;
			_googleMap.OnGoogleMapsPrepared += _googleMap_OnGoogleMapsPrepared;
			_googleMap.DisableSplitControl = true;
			_googleMap.DisableStreetViewControl = true;
			_googleMap.InitializeGoogleMaps();

			Browser.FrameLoadEnd += Browser_FrameLoadEnd;
			Browser.SizeChanged += Browser_SizeChanged;
			LocationSearch.OnSearchInvoked += LocationSearch_OnSearchInvoked;

			// DataContext changes redraw the routes, and Unloaded undoes the subscriptions made
			// here.
			this.DataContextChanged += this_DataContextChanged;
			this.Unloaded += BrowseRoutesMap_Unloaded;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The getter returns a new collection copied from _locations on each read, so changes to
		/// the returned collection do not reach the field; only the setter raises PropertyChanged.
		/// </summary>
		public ObservableCollection<dravivioPlace> Locations
		{
			get { return new ObservableCollection<dravivioPlace>(_locations); }
			set
			{
				_locations = value;
				var handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs("Locations"));
				}
			}
		}

		/// <summary>
		/// Setting the text asks GoogleMaps for place predictions once it is longer than two
		/// characters, e.g. "Ber" triggers a lookup but "Be" does not; results come back through
		/// OnLocationsFound.
		/// </summary>
		public string Location
		{
			get { return _location; }
			set
			{
				_location = value;
				if (value.Length > 2)
				{
					_googleMap.GetPredictions(value);
				}
			}
		}

		/// <summary>
		/// Anything in the DataContext that is not a sequence of route overviews yields an empty
		/// sequence.
		/// </summary>
		protected IEnumerable<dravivioRouteOverview> Routes
		{
			get { return this.DataContext as IEnumerable<dravivioRouteOverview> ?? Enumerable.Empty<dravivioRouteOverview>(); }
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		/// <summary>
		/// Disposes and drops the browser, and removes the handlers on _googleMap so it no longer
		/// holds references back to this control through them.
		/// </summary>
		private void BrowseRoutesMap_Unloaded(object sender, RoutedEventArgs e)
		{
			messenger.Unsubscribe(this);

			if (Browser != null)
			{
				Browser.FrameLoadEnd -= Browser_FrameLoadEnd;
				Browser.SizeChanged -= Browser_SizeChanged;
				Browser.Dispose();
				Browser = null;
			}

			if (_googleMap != null)
			{
				_googleMap.OnEvaluateScript -= googleMap_OnEvaluateScript;
				_googleMap.OnInvokeScript -= googleMap_OnInvokeScript;
				_googleMap.OnShowRouteDetail -= _googleMap_OnShowRouteDetail;
				_googleMap.SourceChanged -= googleMap_SourceChanged;
				_googleMap.OnLocationsFound -= _googleMap_OnLocationsFound;
				_googleMap.OnDragEnd -= _googleMap_OnDragEnd;
				_googleMap.OnGoogleMapsPrepared -= _googleMap_OnGoogleMapsPrepared;
			}
		}

		/// <summary>
		/// Once the map reports it is ready, its built-in UI is switched off.
		/// </summary>
		private void _googleMap_OnGoogleMapsPrepared(object sender, EventArgs e)
		{
			_googleMap.DisableUI();
		}

		/// <summary>
		/// Ending a map drag publishes a ForceSearchMessage on the UI thread.
		/// </summary>
		private void _googleMap_OnDragEnd()
		{
			messenger.PublishOnUIThread(new ForceSearchMessage());
		}

		private void LocationSearch_OnSearchInvoked(string keyword)
		{
			_googleMap.ZoomToPlace(keyword);
		}

		private void _googleMap_OnLocationsFound(dravivioPlace[] locations)
		{
			Locations = new ObservableCollection<dravivioPlace>(locations);
		}

		/// <summary>
		/// Dispatcher.Invoke runs the body on the UI thread, where the visual tree may be touched.
		/// The id must match exactly one route in Routes. The view is placed relative to
		/// layoutRoot: with detail 800 wide and layoutRoot 640 high, the point (200, -80 - 80 =
		/// -160) is translated into this control's coordinates. Clearing first keeps one detail
		/// view at a time.
		/// </summary>
		private void _googleMap_OnShowRouteDetail(int routeId)
		{
			this.Dispatcher.Invoke(() =>
			{
				var route = Routes.Single(r => r.ID == routeId);
				var position = layoutRoot.TranslatePoint(new Point(detail.ActualWidth / 4, -layoutRoot.ActualHeight / 8 - 80), this);
				var detailView = new RouteDetailView(route, position, true, true);

				detail.Children.Clear();
				detail.Children.Add(detailView);
			});
		}

		/// <summary>
		/// Replaces all drawn routes with the current Routes; zooms to fit them only when there is
		/// at least one and BrowseRoutesViewModel.UseMap is false.
		/// </summary>
		private void ShowRoutes()
		{
			_googleMap.ClearRoutes();
			_googleMap.AddRoutes(Routes);
			if (Routes.Count() > 0 && !BrowseRoutesViewModel.UseMap)
			{
				_googleMap.ZoomToRoutes();
			}
		}

		/// <summary>
		/// Evaluates the named script and parses its result into two corner points. A result such
		/// as "(1.5, 2.5), (3.5, 4.5)" loses its parentheses and splits on commas into four values
		/// read in order as latitude, longitude, latitude, longitude; the invariant culture makes
		/// the dot the decimal separator under any locale. A null response yields null bounds.
		/// </summary>
		private async Task<MapBounds> googleMap_OnEvaluateScript(string scriptName)
		{
			var response = await Browser.VtEvaluateScriptMethodAsync(scriptName);
			if (response == null)
			{
				return null;
			}

			var values = response.Result.ToString().Replace("(", "").Replace(")", "").Split(',');
			var firstLatitude = values[0];
			var firstLongitude = values[1];
			var secondLatitude = values[2];
			var secondLongitude = values[3];

			return new MapBounds(
				new dravivioRouteGeometryPoint
				{
					Latitude = double.Parse(firstLatitude, CultureInfo.InvariantCulture),
					Longitude = double.Parse(firstLongitude, CultureInfo.InvariantCulture)
				},
				new dravivioRouteGeometryPoint
				{
					Latitude = double.Parse(secondLatitude, CultureInfo.InvariantCulture),
					Longitude = double.Parse(secondLongitude, CultureInfo.InvariantCulture)
				});
		}

		/// <summary>
		/// The script call is started but not awaited, so no result or error comes back here.
		/// </summary>
		private void googleMap_OnInvokeScript(string scriptName, object[] arguments = null)
		{
			Browser.VtExecuteJSMethodAsync(scriptName, arguments);
		}

		private void googleMap_SourceChanged(string url)
		{
			Browser.Address = url;
		}

		/// <summary>
		/// Keeps the map sized to the browser control.
		/// </summary>
		private void Browser_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			_googleMap.Resize();
		}

		/// <summary>
		/// Subframe loads are ignored. The flag and the first draw are posted to the Dispatcher
		/// because CefSharp raises FrameLoadEnd off the WPF UI thread.
		/// </summary>
		private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
		{
			if (!e.Frame.IsMain)
			{
				return;
			}

			this.Dispatcher.InvokeAsync(() =>
			{
				browserFrameLoaded = true;
				ShowRoutes();
			});
		}

		/// <summary>
		/// Before the main frame has loaded there is no map to draw on; the load handler draws the
		/// routes then.
		/// </summary>
		private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (browserFrameLoaded)
			{
				ShowRoutes();
			}
		}

		#region Public Methodes

		/// <summary>
		/// Answers only when the map is loaded; otherwise no response is published. A faulted or
		/// canceled viewport task still gets a reply with a null viewport, and each reply carries
		/// message.Request back.
		/// </summary>
		public void Handle(CurrentViewportRequestMessage message)
		{
			if (_googleMap.IsLoaded)
			{
				_googleMap.GetViewport().ContinueWith(viewport =>
				{
					if (viewport != null && viewport.Status == TaskStatus.RanToCompletion)
					{
						messenger.PublishOnUIThread(new CurrentViewportResponseMessage(viewport.Result, message.Request));
					}
					else
					{
						messenger.PublishOnUIThread(new CurrentViewportResponseMessage(null, message.Request));
					}
				});
			}
		}

		#endregion

		#region Fields

		private string _location;
		private readonly GoogleMaps _googleMap;
		private readonly IEventAggregator messenger;
		private readonly dravivioRouteManager routeManager;
		/// <summary>
		/// Set on the UI thread after the main frame loads; gates redraws on DataContext changes.
		/// </summary>
		private bool browserFrameLoaded;
		private IEnumerable<dravivioPlace> _locations = new List<dravivioPlace>();

		#endregion
	}

	/// <summary>
	/// Place returned by map predictions; ToString returns Name, which is what text displays of a
	/// place show.
	/// </summary>
	public class dravivioPlace
	{
		#region Properties

		public string Name { get; private set; }

		public string Id { get; private set; }

		#endregion

		#region Construction & Destruction

		public dravivioPlace(string name, string id)
		{
			this.Name = name;
			this.Id = id;
		}

		public override string ToString()
		{
			return this.Name;
		}

		#endregion
	}
}
