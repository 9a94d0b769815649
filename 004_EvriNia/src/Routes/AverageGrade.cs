/*
 * Route average-grade ranges, from All up to AboveTen.
 */
namespace EvriNia.Routes
{
    public enum AverageGrade
    {
        All = 0,
        Three = 1,
        Five = 2,
        Seven = 3,
        Ten = 4,
        AboveTen = 5
    }
}
