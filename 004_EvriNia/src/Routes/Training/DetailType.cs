/*
 * Which training detail panel shows, or None for no panel.
 */
namespace EvriNia.Routes.Training
{
    public enum DetailType
    {
        None = 0,
        Statistics = 1,
        Graph = 2,
        Results = 3
    }
}
