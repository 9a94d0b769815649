/*
 * Heart-rate panel value: the base's current, max and average, plus its zone.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    public class CurrentHeartRateViewModel : CurrentValueViewModelBase
    {
        public CurrentZoneViewModel Zone { get; } = new CurrentZoneViewModel();
    }
}
