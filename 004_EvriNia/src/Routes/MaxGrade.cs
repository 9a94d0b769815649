/*
 * Route maximum-grade ranges, from All up to AboveTwenty.
 */
namespace EvriNia.Routes
{
    public enum MaxGrade
    {
        All = 0,
        Five = 1,
        Ten = 2,
        Fifteen = 3,
        Twenty = 4,
        AboveTwenty = 5
    }
}
