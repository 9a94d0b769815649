using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device
{
    /// <summary>
    /// The user's trainer and devices, stored with the bike and restored when the main manager starts.
    /// </summary>
    public class dravivioDeviceMainManagerConfiguration
    {
        public dravivioDeviceMainManagerConfiguration()
        {
        }

        public dravivioDeviceTrainer Trainer { get; set; }

        [XmlArrayItem("Device")]
        public List<dravivioDeviceInfo> Devices { get; set; } = new List<dravivioDeviceInfo>();

        public bool UseBlueGiga { get; set; }

        public void Update(dravivioDeviceMainManager manager)
        {
            Trainer = manager.Trainer;
            Devices = manager.Devices.Select(d => d.DeviceInfo).ToList();
            UseBlueGiga = manager.SwitchUseBlueGiga;
        }
    }
}
