/*
 * Route distance ranges, from All through Ten up to AboveHundred.
 */
namespace EvriNia.Routes
{
    public enum Distance
    {
        All = 0,
        Ten = 1,
        Twenty = 2,
        Thirty = 3,
        Fifty = 4,
        SeventyFive = 5,
        Hundred = 6,
        AboveHundred = 7
    }
}
