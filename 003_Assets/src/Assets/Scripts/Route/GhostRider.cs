/*
 * A simulated rider that moves along a route using stored sample values. SetCurrentSample records
 * the latest value of each sample type. Each Update turns the power sample and the route slope
 * into speed, then advances distance and adds up climb. Initialize must run first, since it sets
 * the route and creates the sample dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GhostRider : Rider, IRouteRider
{
    // minimum power that the rider will produce
    private const float MinPower = 100.0f;

    public GhostRider()
        : base(0)
    {
    }

    public Route Route { get; private set; }
    public float RouteDistance { get; set; }

    public float Climb { get; private set; }

    /// <summary>
    /// Update caps RouteDistance at Route.Length, so this becomes true at the end of the route and
    /// stays true.
    /// </summary>
    public bool IsAtFinish
    {
        get
        {
            return this.RouteDistance >= this.Route.Length;
        }
    }

    ///<summary>Latest value of every sample type set by SetCurrentSample.
    ///</summary>
    protected Dictionary<SampleType, double> allSamples;

    public void Initialize(Training training, Route route)
    {
        base.Initialize(training);
        this.Route = route;
        this.RouteDistance = 0.0f;
        this.Climb = 0.0f;
        this.allSamples = new Dictionary<SampleType, double>();
    }

    public void BackToStart()
    {
    }

    public void SetCurrentSample(Sample sample)
    {
        this.allSamples[sample.type] = sample.value;
    }

    /// <summary>
    /// Distance and speed come from the rider's own state. Any other type is valid only after a
    /// sample of that type has been set; otherwise the result is NaN.
    /// </summary>
    public override double GetCurrentValue(SampleType sampleType, out bool valid)
    {
        if (sampleType == SampleType.Distance)
        {
            valid = true;
            return this.Distance;
        }
        else if (sampleType == SampleType.Speed)
        {
            valid = true;
            return this.Speed;
        }
        else
        {
            double value;
            if (this.allSamples.TryGetValue(sampleType, out value))
            {
                valid = true;
                return value;
            }
        }

        valid = false;
        return double.NaN;
    }

    public override void Update()
    {
        base.Update();

        bool isValid;
        float power = (float)this.GetCurrentValue(SampleType.Power, out isValid);
        if (!isValid)
            power = 0;

        // Missing or low power is raised to MinPower, so the speed model never gets less than 100.
        if (power < MinPower)
            power = MinPower;

        float gradient = this.Route.GetSlope(this.RouteDistance);
        float newSpeed = (float)RiderMath.Speed(power, gradient, this.Weight + this.BikeWeight);

        const float MaxSpeedDiff = 1f;
        // Speed moves toward the target by at most deltaUpdateRunningTime times 1: with a step of
        // 0.5, current speed 8 and target 12, the new speed is 8.5.
        float maxSpeedDiff = (float)this.deltaUpdateRunningTime * MaxSpeedDiff;
        this.Speed = Mathf.Clamp(newSpeed, this.Speed - maxSpeedDiff, this.Speed + maxSpeedDiff);

        if (this.Speed > 20f)
        {
            this.Speed = 20f;
        }

        //Handle a stop and start effectively as a traffic light 
        if (this.Speed < 1 && gradient <= 0f && power == 0f)
        {
            this.Speed = 0;
        }

        var lastRouteDistance = this.RouteDistance;
        var distance = this.Speed * (float)this.deltaUpdateRunningTime;
        this.Distance += distance;
        this.RouteDistance += distance;

        // we do not want GhostRider to overtake the end of route
        this.RouteDistance = Math.Min(this.RouteDistance, this.Route.Length);

        // Climb uses the capped distance, so nothing past the route end is counted, while Distance
        // is not capped and keeps growing.
        var climbBetween = this.Route.GetClimbBetween(lastRouteDistance, this.RouteDistance);
        this.Climb += climbBetween;
    }
}
