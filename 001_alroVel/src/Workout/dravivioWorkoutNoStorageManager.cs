/*
 * Workout manager variant that fills both storage containers with no-storage managers. The base
 * constructor calls SetupContainers before loading, so these are the containers its loads use.
 */
using alroVel.User;

namespace alroVel.Workout
{
    public class dravivioWorkoutNoStorageManager : dravivioWorkoutManager
    {
		public dravivioWorkoutNoStorageManager(dravivioUser user) : base(user)
		{

		}

		//Called in dravivioWorkoutManager() constructor.
		protected override void SetupContainers()
		{
			categoriesContainer = new dravivioSimpleNoStorageManager<dravivioCategoryWorkoutsList>();
			workoutContainer = new dravivioSimpleNoStorageManager<dravivioWorkoutCache>();
		}
	}
}
