/*
 * Supplies the created-routes list. Editor routes from the video manager are projected to
 * overviews and kept in _allRoutes, and Filter derives the bound Routes array from them. Once the
 * right bar is assigned, it calls Filter whenever its settings change. Until then, Filter keeps
 * only the logged user's routes, sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.User;
using EvriNia.Main;
using EvriNia.Routes.PreTraining;

namespace EvriNia.Routes.Created
{
    public class CreatedRoutesViewModel : SubscribedViewModelBase
    {
        private readonly dravivioRouteManager _manager;
        private readonly dravivioRouteVideoManager _videoManager;

        private dravivioUser _user;
        private RightBarViewModel _rightBar;

        /// <summary>
        /// Both arrays start empty so that Routes reads as empty rather than null before the first
        /// load.
        /// </summary>
        private dravivioRouteOverview[] _routes = new dravivioRouteOverview[0];
        private dravivioRouteOverview[] _allRoutes = new dravivioRouteOverview[0];

        public CreatedRoutesViewModel()
        {
            _manager = IoC.Get<dravivioRouteManager>();
            _videoManager = IoC.Get<dravivioRouteVideoManager>();
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
        }

        public dravivioUser.dravivioUserUnitSystem UnitSystem => _user.UnitSystem;

        /// <summary>
        /// This property is write-only, and assigning it also registers Filter as the bar's change
        /// callback, so later filter or sort changes rebuild Routes.
        /// </summary>
        public RightBarViewModel RightBar
        {
            set
            {
                _rightBar = value;
                _rightBar.FilterChangedAction = new Action(Filter);
            }
        }

        public dravivioRouteOverview[] Routes
        {
            get { return _routes; }
            set
            {
                _routes = value;
                NotifyOfPropertyChange("Routes");
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            LoadRoutes();
        }

        /// <summary>
        /// Asks the video manager to reload its editor routes before reprojecting, whereas
        /// LoadRoutes reads EditorRoutes as they currently are.
        /// </summary>
        public void ReloadRoutes()
        {
            _videoManager.ReloadEditorRoutes();
            LoadRoutes();
        }

        public void LoadRoutes()
        {
            _allRoutes = Enumerable.ToArray(Enumerable.Select<dravivioRoute, dravivioRouteOverview>(_videoManager.EditorRoutes, r => r.OverView));
            Filter();
        }

        private void Filter()
        {
            IEnumerable<dravivioRouteOverview> routes = _allRoutes;
            // The ownership filter applies when the bar is missing or MyRoutes is set; for
            // example, with MyRoutes off, routes from every owner pass.
            if (_rightBar == null || _rightBar.MyRoutes)
            {
                var id = _user.Id;
                routes = Enumerable.Where(routes, r => r.OwnerId == id);
            }

            SortedBy sortBy = _rightBar == null ? SortedBy.Name : _rightBar.SortedBy;
            var filter = new RouteFilter();
            Routes = Enumerable.ToArray(filter.Filter(routes, sortBy));
        }

        public void ShowPretraining(dravivioRouteOverview route)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(route)));
        }
    }
}
