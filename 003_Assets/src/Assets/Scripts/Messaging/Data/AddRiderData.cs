/*
 * Serializable payloads that Unity's JsonUtility fills from the app's add_rider, add_virtual_rider
 * and update_rider messages. Field names must match the JSON keys exactly. A key missing from the
 * JSON leaves the field at its initial value.
 */
using System;

namespace Assets.Scripts.Messaging.Data
{
    [Serializable]
    public class AddRiderData
    {
        public int ID;

        public string name;
        public string country;
        public string avatarUrl;
        public double weight;
        /// <summary>
        /// Stays Rider.DefaultAge when the JSON carries no age.
        /// </summary>
        public double age = Rider.DefaultAge;
        /// <summary>
        /// Holds the int value of the Sex enum.
        /// </summary>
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
    }

    [Serializable]
    public class AddVirtualRiderData
    {
        public int ID;

        public string name;
        public string country;
        public string avatarUrl;

        public int sex;

        public double ftp;

        /// <summary>
        /// One series of values per sample type.
        /// </summary>
        public VirtualRiderSamples[] samples;
    }

    [Serializable]
    public class VirtualRiderSamples
    {
        public SampleType type;

        public float[] data;
    }

    [Serializable]
    public class UpdateRiderData
    {
        public int ID;

        /// <summary>
        /// Matched to riders by user id in every training controller.
        /// </summary>
        public Sample[] samples;
    }
}
