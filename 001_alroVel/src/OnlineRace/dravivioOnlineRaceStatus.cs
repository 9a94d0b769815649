namespace alroVel.OnlineRace
{
    /// <summary>
    /// Online race status defines
    /// </summary>
    public enum dravivioOnlineRaceStatus
    {
        /// <summary>
        /// Registered but  not started, default at beginning
        /// </summary>
        Planned,
        /// <summary>
        /// Entering the platform
        /// </summary>
        Entering,
        /// <summary>
        /// Riding on the route on screen
        /// </summary>
        Running,
        /// <summary>
        /// Get the destination or time finished
        /// </summary>
        Finished,

        /// <summary>
        /// Scheduled is an alias of Planned. Both are zero, so a fresh status reads as either name.
        /// </summary>
        Scheduled = Planned
    }
}
