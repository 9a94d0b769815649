/*
 * Device-information item for the plug-and-play ID. It keeps the seven-byte reply and decodes
 * vendor, product and version as little-endian 16-bit values from bytes 1-2, 3-4 and 5-6. When the
 * vendor matches the constant below, the product number is mapped onto BrinedexProductType. Byte 0
 * is not read.
 */
using alroVel.Device.Command;

namespace alroVel.Device.Controller.DeviceInformation
{
    public class dravivioDevInfoItemPnP : dravivioDeviceInformationItem
    {
        public enum BrinedexProductType
        {
            Unknown     = 0x00,
            PowerTapHub = 0x0B,
            PowerBeam   = 0x0E,
            IndoorCycle = 0x0F,
            PowerTapDualHub = 0x10,
            PowerTapChainRing = 0x11,
            PowerTapPedal = 0x12,
            JouleGpsPlus = 0x13,
            HammerAndMagnus = 0x14,
            DualModeSpeedCad = 0x15,
            PowerCalDuo = 0x16
        }

        private const ushort VID_Brinedex = 0x22BB;

        public bool IsBrinedex
        {
            get
            {
                return VendorID == VID_Brinedex;
            }
        }

        public BrinedexProductType BrinedexProduct
        {
            get
            {
                // A product number not listed in the enum still casts to an unnamed enum value
                // rather than to Unknown.
                return IsBrinedex ? (BrinedexProductType)ProductID : BrinedexProductType.Unknown;
            }
        }

        public ushort VendorID 
        {
            get
            {
                if(data == null || data.Length != 7)
                {
                    return 0;
                }

                // Low byte first: bytes 0xBB then 0x22 give 0x22BB.
                return (ushort)((data[2] << 8) + data[1]);
            }
        }


        public ushort ProductID
        {
            get
            {
                if (data == null || data.Length != 7)
                {
                    return 0;
                }

                return (ushort)((data[4] << 8) + data[3]);
            }
        }

        public ushort ProductVersion
        {
            get
            {
                if (data == null || data.Length != 7)
                {
                    return 0;
                }

                return (ushort)((data[6] << 8) + data[5]);
            }
        }

        private byte[] data;

        protected override void ResultProcessing(dravivioDeviceCommandResult result)
        {
            if (result == null || !result.Success)
            {
                return;
            }

            if(result.ReturnedValue == null)
            {
                return;
            }

            // A value that is not a byte array becomes null; a wrong-length array is kept, and the
            // getters then return 0.
            data = result.ReturnedValue as byte[];

            if (data == null || data.Length != 7)
            {
                return;
            }

            // Only a seven-byte reply sets the empty display array that makes Accessible true.
            displayItems = new dravivioDeviceInformationDisplayItem[0];
        }


        public dravivioDevInfoItemPnP() : base(dravivioDeviceInformationType.PnP_ID)
        {

        }
    }
}
