/*
 * Plain data carried to the AR side when a rider is added: identity, body and bike values, power
 * and heart-rate zones, activity file paths, gear state and a starting distance. Zones hold two
 * parallel arrays, limits and colors, with one entry per zone.
 */
namespace EvriNia.AR.Shared.Data
{
    public class AddRiderData
    {
        public int ID;

        public string name;
        public string country;
        public string avatarUrl;
        public double weight;
        public int sex;

        public double bikeWeight;
        public double ftp;

        public Zones powerZones;
        public Zones heartRateZones;

        public string warmupFilePath;
        public string cooldownFilePath;
        public string mainTrainingFilePath;
        public int bikeGearCount;
        public int bikeGear;

        public double initialDistance;
    }

    public class Zones
    {
        public class Color
        {
            /// <summary>
            /// Channels run from 0 to 1, as filled by RiderDataFactory.
            /// </summary>
            public float r, g, b, a;
        }

        public double[] limits;
        public Color[] colors;
    }
}
