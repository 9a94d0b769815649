/*
 * Shows a remote rider from network messages. UpdateWithNetworkInfo copies profile fields, and
 * UpdateWithNetworkData takes status, speed, power and a reported distance projected forward by
 * its age. Between messages, Update moves Distance forward each frame by dead reckoning, with a
 * correction that pulls it toward the reported distance and speed that fades to zero as the data
 * goes stale. GetCurrentValue serves values from the last message.
 */
using System;
using Assets.Scripts.Messaging.Data;
using MPCommon.Messages;
using UnityEngine;

public class RouteNetRider : Rider, IRouteRider
{
    private int power;
    /// <summary>
    /// Metres by which the reported distance led the local one at the last message; Update adds it
    /// to speed so the local distance moves toward the reported one.
    /// </summary>
    private float distanceSpeedCorection;

    //! network position update time
    private DateTime lastNetUpdate = DateTime.UtcNow;

    //! last local position update time
    private DateTime lastUpdate = DateTime.UtcNow;

    /// <summary>
    /// byte.MaxValue marks no reading, which GetCurrentValue reports as invalid.
    /// </summary>
    private byte cadence = byte.MaxValue;
    private byte heartRate = byte.MaxValue;

    public RiderStatus Status { get; private set; }

    //! data age at server
    public float DataAge { get; private set; }

    public RouteNetRider(int userID)
        : base(userID)
    {
    }

    public RouteNetRider(AddRiderData data)
        : base(data)
    {
    }

    public void Initialize(Training training, Route route)
    {
        base.Initialize(training);
        Route = route;
    }

    public void BackToStart()
    {
    }

    public override void Update()
    {
        base.Update();

        float speed = Speed + distanceSpeedCorection;
        float updateAge = LastUpdateAge;

        float speedFactor = 1f;
        // Speed fades linearly from full at 5 s of data age to zero at 10 s; an age of 7.5 s gives
        // a factor of 0.5.
        if (updateAge > 5f)
        {
            speedFactor = Math.Max((10f - updateAge) / 5f, 0f);
        }

        speed = speedFactor * speed;

        // Wall-clock seconds since the last Update, never negative.
        var time = (float)Math.Max(0, DateTime.UtcNow.Subtract(lastUpdate).TotalSeconds);
        lastUpdate = DateTime.UtcNow;

        var distance = speed * time;
        Distance += distance;
    }

    private Color GetColorFromMPColor(MPColor mpColor)
    {
        return new Color(mpColor.R / 255f, mpColor.G / 255f, mpColor.B / 255f);
    }

    public void UpdateWithNetworkInfo(RiderInfo info)
    {
        AvatarURL = info.AvatarUrl;
        Color = GetColorFromMPColor(info.Color);
        FTP = info.Ftp;
        Name = info.Username;
        Sex = info.Gender == RiderGender.Female? Sex.Female: Sex.Male ;

        lastNetUpdate = DateTime.UtcNow;
    }

    public void UpdateWithNetworkData(RiderRuntimeData data)
    {
        lastNetUpdate = DateTime.UtcNow;
        // The message Time scaled by 0.001 becomes DataAge and is added into LastUpdateAge.
        // Because lastNetUpdate was just reset, the 10 s pause check here depends on that age
        // alone.
        DataAge = data.Time * 0.001f;
        if (LastUpdateAge > 10f)
        {
            Status = RiderStatus.Paused;
        }
        else
        {
            Status = data.Status;
        }

        // Riders that are not running contribute no speed or cadence.
        if (Status != RiderStatus.Running)
        {
            data.Speed = 0f;
            data.CadenceInner = 0;
        }

        // Projects the reported distance forward by its age; 1000 m reported 500 ms ago at 10 m/s
        // gives 1005 m.
        float dist = data.Distance + data.Time * 0.001f * data.Speed;
        data.Distance = dist;

        // Gaps over 20 m are snapped to at once instead of being closed gradually.
        if (Math.Abs(data.Distance - Distance) > 20f)
        {
            // dropped data, reset position
            Distance = data.Distance;
            distanceSpeedCorection = 0f;
        }
        else
        {
            distanceSpeedCorection = (data.Distance - Distance);
        }


        power = (int)data.Power;
        Speed = data.Speed;
        cadence = data.CadenceInner;
        // Heart rate is always reset to no reading.
        heartRate = byte.MaxValue;
    }

    public float LastUpdateAge
    {
        get { return (float)DateTime.UtcNow.Subtract(lastNetUpdate).TotalSeconds + DataAge; }
    }

    public float Climb
    {
        get { return 0f; }
    }

    public Route Route { get; private set; }
    public float RouteDistance
    {
        get { return Distance;}
        // The setter ignores its value, because route distance follows Distance.
        set { }
    }

    public bool IsAtFinish
    {
        get { return RouteDistance >= Route.Length; }
    }

    public override double GetCurrentValue(SampleType sampleType, out bool valid)
    {
        if (sampleType == SampleType.Power)
        {
            valid = true;
            return power;
        }

        if (sampleType == SampleType.Speed)
        {
            valid = true;
            return Speed;
        }

        if (sampleType == SampleType.Distance)
        {
            valid = true;
            return Distance;
        }

        if (sampleType == SampleType.Cadence)
        {
            valid = cadence != byte.MaxValue;
            return cadence;
        }

        if (sampleType == SampleType.HeartRate)
        {
            valid = heartRate != byte.MaxValue;
            return heartRate;
        }

        valid = false;
        return double.NaN;
    }
}
