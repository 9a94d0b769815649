namespace alroVel.OnlineRace
{
    /// <summary>
    /// A rider registered to an online race, with his last race data.
    /// </summary>
    public class dravivioOnlineRider
    {
        public int UserId { get; set; }

        public string UserName { get; set; }

        public string UserAvatarURL { get; set; }

        public string UserCountryCode { get; set; }

        public int RaceNumber { get; set; }

        public dravivioOnlineRiderStatus Status { get; set; }

        /// <summary>Distance ridden in m.</summary>
        public double Distance { get; set; }

        /// <summary>Time ridden (at the finish, the race time) in s.</summary>
        public double RideTime { get; set; }

        /// <summary>m/s</summary>
        public int Speed { get; set; }

        public int Power { get; set; }

        public int Cadence { get; set; }

        public int HeartRate { get; set; }

        public bool IsFinished()
        {
            return Status == dravivioOnlineRiderStatus.Finished || Status == dravivioOnlineRiderStatus.DNF || Status == dravivioOnlineRiderStatus.DNS;
        }

        /// <summary>
        /// Takes the race data of the rider from the server.
        /// </summary>
        public void Update(dravivioOnlineRider downloaded)
        {
            UserName = downloaded.UserName;
            UserAvatarURL = downloaded.UserAvatarURL;
            UserCountryCode = downloaded.UserCountryCode;
            RaceNumber = downloaded.RaceNumber;
            Status = downloaded.Status;
            Distance = downloaded.Distance;
            RideTime = downloaded.RideTime;
            Speed = downloaded.Speed;
            Power = downloaded.Power;
            Cadence = downloaded.Cadence;
            HeartRate = downloaded.HeartRate;
        }
    }
}
