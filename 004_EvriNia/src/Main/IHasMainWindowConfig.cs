/*
 * Implemented by screens that supply a MainWindowConfig for the main window.
 */
namespace EvriNia.Main
{
    public interface IHasMainWindowConfig
    {
        MainWindowConfig MainWindowConfig { get; }
    }
}
