namespace alroVel.Workout
{
    /// <summary>
    /// Integer value corresponds the type of the workout to facilitate the quick sort and search.
    /// It is important that for backward compatiable, new value can be add at the end of enum value.
    /// DONOT CHANGE retired value in the list.
    /// </summary>
    public enum dravivioWorkoutType
    {
        All = -1,
        Power = 000, //W
        PowerWeight = 001, //W per Kg
        FTP = 002, //Percentage at FTP watt
        /// <summary>
        /// Workout by course's gradient
        /// </summary>
        Slope = 003 //% gradient of course
    }
}
