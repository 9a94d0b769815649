/*
 * Workout sort orders: name, duration, TSS or rating.
 */
namespace EvriNia.Workouts
{
    public enum SortedBy
    {
        Name = 0,
        Duration = 1,
        TSS = 2,
        Rating = 3
    }
}
