namespace alroVel.Device.COM.KETTLER
{
    /// <summary>
    /// Steps of the connection to a Kettler: after the port opens the trainer is asked its type, its id and its name.
    /// </summary>
    public enum dravivioDeviceComKettlerConnectionStatus
    {
        Disconnected,
        Connecting,
        TypeSearching,
        IdSearching,
        TypeNameSearching,
        Connected
    }

    /// <summary>
    /// What the Kettler is built for (from its type); only cycling and walking machines send the cycling status.
    /// </summary>
    public enum dravivioDeviceComKettlerSport
    {
        cycling,
        running,
        rowing,
        walking
    }
}
