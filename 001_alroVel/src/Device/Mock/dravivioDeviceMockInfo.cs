/*
 * Holds the mock's settings: the connection interface it reports, fixed at construction, and a
 * serializable Power value that the mock reads each tick as both its output target and its
 * connection switch.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace alroVel.Device.Mock
{
    public class dravivioDeviceMockInfo : dravivioDeviceInfo
    {
        public dravivioDeviceMockInfo() : base()
        {
            // Captures the base class's own interface value, so the override below returns it
            // unchanged.
            this._connectionInterface = base.ConnectionInterface;
        }
        public dravivioDeviceMockInfo(dravivioDeviceConnectionInterface connectionInterface) : base()
        {
            this._connectionInterface = connectionInterface;
        }
        dravivioDeviceConnectionInterface _connectionInterface;
        public override dravivioDeviceConnectionInterface ConnectionInterface => this._connectionInterface;
        /// <summary>
        /// Power >= 0 -> device is connected
        /// </summary>
        private int _power = 150;
        /// <summary>
        /// XmlSerializer omits Power when it equals the DefaultValue of 150.
        /// </summary>
        [XmlElement]
        [DefaultValue(150)]
        public int Power
        {
            get => this._power;
            set => this._power = value;
        }

        public override string ToString()
        {
            return "MOCK test device";
        }
    }
}
