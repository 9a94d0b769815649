/*
 * Opens the pre-training page for a route given as an int or string ID, a full route or an
 * overview, by publishing a MainNavigateMessage that carries a new PretrainingView. An integer ID
 * is looked up in the route manager first and fetched through the route service only when it is
 * not known there. If neither source yields an overview, the call ends without any message. A
 * string that does not parse as an integer is logged and shown as an error notification.
 */
using System.Reflection;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using JetBrains.Annotations;
using log4net;
using EvriNia.Main;

namespace EvriNia.Routes.PreTraining
{
    public class PretrainingRouteStarter
    {
        private int _id;
        private readonly dravivioRouteManager _routeManager;
        private readonly RouteService _routeService;

        [NotNull]
        private readonly Caliburn.Micro.IEventAggregator _messenger;

        public PretrainingRouteStarter()
        {
            _routeManager = IoC.Get<dravivioRouteManager>();
            _routeService = IoC.Get<RouteService>();
            _messenger = IoC.Get<Caliburn.Micro.IEventAggregator>();
        }

        /// <summary>
        /// The method is async void, so callers continue before a download completes, and
        /// navigation happens later on completion.
        /// </summary>
        public async void Start(int id)
        {
            if (_routeManager == null)
            {
                return;
            }
            _id = id;
            var route = _routeManager.GetRouteOverviewById(id);
            if (route == null)
            {
                var fullRoute = await _routeService.GetOrDownloadRoute(_id);
                // The route service may return null, so the overview is read null-conditionally.
                route = fullRoute?.OverView;
            }
            if (route == null)
            {
                return;
            }
            Start(route);
        }

        public void Start(string strId)
        {
            int id;
            if (!int.TryParse(strId, out id))
            {
                NotifyError("Wrong route id=" + strId);
                return;
            }
            Start(id);
        }

        public void Start(dravivioRoute route)
        {
            // A full route opens through its overview.
            Start(route.OverView);
        }

        public void Start(dravivioRouteOverview route)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(route)));
        }

        private void NotifyError(string err)
        {
            log.Error(err);
            _messenger.PublishOnUIThread(NotificationMessage.Error(err));
        }

        /// <summary>
        /// One logger for the class, named after its declaring type.
        /// </summary>
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
    }
}
