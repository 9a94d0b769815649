/*
 * Holds what is known of one device (its id, the trainer type it stands for, the attributes it
 * supports, whether it is a remote control and a name the user gave it) as a record for XML
 * serialization. The XmlInclude list lets the serializer write and read the derived info kinds
 * through this base type. The display name and the statistic id are taken from the user's name or
 * the id, and subclasses override the virtual members to give their own connection interface and
 * values.
 */
using alroVel.Collections;
using alroVel.Device.Trainer;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace alroVel.Device
{
    /// <summary>
    /// What is known of a device before and after it is created; kept in the bike's device configuration.
    /// </summary>
    [XmlInclude(typeof(Mock.dravivioDeviceMockInfo))]
    [XmlInclude(typeof(WinBle.WinBleDeviceInfo))]
    [XmlInclude(typeof(ANT.dravivioDeviceAntInfo))]
    [XmlInclude(typeof(BlueGiga.dravivioDeviceInfoBlueGiga))]
    [XmlInclude(typeof(COM.KETTLER.dravivioDeviceComInfoKettler))]
    [XmlInclude(typeof(IP.Cyclus2.dravivioDeviceInfoCyclus2))]
    public class dravivioDeviceInfo
    {
        public delegate void dravivioDeviceInfoAction(dravivioDeviceInfo info);

        protected dravivioDeviceID id;
        protected dravivioTrainerType representedTrainerInfo;
        /// <summary>
        /// Created once and never replaced; the property exposes only a getter, so callers change
        /// its content, not the instance.
        /// </summary>
        private readonly dravivioCollectionNotificator<dravivioAttribute> supportedAttributes = new dravivioCollectionNotificator<dravivioAttribute>();

        public dravivioDeviceInfo()
        {
        }

        public dravivioDeviceID DeviceID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// The trainer type when the device is the trainer (controls the resistance), else null.
        /// </summary>
        public dravivioTrainerType RepresentedTrainerInfo
        {
            get { return representedTrainerInfo; }
            set { representedTrainerInfo = value; }
        }

        [XmlArrayItem("Attribute")]
        public dravivioCollectionNotificator<dravivioAttribute> SupportedAttributes
        {
            get { return supportedAttributes; }
        }

        public bool IsRemoteControl { get; set; }

        public string UserDefinedName { get; set; }

        [XmlIgnore]
        public bool IsTrainer
        {
            // Derived from whether a trainer type is set, so it is not serialized on its own.
            get { return representedTrainerInfo != null; }
        }

        [XmlIgnore]
        public virtual string Name
        {
            // Example: with UserDefinedName null or "", the name falls back to ToString, which
            // gives the id value, or the type name when there is no id.
            get { return string.IsNullOrEmpty(UserDefinedName) ? ToString() : UserDefinedName; }
        }

        [XmlIgnore]
        public virtual dravivioDeviceConnectionInterface ConnectionInterface
        {
            // The base kind reports Unspecified; each derived info kind that knows its interface
            // overrides this.
            get { return dravivioDeviceConnectionInterface.Unspecified; }
        }

        public void AddSupportedAttribute(dravivioAttribute attribute)
        {
            // AddIfNotContains keeps duplicates out: adding the same attribute twice leaves one
            // entry.
            supportedAttributes.AddIfNotContains(attribute);
        }

        public void AddSupportedAttributes(params dravivioAttribute[] attributes)
        {
            foreach (var attribute in attributes)
            {
                AddSupportedAttribute(attribute);
            }
        }

        /// <summary>
        /// Id of the device in the activity's statistics.
        /// </summary>
        public virtual string GetActivityStatisticID()
        {
            // With no id set, this returns null rather than throwing.
            return id?.IDValue;
        }

        public virtual string GetActivityStatisticProtocol()
        {
            return ConnectionInterface.ToString();
        }

        public override string ToString()
        {
            // Without an id the type name is used, so ToString never returns null from this base
            // implementation.
            return id?.IDValue ?? GetType().Name;
        }
    }
}
