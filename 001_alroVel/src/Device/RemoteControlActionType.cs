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
        RightLong = 4,

        // the same buttons as the ride window's keys name them, and the key that pauses
        SHIFT_GEARS = Middle,
        GEAR_UP = Left,
        GEAR_DOWN = Right,
        BRAKE_UP = LeftLong,
        BRAKE_DOWN = RightLong,
        PAUSE_RESUME = 5,

        // as the route ride takes them: gear down (or pause), gear up (or a lap), a lap
        Lap = GEAR_DOWN,
        SeekForward = GEAR_UP,
        SpoofGpsSpeedUp = RightLong
    }

    public delegate void RemoteControlAction(object sender, RemoteControlActionType action);
}
