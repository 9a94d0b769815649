namespace Sydenor.Ble
{
    /// <summary>
    /// The computer's Bluetooth LE radio: none (or one without the central role), switched off, or on.
    /// </summary>
    public enum BleState
    {
        NotPresent,
        Off,
        On
    }
}
