/*
 * Bridges the application and a scripted map page. Commands go out by raising OnInvokeScript with
 * a page function name and its arguments, and values come back through the two evaluate events.
 * InitializeGoogleMaps raises SourceChanged with the map address for the host to load. Methods
 * such as GoogleMapsLoaded, ShowDetail, AddSuggestions and MapDragEnd only set state or re-raise
 * events. Many commands are dropped until GoogleMapsLoaded sets the loaded flag, and position
 * updates need the route stored by SetRoute.
 */
using alroVel;
using alroVel.Route;
using alroVel.Route.RoutePoint;
using alroVel.Route.SplitResult;
using alroVel.Training.Profile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using EvriNia.Properties;

namespace EvriNia.Routes.GoogleMapsComponent
{
    /// <summary>
    /// Visible to COM, so a COM client such as a script host can call its public members.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class GoogleMaps
    {
        /// <summary>
        /// Read once from settings when the type is initialised. SetDefaultZoom passes it through
        /// the non-exact path, so it is treated as a 0–1 fraction.
        /// </summary>
        public static double DefaultZoom = RideSettings.Default.MapDefaultZoom;
        public delegate void ShowRouteDetail(int routeId);
        public delegate void LocationsFound(dravivioPlace[] locations);
        public delegate void ChangeSource(string url);
        public delegate void UserPositionChanged(double lat, double lon);
        public delegate void InvokeScript(string scriptName, params object[] args);
        public delegate Task<MapBounds> EvalueateScript(string scriptName);
        public delegate Task<int> EvaluateZoomScript(string scriptName);
        public delegate void ViewModeChanged(bool set);
        public delegate void DragEnd();

        public event ShowRouteDetail OnShowRouteDetail;
        public event InvokeScript OnInvokeScript;
        public event EvalueateScript OnEvaluateScript;
        public event EvaluateZoomScript OnEvaluateZoomScript;
        public event LocationsFound OnLocationsFound;
        public event DragEnd OnDragEnd;
        public event ChangeSource SourceChanged;
        public event ViewModeChanged OnViewModeChanged;
        public event EventHandler OnGoogleMapsPrepared;
        public event EventHandler OnUserMarkerInitialized;
        public event EventHandler OnGoogleEarthClick;
        public bool DisableStreetViewControl { get; set; }
        public bool DisableSplitControl { get; set; }

        /// <summary>
        /// Names of functions on the map page, passed as the first argument of OnInvokeScript or of
        /// the evaluate events.
        /// </summary>
        private const string RESIZE = "callResize";
        private const string SET_ZOOM = "setZoom";
        private const string SET_PARTNER_POSITION = "setPartnerPosition";
        private const string SET_VIRTUAL_PARTNER_POSITION = "setVirtualPartnerPosition";
        private const string SET_USER_POSITION = "setUserPosition";
        private const string INIT_VIRTUAL_PARTNERS = "initVirtualPartners";
        private const string SET_TEMP_USER_POSITION = "setTempUserPosition";
        private const string ZOOM_POINT = "zoomToPoint";
        private const string ZOOM_POINT_WITH_LEVEL = "zoomToPointWithLevel";
        private const string ZOOM_ROUTE = "ZoomToFullTrack";
        private const string SET_ROUTE = "setTrack";
        private const string DISABLE_UI = "disableControls";
        private const string ADD_PARTNER = "addPartner";
        private const string SET_CUSTOM_MARKER = "setCustomMarker";
        private const string SET_CUSTOM_WIDE_MARKER = "setCustomWideMarker";
        private const string SET_SPLIT_MARKER = "setSplitMarker";
        private const string GET_VIEWPORT = "getViewport";
        private const string GET_ZOOM = "getZoomLevel";
        private const string CLEAR_MARKERS = "clearMarkers";
        private const string ZOOM_TO_ROUTES = "zoomToRoutes";
        private const string LAST_USER_ZOOM = "zoomToPrevious";
        private const string CENTER_TO_POINT = "zoomToPoint";
        private const string DISABLE_USER_DRAG = "disableUserDrag";
        private const string CLEAR_CONTROLS = "clearControls";
        private const string GET_PREDICTIONS = "getPredictions";
        private const string SET_MAP_TYPE = "setMapType";
        private const string GET_PLACE_BY_ID = "getPlaceById";
        private const string CHECK_STREETVIEW = "checkStreetview";

        /// <summary>
        /// Marker image names: GetIcon picks among the first four, and SetRoute uses START and
        /// FINISH.
        /// </summary>
        private const string ROUTE = "pin-standard.png";
        private const string ROUTE_CERTIFIED = "pin-cert.png";
        private const string ROUTE_VIDEO = "pin-video.png";
        private const string ROUTE_PREMIUM = "pin-premium.png";

        private const string START = "pin-start.png";
        private const string FINISH = "pin-finish.png";

        private dravivioRouteOverview routeOverview;
        private dravivioRoute route = null;
        /// <summary>
        /// Toggled on every new distance, so only alternating updates reach the map.
        /// </summary>
        private bool changePosition = false;
        private bool loaded = false;
        /// <summary>
        /// The last distance actually drawn. The value -100 keeps an early update such as distance
        /// 0 outside the 2-unit skip window, and SetRoute resets it.
        /// </summary>
        private double currentDistance = -100;
        public double TargetDistance;

        public GoogleMaps()
        {
        }

        /// <summary>
        /// Resize, CenterToPoint and SetZoom drop their commands silently before loading rather
        /// than queueing them.
        /// </summary>
        public void Resize()
        {
            if (loaded)
                OnInvokeScript?.Invoke(RESIZE);
        }


        public void CenterToPoint(double lat, double lon)
        {
            if (loaded == true)
            {
                OnInvokeScript?.Invoke(ZOOM_POINT, lat, lon);
            }
        }

        /// <summary>
        /// Non-exact zoom is clamped to 0–1 and mapped onto 10–20; for example, 0.5 gives 15 and 3
        /// gives 20. Exact zoom is sent as is, truncated to int.
        /// </summary>
        public void SetZoom(double zoom, bool exact = false)
        {
            var convertedZoom = zoom;

            if (exact == false)
            {
                if (convertedZoom < 0) convertedZoom = 0;
                if (convertedZoom > 1) convertedZoom = 1;
                convertedZoom = 10 + (10 * convertedZoom);
            }

            if (loaded == true)
            {
                OnInvokeScript?.Invoke(SET_ZOOM, (int)convertedZoom);
            }
        }

        public void SetDefaultZoom()
        {
            SetZoom(DefaultZoom);
        }

        /// <summary>
        /// Because this is async void, the read-increment-set sequence runs after the await, and
        /// callers can neither await it nor observe its exceptions.
        /// </summary>
        public async void ZoomIn()
        {
            int zoom = await GetZoom();
            zoom++;
            SetZoom(zoom, true);
        }

        /// <summary>
        /// Sends only after SetRoute has stored a route.
        /// </summary>
        public void CheckStreetview(double distance, double lat, double lon)
        {
            if (route == null) return;
            OnInvokeScript?.Invoke(CHECK_STREETVIEW, lat, lon);
        }

        public async void ZoomOut()
        {
            int zoom = await GetZoom();
            zoom--;
            SetZoom(zoom, true);
        }


        public void SetTempPosition(double lat, double lon)
        {
            OnInvokeScript?.Invoke(SET_TEMP_USER_POSITION, lat, lon);
        }

        /// <summary>
        /// Sets the flag that gates most commands, then raises OnGoogleMapsPrepared with null event
        /// args.
        /// </summary>
        public void GoogleMapsLoaded()
        {
            loaded = true;
            OnGoogleMapsPrepared?.Invoke(this, null);
        }


        /// <summary>
        /// Needs both a stored route and a loaded map, and only the race number and coordinates are
        /// sent.
        /// </summary>
        public void SetPartnerPosition(int raceNumber, double distance, double lat, double lon)
        {
            if (routeOverview == null || loaded == false) return;
            if (OnInvokeScript != null)
                OnInvokeScript(SET_VIRTUAL_PARTNER_POSITION, raceNumber, lat, lon);
        }

        /// <summary>
        /// Skips repeats of TargetDistance and calls made before a route is set. Otherwise, on
        /// alternating calls, it sends the user position together with points 10 units behind and
        /// ahead. For example, with updates 100, 101 and 105: 100 is drawn (it is far from -100),
        /// 101 is skipped by the toggle, and 105 is drawn because it is 5 from 100.
        /// </summary>
        public void SetRoutePosition(double distance, double lat, double lon)
        {
            if (TargetDistance == distance) return;
            if (route == null) return;

            TargetDistance = distance;
            changePosition = !changePosition;

            if (changePosition)
            {
                if (routeOverview == null || loaded == false) return;
                if (Math.Abs(currentDistance - TargetDistance) < 2) return;
                currentDistance = TargetDistance;

                double b_lat, b_lon;
                double a_lat, a_lon;

                // Near the ends the pair is shifted inward so both points stay on the route: at or
                // before 0 it spans distance to distance+10, and at or past Length it spans
                // distance-10 to distance.
                if (distance <= 0)
                {
                    dravivioRouteMath.GetLatLonFromDest(route, distance, out b_lat, out b_lon);
                    dravivioRouteMath.GetLatLonFromDest(route, distance + 10, out a_lat, out a_lon);
                }
                else if (distance >= routeOverview.Length)
                {
                    dravivioRouteMath.GetLatLonFromDest(route, distance - 10, out b_lat, out b_lon);
                    dravivioRouteMath.GetLatLonFromDest(route, distance, out a_lat, out a_lon);
                }
                else
                {
                    dravivioRouteMath.GetLatLonFromDest(route, distance - 10, out b_lat, out b_lon);
                    dravivioRouteMath.GetLatLonFromDest(route, distance + 10, out a_lat, out a_lon);
                }

                OnInvokeScript?.Invoke(SET_USER_POSITION, lat, lon, b_lat, b_lon, a_lat, a_lon);
            }
        }

        public void InitVirtualpartners(dravivioITrainingProfileMember[] members)
        {
            if (OnInvokeScript != null)
            {
                // Collects one race number per member. Passing the object[] as the params array
                // makes each race number its own script argument.
                object[] memberNumbers = new object[members.Length];
                for (int i = 0; i < members.Count(); i++)
                    memberNumbers[i] = members[i].RaceNumber;
                OnInvokeScript(INIT_VIRTUAL_PARTNERS, memberNumbers);
            }
        }

        public bool IsLoaded
        {
            get
            {
                return loaded;
            }
        }

        /// <summary>
        /// Stores the route even before the map is loaded, so later position updates can work, but
        /// draws it only once loaded.
        /// </summary>
        public void SetRoute(dravivioRoute route)
        {
            Preconditions.CheckArgumentNotNull(route, "route");

            this.route = route;
            routeOverview = route.OverView;

            Preconditions.CheckNotNull(routeOverview);
            if (!loaded) return;

            if (OnInvokeScript != null)
            {
                foreach (dravivioRouteSplitResult split in route.Splits)
                {
                    // Splits at or beyond the route length get no marker.
                    if (split.Distance >= routeOverview.Length) continue;
                    dravivioRouteMath.GetLatLonFromDest(route, split.Distance, out double _lat, out double _lon);
                    OnInvokeScript(SET_SPLIT_MARKER, _lat, _lon);
                }
            }

            var geometryPoints = route.GeometryPoints;
            currentDistance = -100;

            // Flattens the geometry into lat/lon pairs, with point i filling slots 2i and 2i+1;
            // the array itself becomes the script's argument list.
            object[] args = new object[geometryPoints.Count * 2];
            for (int i = 0; i < geometryPoints.Count; i++)
            {
                args[i * 2] = geometryPoints[i].Latitude;
                args[(i * 2) + 1] = geometryPoints[i].Longitude;
            }
            if (OnInvokeScript != null)
            {
                OnInvokeScript(SET_ROUTE, args);
                // The start and finish markers come from the first and last pair.
                OnInvokeScript(SET_CUSTOM_MARKER, args[0], args[1], START);
                OnInvokeScript(SET_CUSTOM_MARKER, args[args.Length - 2], args[args.Length - 1], FINISH);
            }
        }

        public void AddRoute(dravivioRouteOverview route)
        {
            if (route == null) throw new ArgumentNullException("route");
            // Unlike the start and finish markers, route markers carry the route's ID and name
            // after the icon.
            OnInvokeScript?.Invoke(SET_CUSTOM_MARKER, route.Latitude, route.Longitude, GetIcon(route), route.ID,
                route.Name);
        }

        /// <summary>
        /// Priority runs premium, then certified, then video; for example, a premium route with
        /// video gets the premium pin.
        /// </summary>
        private string GetIcon(dravivioRouteOverview route)
        {
            if (route.Premium) return ROUTE_PREMIUM;
            if (route.Certificated) return ROUTE_CERTIFIED;
            if (route.HasVideo) return ROUTE_VIDEO;
            return ROUTE;
        }

        public void ShowDetail(int routeId)
        {
            OnShowRouteDetail?.Invoke(routeId);
        }

        public void AddRoutes(IEnumerable<dravivioRouteOverview> routes)
        {
            if (routes == null) throw new ArgumentNullException("routes");
            foreach (var route in routes)
                AddRoute(route);
        }

        public void SetMapType()
        {
            if (OnInvokeScript != null)
            {
                // Map sends 0 and Satellite sends 1; any other setting value falls back to 0.
                GoogleMapType type = RideSettings.Default.GoogleMapType;
                int t = 0;
                switch (type)
                {
                    case GoogleMapType.Map:
                        t = 0;
                        break;
                    case GoogleMapType.Satellite:
                        t = 1;
                        break;
                }
                OnInvokeScript(SET_MAP_TYPE, t);
            }
        }

        public void AddPartner(int raceNumber)
        {
            OnInvokeScript?.Invoke(ADD_PARTNER, raceNumber);
        }

        public void ClearRoutes()
        {
            OnInvokeScript?.Invoke(CLEAR_MARKERS);
        }

        public void ZoomToRoutes()
        {
            OnInvokeScript?.Invoke(ZOOM_TO_ROUTES);
        }

        public void UserMarkerInitialized()
        {
            OnUserMarkerInitialized?.Invoke(this, null);
        }


        public void DisableDrag()
        {
            OnInvokeScript?.Invoke(DISABLE_USER_DRAG);
        }


        public void EarthViewClick()
        {
            OnGoogleEarthClick?.Invoke(this, null);
        }


        /// <summary>
        /// Requests a page load only while the loaded flag is unset, so each call made before
        /// loading raises SourceChanged again.
        /// </summary>
        public void InitializeGoogleMaps()
        {
            if (loaded == false)
                SourceChanged?.Invoke(SydenorIni.VTMap);
        }



        public void DisableUI()
        {
            OnInvokeScript?.Invoke(DISABLE_UI);
        }

        public void ZoomToRoute()
        {
            if (!loaded) return;
            OnInvokeScript?.Invoke(ZOOM_ROUTE);
        }

        public void ZoomToPlace(string placeId)
        {
            if (!loaded) return;
            OnInvokeScript?.Invoke(GET_PLACE_BY_ID, placeId);
        }

        public void SetLastUserZoom()
        {
            if (!loaded) return;
            OnInvokeScript?.Invoke(LAST_USER_ZOOM);
        }

        public void ClearControls()
        {
            if (!loaded) return;
            OnInvokeScript?.Invoke(CLEAR_CONTROLS);
        }

        /// <summary>
        /// Returns null when the map is not loaded or no handler is attached.
        /// </summary>
        public async Task<MapBounds> GetViewport()
        {
            if (!loaded) return null;
            if (OnEvaluateScript != null)
                return await OnEvaluateScript(GET_VIEWPORT);
            return null;
        }

        /// <summary>
        /// Before loading, it waits 50 ms and returns the settings zoom as an int. With no zoom
        /// handler it returns 0, which ZoomIn would turn into 1.
        /// </summary>
        public async Task<int> GetZoom()
        {
            if (!loaded)
            {
                await Task.Delay(50);
                return (int)RideSettings.Default.MapDefaultZoom;
            }

            if (OnEvaluateZoomScript != null)
                return await OnEvaluateZoomScript(GET_ZOOM);
            return 0;
        }

        public void MapDragEnd()
        {
            OnDragEnd?.Invoke();
        }


        public void GetPredictions(string name)
        {
            if (!loaded) return;
            // Queries need at least 3 characters; for example, "ab" sends nothing.
            if (name.Length < 3) return;
            OnInvokeScript?.Invoke(GET_PREDICTIONS, name);
        }

        public void ViewChanged(bool displayed)
        {
            OnViewModeChanged?.Invoke(displayed);
        }

        /// <summary>
        /// Each suggestion is read as an object[] whose elements 0 and 1 become the place's two
        /// strings. An entry with a null second element leaves its slot null in the array passed to
        /// OnLocationsFound.
        /// </summary>
        public void AddSuggestions(object[] suggestions)
        {
            if (!loaded) return;
            if (OnLocationsFound != null)
            {
                var pp = new dravivioPlace[suggestions.Length];
                for (var i = 0; i < suggestions.Length; i++)
                {
                    var p = suggestions[i] as object[];
                    if (p[1] != null)
                    {
                        pp[i] = new dravivioPlace(p[0].ToString(), p[1].ToString());
                    }
                }
                OnLocationsFound(pp);
            }
        }
    }

    /// <summary>
    /// Pairs the south-west and north-east corners returned through GetViewport; both are set only
    /// by the constructor.
    /// </summary>
    public class MapBounds
    {
        public dravivioRouteGeometryPoint SouthWest { get; private set; }
        public dravivioRouteGeometryPoint NorthEast { get; private set; }

        public MapBounds(dravivioRouteGeometryPoint sw, dravivioRouteGeometryPoint ne)
        {
            SouthWest = sw;
            NorthEast = ne;
        }
    }
}
