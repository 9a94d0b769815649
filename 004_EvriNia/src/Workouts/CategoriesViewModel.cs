/*
 * Shows the workout manager's categories and reloads them after each successful synchronization
 * while the view model is loaded. It turns a click on a category, or a search request, into a
 * navigation message.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using alroVel.Category;
using alroVel.Synchronization;
using alroVel.Workout;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    public class CategoriesViewModel : SubscribedViewModelBase, IHandle<StartSearchMessage>
    {
        private readonly dravivioWorkoutManager workoutManager;

        private IEnumerable<dravivioCategory> _categories;

        public CategoriesViewModel()
        {
            workoutManager = IoC.Get<dravivioWorkoutManager>();
        }

        public IEnumerable<dravivioCategory> Categories
        {
            get => _categories;
            set
            {
                _categories = value;
                // Raises the change even when the same collection is assigned again, which is what
                // lets a reload after a synchronization refresh the bound list.
                NotifyOfPropertyChange(nameof(Categories));
            }
        }

        public void OpenCategory(dravivioCategory category)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new CategoryWorkoutsView(category)));
        }

        public void Handle(StartSearchMessage message)
        {
            var categoriesView = GetView() as CategoriesView;
            // The search view gets the same search bar instance that this view shows, so the right
            // bar carries over to the search view.
            _messenger.PublishOnUIThread(new MainNavigateMessage(new SearchView(message.Request, categoriesView.RightBar)));
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // The handler is added here and removed in DoUnload, so an unloaded view model no
            // longer reloads when a synchronization finishes.
            workoutManager.SynchronizationFinished += WorkoutManager_SynchronizationFinished;
            LoadCategories();
        }

        protected override void DoUnload()
        {
            workoutManager.SynchronizationFinished -= WorkoutManager_SynchronizationFinished;
            base.DoUnload();
        }

        private void LoadCategories()
        {
            Categories = workoutManager.Categories;
        }

        private void WorkoutManager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // After a failed synchronization the list shown before stays as it is.
            if (!success)
                return;
            LoadCategories();
        }
    }
}
