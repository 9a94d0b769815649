/*
 * Workout TSS ranges, from All up to TwoHundredPlus.
 */
namespace EvriNia.Workouts
{
    public enum TSS
    {
        All = 0,
        TwentyFive = 1,
        Fifty = 2,
        SeventyFive = 3,
        Hundred = 4,
        TwoHundred = 5,
        TwoHundredPlus = 6
    }
}
