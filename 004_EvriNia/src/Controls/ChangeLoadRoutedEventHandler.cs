/*
 * Delegate signature for routed events that carry a load change.
 */
namespace EvriNia.Controls
{
    public delegate void ChangeLoadRoutedEventHandler(object sender, ChangeLoadRoutedEventArgs e);
}
