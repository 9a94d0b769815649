/*
 * Workout manager variant whose SetupContainers binds the category list and the workout cache to
 * file-backed storage managers for the user.
 */
using alroVel.User;

namespace alroVel.Workout
{
    public class dravivioWorkoutFileBaseManager : dravivioWorkoutManager
    {
        public dravivioWorkoutFileBaseManager(dravivioUser user)
            : base(user)
        {
        }

        protected override void SetupContainers()
        {
            categoriesContainer = new dravivioCategoryWorkoutsListFileStorageManager(user, categoryWorkoutsList);
            workoutContainer = new dravivioWorkoutCacheFileStorageManager(user, workoutCache);
        }
    }
}
