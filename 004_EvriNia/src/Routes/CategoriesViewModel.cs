/*
 * Loads the route categories from the route manager and reloads them after each successful
 * synchronization, while the view is loaded. Picking a category navigates to that category's
 * routes, and a search message navigates to route browsing. The view model subscribes to the
 * manager's event in DoLoad and unsubscribes in DoUnload. Every navigation is a
 * MainNavigateMessage published through the shared messenger.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using alroVel;
using alroVel.Category;
using alroVel.Route;
using alroVel.Synchronization;
using EvriNia.Main;

namespace EvriNia.Routes
{
    public class CategoriesViewModel : SubscribedViewModelBase, IHandle<SearchRoutesMessage>
    {
        private readonly dravivioRouteManager routeManager;

        private IEnumerable<dravivioCategory> _categories;

        public CategoriesViewModel()
        {
            // Resolved once from the IoC container; DoLoad and DoUnload check it for null, so the
            // view model still loads without a route manager but shows no categories.
            routeManager = IoC.Get<dravivioRouteManager>();
        }
        
        public IEnumerable<dravivioCategory> Categories
        {
            get => _categories;
            set
            {
                _categories = value;
                NotifyOfPropertyChange(nameof(Categories));
            }
        }

        public void OpenCategory(dravivioCategory category)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new CategoryRoutesView(category)));
        }
        
        public void Handle(SearchRoutesMessage message)
        {
            var categoriesView = GetView() as CategoriesView;
            var routesRightBar = categoriesView.RightBar;
            // The search bar from the current view becomes the right bar of the new
            // BrowseRoutesView, so the same search control stays in place after navigating. Unlike
            // OpenCategory, this publishes on the calling thread.
            _messenger.PublishOnCurrentThread(new MainNavigateMessage(new BrowseRoutesView(message, routesRightBar)));
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            if (routeManager != null)
            {
                routeManager.SynchronizationFinished += RouteManager_SynchronizationFinished;
                LoadCategories();
            }
        }

        protected override void DoUnload()
        {
            if (routeManager != null)
            {
                // Detaching here keeps the manager from reloading categories into a view model
                // that is no longer shown.
                routeManager.SynchronizationFinished -= RouteManager_SynchronizationFinished;
            }
            base.DoUnload();
        }

        private void LoadCategories()
        {
            Categories = routeManager?.Categories;
        }

        private void RouteManager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // A failed synchronization keeps the previously loaded categories.
            if (!success)
                return;
            LoadCategories();
        }
    }
}
