/*
 * Message carrying a workout find request from SearchBarViewModel to SearchViewModel, which starts
 * a search.
 */
namespace EvriNia.Workouts
{
    public class StartSearchMessage
    {
        public alroVel.Workout.dravivioWorkoutFindRequest Request { get; private set; }

        public StartSearchMessage(alroVel.Workout.dravivioWorkoutFindRequest request)
        {
            this.Request = request;
        }
    }
}
