namespace alroVel.Device
{
    /// <summary>
    /// A button press of a remote control (the int values are also sent to the 3D client).
    /// </summary>
    public enum RemoteControlActionType
    {
        Middle = 0,
        Left = 1,
        Right = 2,
        LeftLong = 3,
        RightLong = 4
    }

    public delegate void RemoteControlAction(object sender, RemoteControlActionType action);
}
