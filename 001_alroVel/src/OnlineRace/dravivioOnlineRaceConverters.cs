using System;

namespace alroVel.OnlineRace
{
    /// <summary>
    /// A rider's race status as the server writes it ("registered", "waiting", "running", "finished", "dnf", "dns").
    /// </summary>
    public static class dravivioOnlineRiderStatusConverter
    {
        public static string ToJsonString(dravivioOnlineRiderStatus status)
        {
            return status.ToString().ToLowerInvariant();
        }

        public static dravivioOnlineRiderStatus FromJsonString(string status)
        {
            return Enum.TryParse(status, true, out dravivioOnlineRiderStatus value) ? value : dravivioOnlineRiderStatus.Registered;
        }
    }

    /// <summary>
    /// A race's status as the server writes it ("planned", "entering", "running", "finished").
    /// </summary>
    public static class dravivioOnlineRaceStatusConverter
    {
        public static dravivioOnlineRaceStatus FromJsonString(string status)
        {
            return Enum.TryParse(status, true, out dravivioOnlineRaceStatus value) ? value : dravivioOnlineRaceStatus.Planned;
        }
    }
}
