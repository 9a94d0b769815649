/*
 * Replays recorded activity samples as a rider on a route. Values are looked up at the training's
 * running time minus timeOffset. Update copies the speed and distance samples into the rider's
 * state and reads the climb from the route. Initialize must be called before Update, since both
 * Route and Training are needed.
 */
using Assets.Scripts;
using Assets.Scripts.Messaging.Data;
using MapboxTerrain.SimpleMaps;
using MPCommon.Messages;
using System.Collections.Generic;

public class VirtualRider : Rider, IRouteRider
{
    private double timeOffset;
    protected Dictionary<SampleType, ActivitySamples> allSamples = new Dictionary<SampleType, ActivitySamples>();

    public VirtualRider(int ID) : base(ID)
    {
    }

    /// <summary>
    /// Builds one ActivitySamples per sample type. A repeated type throws ArgumentException from
    /// Dictionary.Add.
    /// </summary>
    public VirtualRider(AddVirtualRiderData data) : base(data.ID)
    {
        Name = data.name;
        Country = data.country;
        AvatarURL = data.avatarUrl;
        FTP = (float)data.ftp;
        Sex = (Sex)data.sex;

        foreach (var item in data.samples)
        {
            ActivitySamples samples = new ActivitySamples();
            foreach (var value in item.data)
            {
                samples.Add(value);
            }
            allSamples.Add(item.type, samples);
        }
    }

    public void Initialize(Training training, Route route)
    {
        base.Initialize(training);

        Route = route;

        RouteDistance = 0;
        Climb = 0;

        timeOffset = 0;
    }

    /// <summary>
    /// Moving the offset to the current running time restarts the replay from sample time 0.
    /// </summary>
    public void BackToStart()
    {
        Speed = 0;
        timeOffset = Training.RunningTime;
    }

    /// <summary>
    /// Returns NaN with valid false when the type has no samples or an empty set.
    /// </summary>
    public override double GetCurrentValue(SampleType sampleType, out bool valid)
    {
        ActivitySamples samples = GetSamples(sampleType);
        if (samples != null && samples.Count > 0)
        {
            double time = (Training.RunningTime - timeOffset);
            return samples.Value(time, out valid);
        }

        valid = false;
        return double.NaN;
    }

    public ActivitySamples GetSamples(SampleType sampleType)
    {
        ActivitySamples samples;
        if (allSamples.TryGetValue(sampleType, out samples))
        {
            return samples;
        }

        return null;
    }

    public Route Route
    {
        get;
        private set;
    }

    public float RouteDistance
    {
        get;
        set;
    }

    public float Climb
    {
        get;
        private set;
    }

    public bool IsAtFinish
    {
        get { return RouteDistance >= Route.Length; }
    }

    public override void Update()
    {
        base.Update();

        bool valid;
        double speed = GetCurrentValue(SampleType.Speed, out valid);
        if (valid)
        {
            Speed = (float)speed;
        }

        // Invalid samples keep the previous speed and distance. Distance sets both RouteDistance
        // and Distance, so IsAtFinish follows the replay.
        double distance = GetCurrentValue(SampleType.Distance, out valid);
        if (valid)
        {
            RouteDistance = (float)distance;
            Distance = (float)distance;
        }

        Climb = Route.GetClimb(RouteDistance);
    }
}
