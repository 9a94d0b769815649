/*
 * Holds the BLE identifiers the device layer works with: a vendor id, product ids, service UUIDs
 * and characteristic UUIDs. It also maps a characteristic UUID plus the device name to the client
 * configuration mode to enable for it: Notify, Indicate, NotifyOrIndicate or None. Every
 * characteristic field is built through AddChar during static initialization, which also records
 * it in ALL_CHARS. Service fields are plain Guid values that are not recorded.
 * GetCharacteristicConfigurationDescriptorValue compares only against characteristic fields and
 * falls back to None.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.BLE
{    
    public static class BleApi
    {
        /// <summary>
        /// Filled as a side effect of the AddChar field initializers below. C# runs static field
        /// initializers in textual order, so this field must stay above every AddChar call. If it
        /// were moved below them, AddChar would call Add on a null set and the type initializer
        /// would fail. The set holds the field values as they were at type initialization;
        /// assigning one of the public static Guid fields later does not change it, and it never
        /// contains service UUIDs.
        /// </summary>
        public static readonly HashSet<Guid> ALL_CHARS = new HashSet<Guid>();

        /// <summary>
        /// The vendor id is a 16-bit value, while each product id below fits in a single byte.
        /// </summary>
        public const ushort VID_Brinedex = 0x22BB;

        public const byte PID_PowerTapHub = 0x0B;
        public const byte PID_PowerBeam = 0x0E;
        public const byte PID_IndoorCycle = 0x0F;
        public const byte PID_PowerTapDualHub = 0x10;
        public const byte PID_PowerTapChainRing = 0x11;
        public const byte PID_PowerTapPedal = 0x12;
        public const byte PID_JouleGpsPlus = 0x13;
        public const byte PID_DualModeSpeedCad = 0x15;
        public const byte PID_PowerCalDuo = 0x16;

        /// <summary>
        /// Service UUIDs are created directly with new Guid rather than AddChar, so none of them is
        /// added to ALL_CHARS. None of them can match in the descriptor lookup either, because that
        /// lookup compares only against characteristic fields.
        /// </summary>
        public static Guid GUID_HEARTRATE = new Guid("{0000180D-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_COMBO = new Guid("{00001816-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_POWER = new Guid("{00001818-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_POWERBEAM = new Guid("{c0f4013a-a837-4165-bab9-654ef70747c6}");
        public static Guid GUID_FTMS = new Guid("{00001826-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_KICKER = new Guid("{a026ee01-0a7d-4ab3-97fa-f1500f9feb8b}");        
        public static Guid GUID_NORDIC_UART = new Guid("{6e400001-b5a3-f393-e0a9-e50e24dcca9e}");
        public static Guid GUID_TACX_VORTEX = new Guid("{669AA305-0C08-969E-E211-86AD5062675F}");
        public static Guid GUID_TACX_FEC = new Guid("{6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E}");                
        public static Guid GUID_SRM_TRAINER = new Guid("{0000ff00-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_ELITE_TRAINER = new Guid("{347B0001-7635-408B-8918-8FF3949CE592}");
        public static Guid GUID_TALRODOR_BOOTLOADER = new Guid("{B86A722B-D89E-44FB-B9D8-F4C5C7861A22}");
        public static Guid GUID_BATTERY_SERVICE = new Guid("{0000180F-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_DEVICE_INFO_SERVICE = new Guid("{0000180A-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_KINETIC_IN_RIDE_POWERSERVICE = new Guid("{E9410100-B434-446B-B5CC-36592FC4C724}");
        public static Guid GUID_KINETIC_SMART_POWERSERVICE = new Guid("{E9410200-B434-446B-B5CC-36592FC4C724}");
        public static Guid GUID_BKOOL_SERVICE = new Guid("{F03EEE01-4910-473C-BE46-960948C2f59C}");
        public static Guid GUID_JETBLACK_SERVICE = new Guid("{C4630001-003F-4CEC-8994-E489B04D857E}");

        //Elite Tranier Charasteritics
        public static Guid GUID_CHAR_ELITE_BRAKE = AddChar("347B0010-7635-408B-8918-8FF3949CE592");
        /// <summary>
        /// EliteBleController writes target power and simulation frames to the brake characteristic
        /// above and weights to this one. Merely seeing this characteristic on the device is what
        /// makes that controller start offering slope and control-mode commands.
        /// </summary>
        public static Guid GUID_CHAR_ELITE_SYSTEM_WEIGHT = AddChar("347B0018-7635-408B-8918-8FF3949CE592");
        public static Guid GUID_CHAR_ELITE_OUTOFRANGE = AddChar("347B0011-7635-408B-8918-8FF3949CE592");

        //Standard Bluetooth Characteristics
        public static Guid GUID_CHAR_KICKER = AddChar("a026e005-0a7d-4ab3-97fa-f1500f9feb8b");
        public static Guid GUID_CHAR_TALRODOR_CONTROLPOINT = AddChar("ca31a533-a858-4dc7-a650-fdeb6dad4c14");
        public static Guid GUID_CHAR_HRM = AddChar("00002a37-0000-0000-0000-000000000000");
        /// <summary>
        /// When EliteBleController receives data on this characteristic or on the power
        /// characteristic below, it first sets the circumference on the page reader registered for
        /// that characteristic. Only then does it hand the packet to its base class.
        /// </summary>
        public static Guid GUID_CHAR_COMBO = AddChar("00002a5B-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SENSOR_LOCATION = AddChar("00002A5D-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_TEMPERATURE = AddChar("00002A1C-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_POWER = AddChar("00002a63-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_POWERFEATURE = AddChar("00002a65-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_POWER_CONTROL_POINT = AddChar("00002a66-0000-0000-0000-000000000000");
        /// <summary>
        /// The lookup subscribes to this characteristic only when the device name equals
        /// multiremote, ignoring case; for any other device name it returns None.
        /// </summary>
        public static Guid GUID_CHAR_NORDIC_UART_RX = AddChar("6e400003-b5a3-f393-e0a9-e50e24dcca9e");
        public static Guid GUID_CHAR_TACX_FEC_READ = AddChar("6E40FEC2-B5A3-F393-E0A9-E50E24DCCA9E");
        /// <summary>
        /// Unlike its read counterpart, the write characteristic is not matched in the descriptor
        /// lookup, so it gets None and no subscription is requested for it.
        /// </summary>
        public static Guid GUID_CHAR_TACX_FEC_WRITE = AddChar("6E40FEC3-B5A3-F393-E0A9-E50E24DCCA9E");
        public static Guid GUID_CHAR_INDOOR_BIKE_DATA = AddChar("00002AD2-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_FITNESS_MACHINE_STATUS = AddChar("00002ADA-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_FITNESS_MACHINE_FEATURE = AddChar("00002ACC-0000-0000-0000-000000000000");
        /// <summary>
        /// The control point gets Indicate, the bike data and status characteristics get Notify,
        /// and the feature characteristic falls through to None.
        /// </summary>
        public static Guid GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT = AddChar("00002AD9-0000-0000-0000-000000000000");
        

        //SRM Trainer Charasteritics
        public static Guid GUID_CHAR_SRM_WORKMODE = AddChar("0000ff02-0000-0000-0000-000000000000");
        /// <summary>
        /// Of the SRM characteristics, motor position, gear and circumference are not matched in
        /// the descriptor lookup and so get None. Every other one listed here gets Notify.
        /// </summary>
        public static Guid GUID_CHAR_SRM_KEYEVENT = AddChar("0000ff03-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_MOTORPOS = AddChar("0000fff1-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_AUTOOFFSET = AddChar("0000ff42-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_OFFSET = AddChar("0000ff41-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_AUTOSLOPE = AddChar("0000ff44-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_GEAR = AddChar("0000ff46-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_POWER = AddChar("0000fff6-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_HRM = AddChar("0000fff7-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_CADENCE = AddChar("0000fff4-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SRM_CIRCUMFERENCE = AddChar("0000ffd6-0000-0000-0000-000000000000");        
        public static Guid GUID_CHAR_SRM_POWERMETERID = AddChar("0000ff31-0000-0000-0000-000000000000");

        //Kinetic Rock And Roll
        public static Guid GUID_CHAR_KINETIC_ConfigUuid = AddChar("E9410104-B434-446B-B5CC-36592FC4C724");
        /// <summary>
        /// Only the power characteristic of this group gets Notify; the config and control point
        /// characteristics fall through to None.
        /// </summary>
        public static Guid GUID_CHAR_KINETIC_ControlPointUuid = AddChar("E9410102-B434-446B-B5CC-36592FC4C724");
        public static Guid GUID_CHAR_KINETIC_PowerUuid = AddChar("E9410101-B434-446B-B5CC-36592FC4C724");

        //Kinetic Smart
        public static Guid GUID_CHAR_KINETIC_SMART_ConfigUuid = AddChar("E9410202-B434-446B-B5CC-36592FC4C724");
        /// <summary>
        /// In this group both config and power get Notify, and only the control point gets None.
        /// </summary>
        public static Guid GUID_CHAR_KINETIC_SMART_ControlPointUuid = AddChar("E9410203-B434-446B-B5CC-36592FC4C724");
        public static Guid GUID_CHAR_KINETIC_SMART_PowerUuid = AddChar("E9410201-B434-446B-B5CC-36592FC4C724");

        //Bkool
        public static Guid GUID_CHAR_BKOOL_COMMAND = AddChar("F03EE002-4910-473C-BE46-960948C2F59C");
        /// <summary>
        /// Status and magnitudes get Notify, while the command characteristic falls through to
        /// None.
        /// </summary>
        public static Guid GUID_CHAR_BKOOL_STATUS = AddChar("F03EE004-4910-473C-BE46-960948C2F59C");
        public static Guid GUID_CHAR_BKOOL_MAGNITUDES = AddChar("F03EE006-4910-473C-BE46-960948C2F59C");

        //JetBlack
        public static Guid GUID_CHAR_JETBLACK_FAST_CHANGE = AddChar("C4632B02-003F-4CEC-8994-E489B04D857E");
        /// <summary>
        /// Both characteristics of this group get Notify.
        /// </summary>
        public static Guid GUID_CHAR_JETBLACK_SLOW_CHANGE = AddChar("C4632B01-003F-4CEC-8994-E489B04D857E");

        //Battery Sevice
        public static Guid GUID_CHAR_PnP_ID = AddChar("00002a50-0000-0000-0000-000000000000");
        /// <summary>
        /// No characteristic in this group or the next is matched in the descriptor lookup, so each
        /// gets None. They are still members of ALL_CHARS.
        /// </summary>
        public static Guid GUID_CHAR_FIRMWARE_REVISION = AddChar("00002a26-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_HARDWARE_REVISION = AddChar("00002a27-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SOFTWARE_REVISION = AddChar("00002a28-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_BATERRY_STATUS = AddChar("00002a19-0000-0000-0000-000000000000");

        //DeviceInformation Service
        public static Guid GUID_CHAR_MANUFACTURER_NAME = AddChar("00002a29-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_MODEL_NUMBER = AddChar("00002a24-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_MODEL_SYSTEMID = AddChar("00002a23-0000-0000-0000-000000000000");
        public static Guid GUID_CHAR_SERIAL_NUMBER = AddChar("00002a25-0000-0000-0000-000000000000");

        //TalroDor ANT Boot Loader Service Charactiristics
        public static Guid GUID_CHAR_TALRODOR_BOOTLOADER = AddChar("B86A722C-D89E-44FB-B9D8-F4C5C7861A22");

        //Joule GPS+ Services and Characteristics
        public static Guid GUID_JouleGpsPlusService = new Guid("f0b986a2-6cac-4c99-9089-4b0a1df45002");
        public static Guid GUID_CHAR_JouleGPSRx = AddChar("f0b986a3-6cac-4c99-9089-4b0a1df45002");
        public static Guid GUID_CHAR_JouleGPSTx = AddChar("f0b986a4-6cac-4c99-9089-4b0a1df45002");
        public static Guid GUID_CHAR_JouleGPSHostname = AddChar("f0b986a5-6cac-4c99-9089-4b0a1df45002");
        public static Guid GUID_CHAR_JouleGPS_HRS = AddChar("f0b986a6-6cac-4c99-9089-4b0a1df45002");
        public static Guid GUID_CHAR_JouleGPS_CSC = AddChar("f0b986a7-6cac-4c99-9089-4b0a1df45002");
        public static Guid GUID_CHAR_JouleGPS_CPM = AddChar("f0b986a8-6cac-4c99-9089-4b0a1df45002");
        public static Guid GUID_CHAR_JouleGPSRemote = AddChar("f0b986a9-6cac-4c99-9089-4b0a1df45002");

        //Joule 1.0 Characteristics
        public static Guid GUID_CHAR_AdvancePedalData = AddChar("FF638A5C-3261-4113-A05F-0D260A9D3D45");
    
        //Nordic DFU Service Characteristics
        public static Guid GUID_NORDIC_DFU_Service = new Guid("00001530-1212-EFDE-1523-785FEABCD123");
        /// <summary>
        /// The control point gets NotifyOrIndicate; the packet and version characteristics get
        /// None.
        /// </summary>
        public static Guid GUID_CHAR_NORDIC_DFU_ControlPoint = AddChar("00001531-1212-EFDE-1523-785FEABCD123");
        public static Guid GUID_CHAR_NORDIC_DFU_Packet = AddChar("00001532-1212-EFDE-1523-785FEABCD123");
        public static Guid GUID_CHAR_NORDIC_DFU_Version = AddChar("00001534-1212-EFDE-1523-785FEABCD123");

        //Kettler 
        public static Guid GUID_KETTLER_Service = new Guid("638AF000-7BDE-3E25-FFC5-9DE9B2A0197A");
        /// <summary>
        /// Of this group only gear and buttons get Notify; session key, secured command, target
        /// power and speed get None.
        /// </summary>
        public static Guid GUID_CHAR_KETTLER_Session_Key = AddChar("638A1104-7BDE-3E25-FFC5-9DE9B2A0197A");
        public static Guid GUID_CHAR_KETTLER_Secured_Command = AddChar("638A1105-7BDE-3E25-FFC5-9DE9B2A0197A");
        public static Guid GUID_CHAR_KETTLER_Target_Power = AddChar("638A100E-7BDE-3E25-FFC5-9DE9B2A0197A");
        public static Guid GUID_CHAR_KETTLER_Gear = AddChar("638A100C-7BDE-3E25-FFC5-9DE9B2A0197A");
        public static Guid GUID_CHAR_KETTLER_Speed = AddChar("638A1004-7BDE-3E25-FFC5-9DE9B2A0197A");
        public static Guid GUID_CHAR_KETTLER_Buttons = AddChar("638A1010-7BDE-3E25-FFC5-9DE9B2A0197A");

        /// <summary>
        /// Parses the text with the Guid(string) constructor, records the result in ALL_CHARS and
        /// returns it. A malformed string throws FormatException. Because every call runs inside a
        /// static field initializer, that exception would surface as a TypeInitializationException
        /// on first use of BleApi. HashSet.Add ignores a duplicate value, so two fields with the
        /// same text yield equal Guids and share one set entry.
        /// </summary>
        private static Guid AddChar(string uuidString)
        {
            var id = new Guid(uuidString);
            ALL_CHARS.Add(id);
            return id;
        }

        /// <summary>
        /// Tests charUuid for equality against characteristic fields one after another and returns
        /// at the first match, so the order of the tests decides the result. deviceName is read
        /// only for the Nordic UART RX and bootloader characteristics, so it must be non-null when
        /// charUuid is one of those. For any other UUID it may be null.
        /// </summary>
        public static BleCharacteristicConfigurationDescriptorValue GetCharacteristicConfigurationDescriptorValue(Guid charUuid, string deviceName)
        {
            if (charUuid == GUID_CHAR_COMBO)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_HRM)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_KICKER)
            {
                return BleCharacteristicConfigurationDescriptorValue.Indicate;
            }

            if (charUuid == GUID_CHAR_POWER)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_BKOOL_MAGNITUDES)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_BKOOL_STATUS)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_AdvancePedalData)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_TALRODOR_CONTROLPOINT)
            {
                return BleCharacteristicConfigurationDescriptorValue.Indicate;
            }

            if (charUuid == GUID_CHAR_POWER_CONTROL_POINT)
            {
                return BleCharacteristicConfigurationDescriptorValue.Indicate;
            }

            // The && short-circuits, so deviceName is dereferenced only when the UUID matches. The
            // comparison is the whole name ignoring case, not a substring test.
            if (charUuid == GUID_CHAR_NORDIC_UART_RX && deviceName.Equals("multiremote", StringComparison.InvariantCultureIgnoreCase))
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_TEMPERATURE)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_CADENCE)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_HRM)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_POWER)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_KEYEVENT)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_WORKMODE)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_AUTOOFFSET)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_AUTOSLOPE)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_OFFSET)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_SRM_POWERMETERID)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_TACX_FEC_READ)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_TALRODOR_CONTROLPOINT)
            {
                return BleCharacteristicConfigurationDescriptorValue.NotifyOrIndicate;                
            }

            if (charUuid == GUID_CHAR_TALRODOR_BOOTLOADER)
            {
                // Lower-cases the name and searches for the substring. A name containing joule in
                // any casing or position gets NotifyOrIndicate, and every other name gets
                // Indicate.
                if (deviceName.ToLower().Contains("joule"))
                {
                    return BleCharacteristicConfigurationDescriptorValue.NotifyOrIndicate;
                }
                else
                {
                    return BleCharacteristicConfigurationDescriptorValue.Indicate;
                }
            }

            if (charUuid == GUID_CHAR_KINETIC_PowerUuid)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_KINETIC_SMART_PowerUuid)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_KINETIC_SMART_ConfigUuid)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_JouleGPSRx)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_JouleGPSTx)
            {
                return BleCharacteristicConfigurationDescriptorValue.Indicate;
            }

            if (charUuid == GUID_CHAR_NORDIC_DFU_ControlPoint)
            {
                return BleCharacteristicConfigurationDescriptorValue.NotifyOrIndicate;
            }

            if (charUuid == GUID_CHAR_KETTLER_Gear)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_KETTLER_Buttons)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_JETBLACK_FAST_CHANGE)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_JETBLACK_SLOW_CHANGE)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_INDOOR_BIKE_DATA)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }

            if (charUuid == GUID_CHAR_FITNESS_MACHINE_STATUS)
            {
                return BleCharacteristicConfigurationDescriptorValue.Notify;
            }           

            if (charUuid == GUID_CHAR_FITNESS_MACHINE_CONTROL_POINT)
            {
                return BleCharacteristicConfigurationDescriptorValue.Indicate;
            }

            // Any UUID not matched above gets None. That includes every service UUID, every
            // unlisted characteristic and any Guid defined outside this class.
            return BleCharacteristicConfigurationDescriptorValue.None;
        }
    }
}
