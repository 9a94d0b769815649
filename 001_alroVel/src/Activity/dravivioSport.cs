namespace alroVel.Activity
{
    /// <summary>
    /// Sport of an activity; the values are the server's sport ids.
    /// </summary>
    public enum dravivioSport
    {
        Unknown = 0,
        /// <summary>
        /// These numbers must match the server's sport ids; do not renumber them.
        /// </summary>
        Cycling = 8
    }
}
