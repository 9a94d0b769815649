/*
 * Moves a locally measured rider along a route. Each Update turns current power and the route
 * slope into a target speed, limits how fast speed changes, and advances both total and route
 * distance, recording the finish time and accumulating climb. Each calculated-sample tick also
 * records latitude, longitude and altitude at the route position.
 */
using System;
using Assets.Scripts.Messaging.Data;
using UnityEngine;

public class RouteRealRider : RealRider, IRouteRider
{
    /// <summary>
    /// Speed cap in the m/s units of Speed, which is 72 km/h.
    /// </summary>
    public const float MaxSpeed = 20f;

    /// <summary>
    /// Maximum speed change per running second; a 0.02 s frame lets speed move by at most 0.02 m/s.
    /// </summary>
    public const float MaxSpeedChange = 1f;

    /// <summary>
    /// Percentage of uphill slope that is applied: 100 gives the full slope and 50 halves climbs,
    /// while descents are never scaled.
    /// </summary>
    public float RealityLevel { get; set; }

    public Route Route { get; private set; }

    //! in meters
    public float RouteDistance { get; set; }

    public float Climb { get; private set; }

    public bool IsAtFinish
    {
        get { return RouteDistance >= Route.Length; }
    }

    public DateTime FinishTimeUtc { get; private set; }

    public RouteRealRider(int userID)
        : base(userID)
    {
        RealityLevel = 100f;
    }

    public RouteRealRider(AddRiderData data)
        : base(data)
    {
        RealityLevel = 100f;
    }

    public void Initialize(Training training, Route route)
    {
        base.Initialize(training);
        Route = route;
        RouteDistance = 0f;
        Climb = 0f;
        FinishTimeUtc = DateTime.MinValue;
    }

    /// <summary>
    /// Resets route position, speed and finish time, but keeps Distance and Climb.
    /// </summary>
    public void BackToStart()
    {
        RouteDistance = 0f;
        Speed = 0f;
        FinishTimeUtc = DateTime.MinValue;
    }

    protected override void AddCalculatedSamples(double timestamp)
    {
        base.AddCalculatedSamples(timestamp);

        double latitude;
        double longitude;
        Route.GetLocation(RouteDistance, out latitude, out longitude);
        double altitude = Route.GetAltitude(RouteDistance);
        AddSample(new Sample(SampleType.Latitude, latitude, timestamp));
        AddSample(new Sample(SampleType.Longitude, longitude, timestamp));
        AddSample(new Sample(SampleType.Altitude, altitude, timestamp));
    }

    public override void Update()
    {
        base.Update();

        bool valid;
        var power = (float)GetCurrentValue(SampleType.Power, out valid);
        // Stale or missing power counts as 0 W.
        if (!valid)
            power = 0f;

        float slope = Route.GetSlope(RouteDistance);
        if (slope > 0f)
        {
            slope *= RealityLevel * 0.01f;
        }

        float v = (float)RiderMath.Speed(power, slope, Weight + BikeWeight);
        float dUpd = (float)deltaUpdateRunningTime;
        float dv = dUpd * MaxSpeedChange;
        Speed = Mathf.Clamp(v, Speed - dv, Speed + dv);
        if (Speed > MaxSpeed)
        {
            Speed = MaxSpeed;
        }
        // Rolls to a stop below 1 m/s when there is no power on flat or downhill road.
        if (Speed < 1f && slope <= 0f && power == 0f)
        {
            Speed = 0f;
        }

        float oldDistance = RouteDistance;
        float delta = Speed * dUpd;
        Distance += delta;
        RouteDistance += delta;
        // Route distance stops at the route end while Distance keeps growing, and the finish time
        // is set only on the frame that reaches the end.
        RouteDistance = Math.Min(RouteDistance, Route.Length);

        if (oldDistance < Route.Length && RouteDistance >= Route.Length)
        {
            FinishTimeUtc = DateTime.UtcNow;
        }

        float climb = Route.GetClimbBetween(oldDistance, RouteDistance);
        Climb += climb;
    }
}
