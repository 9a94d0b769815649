/*
 * Adds the real front and rear counts and crank length that CheckSettings copies into the real
 * settings.
 */
namespace alroVel.Device.IP.Cyclus2
{
    public class dravivioDeviceInfoCyclus2 : dravivioDeviceIPInfo
    {
        public int RealFrontCount { get; set; }
        public int RealRearCount { get; set; }
        public double Crank { get; set; }
    }
}
