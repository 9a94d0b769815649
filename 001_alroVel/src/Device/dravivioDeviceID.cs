using System.Xml.Serialization;

namespace alroVel.Device
{
    /// <summary>
    /// Identifier of a device, unique within its connection interface.
    /// </summary>
    [XmlInclude(typeof(ANT.dravivioDeviceAntID))]
    [XmlInclude(typeof(BlueGiga.dravivioDeviceBlueGigaID))]
    public class dravivioDeviceID
    {
        protected string sDevID;

        public dravivioDeviceID()
        {
        }

        public dravivioDeviceID(string id)
        {
            sDevID = id;
        }

        [XmlElement]
        public virtual string IDValue
        {
            get { return sDevID; }
            set { sDevID = value; }
        }

        /// <summary>
        /// True if this id is, or includes (a device made of two), the given single id.
        /// </summary>
        public virtual bool ContainsID(dravivioDeviceID singleID)
        {
            return singleID != null && IDValue == singleID.IDValue;
        }

        public bool IsEquivalentTo(dravivioDeviceID other)
        {
            return other != null && (ContainsID(other) || other.ContainsID(this));
        }

        public override string ToString()
        {
            return IDValue;
        }
    }
}
