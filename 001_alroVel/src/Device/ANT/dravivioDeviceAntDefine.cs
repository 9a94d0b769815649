/*
 * Holds the fixed ANT radio settings that the device code uses to open channels: two eight-byte
 * network keys with their network slots, RF frequency numbers, device-type and transmission-type
 * numbers, and a channel period for each sensor kind. All members are static or constant, so
 * nothing here carries state.
 */
namespace alroVel.Device.ANT
{
    public class dravivioDeviceAntDefine
    {
        /// <summary>
        /// Each network key is paired with the network slot constant below that has the same
        /// suffix.
        /// </summary>
        public static readonly byte[] ANT_NETWORK_KEY_BRINEDEX = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        public static readonly byte[] ANT_NETWORK_KEY_ANTSPORT = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        public const int ANT_NETWORK_ID_BRINEDEX = 0;
        public const int ANT_NETWORK_ID_ANTSPORT = 1;

        public const byte ANT_FREQENCY_SENSORS = 57;
        public const byte ANT_FREQENCY_RU = 53;

        public const byte ANT_DEVICE_TYPE_POWERMETER = 11;
        public const byte ANT_DEVICE_TYPE_FITNESS_EQUIPMENT = 17;
        public const byte ANT_DEVICE_TYPE_COMBO = 121;

        public const byte ANT_DEVICE_TYPE_SPEED_ONLY = 123;
        public const byte ANT_DEVICE_TYPE_CADENCE_ONLY = 122;
        public const byte ANT_DEVICE_TYPE_HEARTRATE = 120;
        public const byte ANT_DEVICE_TYPE_HUB = 8;
        public const byte ANT_DEVICE_TYPE_REMOTE_CONTROL = 16;

        public const byte ANT_TX_TYPE_POWERBEAM = 2;
        public const byte ANT_TX_TYPE_IC = 3;
        public const byte ANT_TX_REMOTE_CONTROL = 5;

        /// <summary>
        /// Both share device type 24, so only the transmission-type constants 2 and 3 above tell
        /// them apart.
        /// </summary>
        public const byte ANT_DEVICE_TYPE_POWERBEAM = 24;
        public const byte ANT_DEVICE_TYPE_IC = 24;

        /// <summary>
        /// Periods count ticks of 1/32768 s, as ANT channel periods do, so 8192 gives 4 messages
        /// per second and 8070 about 4.06.
        /// </summary>
        public const int ANT_PERIOD_RU = 8182;
        public const int ANT_PERIOD_HEART_RATE = 8070;
        public const int ANT_PERIOD_POWERMETER = 8182;
        public const int ANT_PERIOD_SPEEDONLY = 8118;
        public const int ANT_PERIOD_CADENCE_ONLY = 8102;
        public const int ANT_PERIOD_COMBO = 8086;
        public const int ANT_PERIOD_HUB = 10923;
        public const int ANT_PERIOD_FITNESS_EQUIPMENT = 8192;
        
    }
}
