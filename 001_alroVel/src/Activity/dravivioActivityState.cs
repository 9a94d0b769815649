namespace alroVel.Activity
{
    /// <summary>
    /// Where an activity is in its life: recorded, finished, imported to the server.
    /// </summary>
    public enum dravivioActivityState
    {
        /// <summary>
        /// NotLoaded is the zero value, so a default state reads as this.
        /// </summary>
        NotLoaded,
        Started,
        Active,
        Finished,
        Import,
        Importing,
        Imported,
        Error
    }
}
