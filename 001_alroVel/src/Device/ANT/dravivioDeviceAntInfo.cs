/*
 * ANT-specific device info: it reports the ANT interface and builds display and statistics IDs
 * from its ID, which must be a dravivioDeviceAntID or the casts throw.
 */
using System;
using System.Xml.Serialization;

namespace alroVel.Device.ANT
{
    public class dravivioDeviceAntInfo : dravivioDeviceInfo
    {

        public dravivioDeviceAntInfo()
        {
        }


        [XmlIgnore]
        public override dravivioDeviceConnectionInterface ConnectionInterface
        {
            get { return dravivioDeviceConnectionInterface.ANT; }
        }

        public override string ToString()
        {
            return "ID:" + ((dravivioDeviceAntID)id).DeviceID;
        }

        public override string GetActivityStatisticID()
        {
            var antId = (dravivioDeviceAntID)id;
            unchecked
            {
                // Packs the low 16 bits of DeviceID high byte first, then the low bytes of TypeID
                // and TransmissionID, as hex pairs. Example: DeviceID 0x1234, TypeID 11 and
                // TransmissionID 5 give "12-34-0B-05"; higher DeviceID bits are dropped.
                return BitConverter.ToString(new byte[] {  (byte)((antId.DeviceID & 0xff00) >> 8), (byte)(antId.DeviceID & 0xff), (byte)antId.TypeID, (byte)antId.TransmissionID });
            }
        }


    }
}
