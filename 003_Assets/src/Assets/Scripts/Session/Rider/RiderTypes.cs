using System.Collections.Generic;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

// Same values as the desktop's user gender; M is the short name of Male.
public enum Sex
{
    Male = 0,
    Female = 1,
    M = Male
}

public interface IRider
{
}

public interface IRouteRider
{
    int ID { get; }
    int UserID { get; }
    string Name { get; }
    string AvatarURL { get; }
    Color Color { get; }
    float FTP { get; }
    float Speed { get; }
    Sex Sex { get; }
    Training Training { get; }
    Route Route { get; }
    float RouteDistance { get; set; }
    float Climb { get; }
    bool IsAtFinish { get; }

    void Initialize(Training training, Route route);
    void BackToStart();
    double GetCurrentValue(SampleType sampleType, out bool valid);
}

public interface IFreeRideRider
{
    float PowerResistance { get; set; }
}

public abstract class ObjectWithLog
{
    protected readonly NLogger logger;

    protected ObjectWithLog()
    {
        logger = SydenorLogger.GetLogger(this);
    }
}

public static class IdGenerator
{
    // the lowest id from start on that is not used yet
    public static int GenerateId(List<int> used, int start)
    {
        int id = start;
        while (used.Contains(id))
            id++;
        return id;
    }
}
