/*
 * Implemented by screens that supply a ScrollBarConfig for scrolling.
 */
namespace EvriNia.Main
{
    public interface IHasScrollBarConfig
    {
        ScrollBarConfig ScrollBarConfig { get; }
    }
}
