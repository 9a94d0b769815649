/*
 * Serializable payload for a recorded virtual rider: identity, FTP, and one sample block per
 * recorded attribute, each tagged with its attribute and holding float values.
 */
using System;

using alroVel;

namespace EvriNia.AR.Shared.Data
{
    [Serializable]
    public class AddVirtualRiderData
    {
        public int ID;

        public string name;
        public string country;
        public string avatarUrl;

        public int sex;

        public double ftp;

        public VirtualRiderSamples[] samples;
    }

    [Serializable]
    public class VirtualRiderSamples
    {
        public dravivioAttribute type;

        public float[] data;
    }
}
