namespace alroVel.Device.IP
{
    /// <summary>
    /// Cyclus2 is the only member, so its value and this enum's default are both zero.
    /// </summary>
    public enum dravivioDeviceIPType
    {
        //1.0
        //Cyclus2 support up to 300W
        Cyclus2,
    }
}
