/*
 * Declares an empty public class with no fields, properties or methods.
 */
using alroVel.Workout;

namespace EvriNia.Workouts
{
    public class StartWorkoutMessage
    {

    }
}
