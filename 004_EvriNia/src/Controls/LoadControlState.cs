/*
 * Three-way state for the load control: equal, bigger or lesser.
 */
namespace EvriNia.Controls
{
    public enum LoadControlState
    {
        Equal = 0,
        Bigger = 1,
        Lesser = 2
    }
}
