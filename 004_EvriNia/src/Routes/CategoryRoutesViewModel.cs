/*
 * Lists the route overviews of one category on top of the synchronized-routes base class and picks
 * the text shown when that list is empty. The constructor fills the base's list from the base's
 * route manager, SetData can force a sort order before the base applies the filter, and GoBack
 * returns to the category list.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Category;
using alroVel.Route;
using alroVel.Synchronization;
using EvriNia.Main;

namespace EvriNia.Routes
{
    public class CategoryRoutesViewModel : SynchronizedRoutesViewModel
    {
        private readonly dravivioCategory category;
        private string _categoryName;
        private string _emptyListMessage;

        public string CategoryName
        {
            get => _categoryName;
            set
            {
                _categoryName = value;
                NotifyOfPropertyChange(nameof(CategoryName));
            }
        }

        public string EmptyListMessage
        {
            get => _emptyListMessage;
            set
            {
                _emptyListMessage = value;
                NotifyOfPropertyChange(nameof(EmptyListMessage));
            }
        }

        public CategoryRoutesViewModel(dravivioCategory category) : base()
        {
            // A null category fails here; every later member dereferences it.
            Preconditions.CheckArgumentNotNull(category, nameof(category));

            this.category = category;

            CategoryName = category.Name;
            // The base constructor has already run, so _routeManager is set. NullToEmpty wraps the
            // manager's result for this category Id before it becomes the list.
            _managerList = dravivioSynchronizableCollection<dravivioRouteOverview>.NullToEmpty(_routeManager.GetRouteOverviewsByCategoryId(category.Id));
        }

        public override void SetData(RouteFilterViewModel filterViewModel)
        {
            // The sort order is set on the filter before base.SetData, so the base already sees
            // Rating for category Id 1.
            if (category.Id == 1)
                filterViewModel.SortedBy = SortedBy.Rating;
            base.SetData(filterViewModel);
        }

        public void GoBack()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new CategoriesView()));
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // Id 3 gets the no-favourites text, Id 2 the no-created-routes text, and every other
            // Id the general no-routes text.
            switch (category.Id)
            {
                case 3:
                    EmptyListMessage = Resources.txtNoFavouriteRoutes;
                    break;
                case 2:
                    EmptyListMessage = Resources.txtNoCreatedRoutes;
                    break;
                default:
                    EmptyListMessage = Resources.txtNoRoutes;
                    break;
            }
        }
    }
}
