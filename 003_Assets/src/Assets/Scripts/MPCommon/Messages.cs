/*
 * Defines the message data that Wire writes and reads: riders' fixed info, their runtime data, and
 * requests for info by rider id. Enums are byte-based because each is sent as a single byte.
 */
using System.Collections.Generic;

namespace MPCommon.Messages
{
    public enum RiderStatus : byte
    {
        Prepared,
        Running,
        Paused,
        Finished,
        Disconnected
    }

    public enum RiderGender : byte
    {
        Male,
        Female
    }

    public struct MPColor
    {
        public MPColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }

    public class RiderInfo
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string AvatarUrl { get; set; }
        public bool IsRace { get; set; }
        public RiderGender Gender { get; set; }
        public MPColor Color { get; set; }
        public float Ftp { get; set; }
    }

    public class RiderRuntimeData
    {
        public int Id { get; set; }

        // byte.MaxValue stands for no cadence
        public byte CadenceInner { get; set; } = byte.MaxValue;

        public float Cadence
        {
            get { return CadenceInner == byte.MaxValue ? float.NaN : CadenceInner; }
            set { CadenceInner = float.IsNaN(value) ? byte.MaxValue : (byte)System.Math.Min(254, System.Math.Max(0, System.Math.Round(value))); }
        }

        public float Power { get; set; }
        public float Distance { get; set; }
        public float Speed { get; set; }
        public RiderStatus Status { get; set; }

        // age of the data at the server, in ms
        public int Time { get; set; }
    }

    public class RidersInfoMessage
    {
        public List<RiderInfo> Riders { get; } = new List<RiderInfo>();
    }

    public class RidersRuntimeDataMessage
    {
        public List<RiderRuntimeData> RidersData { get; } = new List<RiderRuntimeData>();
    }

    public class RidersInfoRequestMessage
    {
        public List<int> RiderIds { get; } = new List<int>();

        /// <summary>
        /// Ids already in the list are skipped, so each id appears only once.
        /// </summary>
        public void AddRiderId(int riderId)
        {
            if (!RiderIds.Contains(riderId))
                RiderIds.Add(riderId);
        }
    }
}
