namespace alroVel.Device
{
    /// <summary>
    /// The way a device is connected to the computer.
    /// </summary>
    public enum dravivioDeviceConnectionInterface
    {
        WinBLE,
        ANT,
        USB,
        IP,
        Unspecified
    }

    public enum dravivioDeviceConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,

        NOT_CONNECTED = Disconnected,
        CONNECTED = Connected,
    }

    /// <summary>
    /// The kind of hardware that serves a device.
    /// </summary>
    public enum dravivioDeviceMainType
    {
        Mock,
        COM,
        ANT,
        BLE
    }

    /// <summary>
    /// What the trainer's resistance follows.
    /// </summary>
    public enum dravivioDeviceTrainerControlMode
    {
        PowerControl,
        SlopeControl,
        ResistanceControl,

        Power = PowerControl,
    }

    /// <summary>
    /// How the trainer gives the power: computed from the speed, measured, or controlled.
    /// </summary>
    public enum dravivioDeviceTrainerMode
    {
        SpeedToPower,
        PowerToSpeed,
        Controllable,

        Simple = SpeedToPower,
    }
}
