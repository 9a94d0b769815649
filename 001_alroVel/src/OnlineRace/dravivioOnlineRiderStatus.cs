namespace alroVel.OnlineRace
{
    /// <summary>
    /// Rider-specific status during the online race
    /// </summary>
    public enum dravivioOnlineRiderStatus
    {
        /// <summary>
        /// Pre-registered
        /// </summary>
        Registered,
        /// <summary>
        /// Waiting in the platform for the event to start
        /// </summary>
        Waiting,
        /// <summary>
        /// Riding on the route
        /// </summary>
        Running,
        /// <summary>
        /// Arrived or time is out
        /// </summary>
        Finished,
        /// <summary>
        /// Did not finish
        /// </summary>
        DNF,
        /// <summary>
        /// Did not start
        /// </summary>
        DNS

    }
}
