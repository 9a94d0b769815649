/*
 * Lists the remote-control button actions, including left and right long presses.
 */
namespace EvriNia.AR.Shared.Data
{
    public enum RemoteControlActionType
    {
        Middle = 0,
        Left = 1,
        Right = 2,
        LeftLong = 3,
        RightLong = 4
    }
}
