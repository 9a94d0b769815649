/*
 * Holds what is needed to reach an IP device. The address is stored as the ID value of the device
 * ID, which is created on the first set, and DeviceType lets the manager pick the device class.
 */
using System;
using System.Net;
using System.Xml.Serialization;

using alroVel.Device.Trainer;


namespace alroVel.Device.IP
{
    public class dravivioDeviceIPInfo : dravivioDeviceInfo
    {
        public dravivioDeviceIPType DeviceType
        {
            get;
            set;
        }

        /// <summary>
        /// Kept out of XML as its own element because the value lives in DeviceID.
        /// </summary>
        [XmlIgnore]
        public string IPAddress
        {
            get
            {
                if (DeviceID == null)
                    return null;
                return DeviceID.IDValue;
            }
            set
            {
                if (DeviceID == null)
                    DeviceID = new dravivioDeviceID() { IDValue = value };
                else
                    DeviceID.IDValue = value;
            }
        }

        public override dravivioDeviceConnectionInterface ConnectionInterface
        {
            get
            {
                return dravivioDeviceConnectionInterface.IP;
            }
        }

        public override string ToString()
        {

            string desc = this.representedTrainerInfo?.GetFullName(true) ?? "device";

            return String.Format("{0} on [{1}]", desc, IPAddress);
        }
    }
}
