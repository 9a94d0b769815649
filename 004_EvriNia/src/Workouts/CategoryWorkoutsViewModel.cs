/*
 * Backs a screen that lists the workouts of one category. The constructor loads that category's
 * workouts from the inherited manager into the inherited list. SetData adjusts the filter model
 * supplied by the view, and DoLoad picks the text shown when the list is empty. Category ids 1, 2
 * and 3 get special handling; any other id uses the defaults.
 */
using System.Windows;
using Caliburn.Micro;
using alroVel;
using alroVel.Category;
using alroVel.Workout;
using EvriNia.Main;
using log4net;
using alroVel.Synchronization;

namespace EvriNia.Workouts
{
    public class CategoryWorkoutsViewModel : SynchronizedWorkoutsViewModel
    {
        private readonly dravivioCategory category;

        private string _categoryName;

        private string _emptyListMessage;

        public string CategoryName
        {
            get
            {
                return _categoryName;
            }
            set
            {
                _categoryName = value;
                NotifyOfPropertyChange("CategoryName");
            }
        }

        public string EmptyListMessage
        {
            get
            {
                return _emptyListMessage;
            }
            set
            {
                _emptyListMessage = value;
                NotifyOfPropertyChange("EmptyListMessage");
            }
        }

        public CategoryWorkoutsViewModel(dravivioCategory category)
        {
            Preconditions.CheckArgumentNotNull(category, "category");

            this.category = category;

            CategoryName = category.Name;

            _managerList = dravivioSynchronizableCollection<dravivioWorkout>.NullToEmpty(_manager.GetWorkoutsByCategoryId(category.Id));
        }

        public void GoBack()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new CategoriesView()));
        }

        public void SetData(WorkoutFilterViewModel filterModel)
        {
            // Only id 1 changes the filter. Setting SortedBy on the filter model also makes it
            // publish a new filter message. Other ids leave the filter as it is.
            switch (category.Id)
            {
                //Popular workouts
                case 1:
                    filterModel.SortedBy = SortedBy.Rating;
                    break;
            }
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // Runs after the base load. Ids 2 and 3 get their own empty-list text, and every other
            // id, including 1, gets the generic one.
            switch (category.Id)
            {
                // Created
                case 2:
                    EmptyListMessage = Resources.txtNoCreatedWorkouts;
                    break;

                // Favourites
                case 3:
                    EmptyListMessage = Resources.txtNoFavouriteWorkouts;
                    break;
                default:
                    EmptyListMessage = Resources.txtNoWorkouts;
                    break;
            }            
        }  
    }
}
