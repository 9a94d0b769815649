// Same values as the desktop's activity type.
public enum ActivityType
{
    /// <summary>
    /// These numbers are written into saved activities, so keep them fixed.
    /// </summary>
    Normal = 0,
    Warmup = 1,
    Cooldown = 2
}

// Same values as the desktop's training type, written as activitysourcetype.
public enum TrainingType
{
    FreeRide = 0,
    Route = 1
}
