using System;

namespace alroVel.Training
{
    /// <summary>
    /// Different traning will have various user experience.
    /// Enum values used to represent their UI type
    /// for backward compatiability, never change the current value for exists item, the group of mode 
    /// for free ride is 0
    /// route is 1
    /// workout is 2
    /// test is 3
    /// 
    /// </summary>
    public enum dravivioTrainingType
    {
        /// <summary>
        /// Unspecify
        /// </summary>
        Unspecify = -1,
        FreeRide = 0,
        Route = 1,
        Workout = 2,
        FTPTest = 3,
        OnlineRace = 4,
        Outdoor = 5,
        OtherRide = 6,
        RallyRide = 7,
        Zwift = 8,
        GarminWorkout = 9,

        /// <summary>
        /// These names are aliases sharing numbers with the members above; Any and All are both -1.
        /// ToString on such a value may return any name with that number, and a switch cannot list
        /// two of them.
        /// </summary>
        Any = Unspecify,
        All = Unspecify,
        ProfileTraining = Route,
        VirtualRoute = Route,
        Virtual = Route,
        VideoTraining = Workout,
        FTP = FTPTest,
        Race = OnlineRace,
        Manual = Outdoor
    }

    public delegate void dravivioTrainingAction(dravivioTraining training);
}
