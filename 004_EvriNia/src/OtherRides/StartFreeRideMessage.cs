/*
 * Empty marker message whose publication asks FreeRideViewModel to start a free ride.
 */
namespace EvriNia.OtherRides
{
    public class StartFreeRideMessage
    {

    }
}
