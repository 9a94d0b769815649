/*
 * Holds the zones of one kind, heart rate or power. The Zones list instance is fixed and only its
 * contents change.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using alroVel.Synchronization;

namespace alroVel.User
{
    public class dravivioUserZonesSettings
    {
        public enum dravivioUserZonesSettingsType { HeartRate, Power };
        public System.Collections.Generic.List<dravivioUserZone> Zones { get; } = new System.Collections.Generic.List<dravivioUserZone>();

        /// <summary>
        /// Leaves Type at HeartRate, the enum's default value.
        /// </summary>
        public dravivioUserZonesSettings()
        {
        }

        public dravivioUserZonesSettings(dravivioUserZonesSettingsType type)
        {
            this.Type = type;
        }

        public dravivioUserZonesSettingsType Type { get; set; }

        /// <summary>
        /// Replaces the contents in place, so holders of the Zones reference see the new zones in
        /// the order given.
        /// </summary>
        public void UpdateZones(IList<dravivioUserZone> downloadedZones)
        {
            Zones.Clear();
            Zones.AddRange(downloadedZones);
        }

        public override string ToString()
        {
            return string.Format("zones - {0}", this.Type.ToString());
        }
    }
}
