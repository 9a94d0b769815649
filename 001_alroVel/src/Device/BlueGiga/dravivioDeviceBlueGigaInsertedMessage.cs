namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// Published when a BlueGiga dongle is plugged in and ready.
    /// </summary>
    public class dravivioDeviceBlueGigaInsertedMessage
    {
    }
}
