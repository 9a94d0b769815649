/*
 * Groups trainer types as popular, other or mock devices.
 */
namespace alroVel.Device.Trainer
{
    public enum dravivioDeviceTrainerTypeCategory
    { 
        Other,
        Popular,
        Mock
    }
}
