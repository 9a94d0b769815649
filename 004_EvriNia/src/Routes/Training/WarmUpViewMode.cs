/*
 * Whether the warm-up view shows warm-up or cool-down.
 */
namespace EvriNia.Routes.Training
{
    public enum WarmUpViewMode
    {
        WarmUp = 0,
        CoolDown = 1
    }
}
