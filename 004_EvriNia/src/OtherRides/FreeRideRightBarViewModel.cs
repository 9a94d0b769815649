/*
 * Publishes a StartFreeRideMessage on the UI thread when Start is invoked, and FreeRideViewModel
 * handles that message to begin the ride.
 */
using Caliburn.Micro;
using EvriNia.Settings.Bike;
using EvriNia.Training;

namespace EvriNia.OtherRides
{
    public class FreeRideRightBarViewModel : PretrainingRightBarViewModelBase
    {
        public FreeRideRightBarViewModel()
        {
        }

        public void Start()
        {
            _messenger.PublishOnUIThread(new StartFreeRideMessage());
        }
    }
}
