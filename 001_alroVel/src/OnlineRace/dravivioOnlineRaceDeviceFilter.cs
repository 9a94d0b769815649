using System;

namespace alroVel.OnlineRace
{
    /// <summary>
    /// As flags, All and Off are both zero and Smart sets bit one.
    /// </summary>
    [Flags]
    public enum dravivioOnlineRaceDeviceFilter
    { 
        All=0,
        Smart = 1,
        Off = All
    }
}
