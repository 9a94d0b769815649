using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using alroVel.Device.BLE;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// A Bluetooth LE device the Bluegiga dongle found: its advertised name and services.
    /// </summary>
    public class dravivioDeviceInfoBlueGiga : dravivioDeviceInfo, dravivioIBLEInfo
    {
        public string DeviceName { get; set; }

        [XmlArray]
        public List<Guid> Services { get; set; }

        /// <summary>
        /// The interface gets the same list instance, exposed only as a sequence.
        /// </summary>
        IEnumerable<Guid> dravivioIBLEInfo.Services => Services;

        /// <summary>
        /// This is computed and has no setter, so it is kept out of XML. Only the name and services
        /// round-trip.
        /// </summary>
        [XmlIgnore]
        public override dravivioDeviceConnectionInterface ConnectionInterface => dravivioDeviceConnectionInterface.WinBLE;

        public override string ToString()
        {
            // Returns null when DeviceName was never set.
            return DeviceName;
        }
    }
}
