/*
 * Serializable payloads for setting one rider's slope, power or gear, plus the remote control
 * action. MessagingController passes that action to the UI.
 */
using System;

namespace Assets.Scripts.Messaging.Data
{
    [Serializable]
    public class SetSlopeData
    {
        public int ID;
        public float slope;
    }

    [Serializable]
    public class SetPowerData
    {
        public int ID;
        public float power;
    }

    [Serializable]
    public class SetGearData
    {
        public int ID;
        public int gear;
    }

    // Same values as the desktop's remote control actions.
    public enum RemoteControlActionType
    {
        Middle = 0,
        Left = 1,
        Right = 2,
        LeftLong = 3,
        RightLong = 4
    }

    [Serializable]
    public class RemoteControlData
    {
        /// <summary>
        /// JsonUtility reads and writes the enum as its int value.
        /// </summary>
        public RemoteControlActionType action;
    }
}
