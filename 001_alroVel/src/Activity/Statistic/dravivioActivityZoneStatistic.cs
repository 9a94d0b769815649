/*
 * Tallies samples per zone for a user's power or heart-rate zone profile. Each zone's threshold is
 * copied at construction, and each Refresh adds the new samples to the tallies.
 */
using alroVel.User;
using System;
using System.Linq;

namespace alroVel.Activity.Statistic
{
    public class dravivioActivityZoneStatistic : dravivioActivityStatisticItem
    {
        private dravivioUserZonesSettings.dravivioUserZonesSettingsType type;

        private int[] zoneDefs;
        private int[] zoneTimes;

        public dravivioActivityZoneStatistic() {}

        public int[] TimeInZones { get { return zoneTimes; } set { zoneTimes = value; } }
        
        public dravivioActivityZoneStatistic(dravivioUserZonesSettings.dravivioUserZonesSettingsType type, int count)
        {
            this.type = type;

            this.zoneDefs = new int[count];
            this.zoneTimes = new int[count];
        }

        public dravivioActivityZoneStatistic(dravivioUserZonesSettings zonesProfile) : this(zonesProfile.Type, zonesProfile.Zones.Count)
        {
            for(int i = 0; i < zoneDefs.Length; i++)
            {
                zoneDefs[i] = zonesProfile.Zones[i].ThresholdValue;
            }
        }

        public override void Refresh(float[] newData, bool final)
        {
            if (zoneDefs.Length == 0)
                return;       //nechceme to computevat kdyz nemam parametry pro zony

            //one by one because I don't like LINQ. Ain't kiddin'
            for (int i = 0; i < newData.Length; i++ )
            {
                int j = 0;
                // Each sample goes to the first zone whose threshold is not below it, and the last
                // zone takes everything higher. With thresholds 100, 150 and 200, a value of 100
                // goes to zone 0, 120 to zone 1 and 250 to zone 2. An empty profile skips
                // counting.
                while (j < zoneDefs.Length - 1 && zoneDefs[j] < newData[i])
                     j++;

                zoneTimes[j]++;
            }
        }
    }
}
