/*
 * Workout duration ranges: All, Half, One, Two and Three.
 */
namespace EvriNia.Workouts
{
    public enum Duration
    {
        All = 0,
        Half = 1,
        One = 2,
        Two = 3,
        Three = 4
    }
}
