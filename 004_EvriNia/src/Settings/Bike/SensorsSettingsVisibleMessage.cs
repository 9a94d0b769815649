/*
 * Carries one visibility flag, fixed at construction, as a message object.
 */
namespace EvriNia.Settings.Bike
{
    public class SensorsSettingsVisibleMessage
    {
        public SensorsSettingsVisibleMessage(bool isVisible)
        { IsVisible = isVisible; }

        public bool IsVisible { get; private set; }
    }
}
