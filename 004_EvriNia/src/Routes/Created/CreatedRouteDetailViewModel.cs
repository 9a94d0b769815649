/*
 * Backs the created-route popup, resolving its services when it is constructed. Start turns the
 * overview into a full editor route through the video manager and then navigates to pretraining.
 * When that lookup fails, the user gets a warning and the popup stays open.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Routes.PreTraining;

namespace EvriNia.Routes.Created
{
    public class CreatedRouteDetailViewModel : SubscribedViewModelBase
    {
        private readonly RouteService _routeService;
        private readonly dravivioRouteVideoManager _videoManager;
        private readonly dravivioRouteOverview _route;
        private readonly dravivioUser _loggedUser;

        public CreatedRouteDetailViewModel(dravivioRouteOverview route)
        {
            Preconditions.CheckArgumentNotNull(route, "route");
            _routeService = IoC.Get<RouteService>();
            _videoManager = IoC.Get<dravivioRouteVideoManager>();
            _loggedUser = IoC.Get<dravivioUsersManager>().LoggedUser;
            _route = route;
        }
        public dravivioRouteOverview Route => _route;
        public dravivioUser LoggedUser => _loggedUser;

        /// <summary>
        /// Navigation is published before the close message, and both are skipped when no view
        /// could be built.
        /// </summary>
        public void Start()
        {
            NotificationHide();

            PretrainingView view = CreatePretrainingView(_route);
            if (view == null) return;
            _messenger.PublishOnUIThread(new MainNavigateMessage(view));
            _messenger.PublishOnUIThread(new CloseDetailMessage());
        }

        /// <summary>
        /// Looks the route up by ID among the editor routes. A null result yields a warning
        /// notification and a log entry, and returns null to Start.
        /// </summary>
        private PretrainingView CreatePretrainingView(dravivioRouteOverview route)
        {
            dravivioRoute editorRoute = null;
            editorRoute = _videoManager.GetEditorRoute(route.ID);

            if (editorRoute != null)
                return new PretrainingView(editorRoute);

            _messenger.PublishOnUIThread(NotificationMessage.Warn("Cannot get Editor route. Try Refresh routes.", this, false));
            dravivioLogger.GetLogger(this).Warn("Cannot find editor route id=" + route.ID);

            return null;
        }
    }
}
