namespace alroVel.Route.OldModel
{
    public delegate void TrackEvent(Track t);
    public delegate void TrackNetInfoAction(TrackNetInfo t);
    public enum TrackMode
    {
        /// <summary>
        /// Plain mode is to use a plain table to calculate the slope.
        /// </summary>
        PLAIN,
        /// <summary>
        /// GE mode is to use google earth to calculate the slope.
        /// </summary>
        GE
    }

    /// <summary>
    /// Difficulty rises from RELAX at 1 to EXTREME at 7. Zero means not specified and is the
    /// default.
    /// </summary>
    public enum TrackDifficulty
    {
        NOT_SPECIFIED = 0,
        RELAX=1,
        VERY_EASY=2,
        EASY=3,
        INTERMEDIATE=4,
        DIFFICULT=5,
        VERY_DIFFICULT=6,
        EXTREME=7
    }

    /// <summary>
    /// Values are explicit. Zero means not specified and is the default, and OTHER is the highest
    /// at 7.
    /// </summary>
    public enum TrackAction
    {
        NOT_SPECIFIED=0,
        CYCLO_ROAD = 1,
        CYCLO_MTB = 2,
        WALK_MOUNTAIN = 3,
        RUN = 4,
        SKI = 5,
        INLINE = 6,
        OTHER = 7
    }
}
