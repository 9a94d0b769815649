/*
 * Three-part ANT device identity of device, type and transmission numbers, persisted to XML only
 * through the IDValue string "dev-type-tx". The numeric properties are write-once while still
 * zero, and each write rebuilds that string.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device.ANT
{
    public class dravivioDeviceAntID : dravivioDeviceID
    {
        public static bool IsMultiRemote(dravivioDeviceID deviceId)
        {
            // IDs of other kinds give false; an ANT ID gives true only when TypeID is 0x10.
            dravivioDeviceAntID antId = deviceId as dravivioDeviceAntID;

            if (antId == null)
                return false;

            return antId.TypeID == 0x10;
        }
        
        protected int devID = 0;

        [XmlIgnore]
        public int DeviceID
        {
            get { return devID; }
            set
            {
                // A part can be set while it is still 0, so assigning 0 leaves it writable.
                // Example: DeviceID 1234, TypeID 11 and TransmissionID 5 produce "1234-11-5".
                if (devID != 0)
                    throw new InvalidOperationException("cannot update device ID !");

                devID = value;
                SetIDString();
            }
        }

        protected int typeID = 0;

        [XmlIgnore]
        public int TypeID
        {
            get { return typeID; }
            set
            {
                if (typeID != 0)
                    throw new InvalidOperationException("cannot update device ID !");

                typeID = value;
                SetIDString();
            }
        }

        protected int txID = 0;

        [XmlIgnore]
        public int TransmissionID
        {
            get { return txID; }
            set
            {
                if (txID != 0)
                    throw new InvalidOperationException("cannot update device ID !");

                txID = value;
                SetIDString();
            }
        }


        public dravivioDeviceAntID()
        {
        }

        [XmlElement]
        public override String IDValue
        {
            get
            {
                return sDevID;
            }
            set
            {
                // Null text, text without a dash and text that does not split into exactly three
                // parts are ignored and leave the ID unchanged. "-5-1-2" splits into four parts
                // and is ignored.
                if (value == null)
                    return;

                if (!value.Contains('-'))
                    return;

                var parts = value.Split('-');

                if(parts.Length != 3)
                    return;

                sDevID = value;                                              

                // Fields are set directly, bypassing the write-once checks; int.Parse throws on a
                // part that is not a number.
                devID = int.Parse(parts[0]);
                typeID = int.Parse(parts[1]);
                txID = int.Parse(parts[2]);
            }

        }

        protected virtual void SetIDString()
        {
            sDevID = string.Format("{0}-{1}-{2}", devID, typeID, txID);       
        }

        public override string ToString()
        {
            return string.Format("Dev:{0} Type:{1} TX:{2}",devID,typeID,txID);
        }

    }
}
