/*
 * Implemented by screens holding a settable GoBackAction for back navigation.
 */
namespace EvriNia.Main
{
    public interface ICanGoBack
    {
        GoBackAction GoBackAction { get; set; }
    }
}
