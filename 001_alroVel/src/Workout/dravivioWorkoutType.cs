namespace alroVel.Workout
{
    /// <summary>
    /// Integer value corresponds the type of the workout to facilitate the quick sort and search.
    /// It is important that for backward compatiable, new value can be add at the end of enum value.
    /// DONOT CHANGE retired value in the list.
    /// </summary>
    public enum dravivioWorkoutType
    {
        /// <summary>
        /// All, Any and Unknown share -1. Leading zeros such as 000 are plain decimal in C#, not
        /// octal.
        /// </summary>
        All = -1,
        Any = All,
        Unknown = All,
        Power = 000, //W
        PowerWeight = 001, //W per Kg
        /// <summary>
        /// This alias shares its value with PowerWeight, so a switch can name only one of the two.
        /// </summary>
        PowerKg = PowerWeight,
        FTP = 002, //Percentage at FTP watt
        FTP_in_Watts = FTP,
        /// <summary>
        /// Workout by course's gradient
        /// </summary>
        Slope = 003, //% gradient of course
        /// <summary>
        /// Free ride, power in W
        /// </summary>
        Free = 004,
        /// <summary>
        /// Ramp test, power in W
        /// </summary>
        Ramp = 005
    }
}
