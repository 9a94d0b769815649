/*
 * Holds a rider's profile values and the training they take part in, and measures how much
 * training running time passed since the previous Update and LateUpdate calls, for subclasses to
 * use. Initialize binds the training and subscribes OnTrainingStateChanged to its state changes.
 * Dispose unsubscribes, so it needs Initialize to have run first.
 */
using System;
using Assets.Scripts.Messaging.Data;
using UnityEngine;

public abstract class Rider : ObjectWithLog, IRider, IDisposable
{
    /// <summary>
    /// -1 marks that no call has happened yet, so the first Update or LateUpdate yields a delta of
    /// 0 instead of the whole running time.
    /// </summary>
    private double lastUpdateRunningTime = -1;
    private double lastLateUpdateRunningTime = -1;

    /// <summary>
    /// Running-time seconds between the two most recent Update calls; LateUpdate keeps its own
    /// separate delta.
    /// </summary>
    protected double deltaUpdateRunningTime;
    protected double deltaLateUpdateRunningTime;

    public const float DefaultWeight = 70;
    public const float DefaultAge = 30;
    public const Sex DefaultSex = global::Sex.Male;
    public const float DefaultBikeWeight = 9;
    public const float DefaultFTP = 200;

    public int ID { get; set; }

    public int UserID { get; private set; }

    public string Name { get; set; }

    public string Country { get; set; }

    public string AvatarURL { get; set; }

    public Color Color { get; set; }

    // in meters
    public float Distance { get; set; }

    public float Speed { get; protected set; } // in m/s

    public float Weight { get; set; }

    public float Age { get; set; }

    public Sex Sex { get; set; }

    public float BikeWeight { get; set; }

    public float FTP { get; set; }

    public Zones PowerZones { get; set; }
    public Zones HeartRateZones { get; set; }

    public int BikeGearCount { get; set; }
    public int BikeGear { get; set; }

    public Training Training { get; private set; }

    /// <summary>
    /// Defaults for a bare user ID: a name built from the ID, country US, the default weight, age,
    /// sex, bike weight and FTP, and no zones.
    /// </summary>
    protected Rider(int userID)
    {
        ID = 0;
        UserID = userID;
        Name = "Rider " + userID;
        Country = "US";
        Distance = 0f;
        Speed = 0f;
        Weight = DefaultWeight;
        Age = DefaultAge;
        Sex = DefaultSex;
        BikeWeight = DefaultBikeWeight;
        FTP = DefaultFTP;
        PowerZones = null;
        HeartRateZones = null;
    }

    protected Rider(AddRiderData data)
    {
        ID = 0;
        UserID = data.ID;
        Name = data.name;
        // A null or empty country falls back to US.
        Country = string.IsNullOrEmpty(data.country) ?  "US" : data.country;
        AvatarURL = data.avatarUrl;
        Distance = 0f;
        Speed = 0f;
        Weight = (float)data.weight;
        Age = (float)data.age;
        Sex = (Sex)data.sex;
        BikeWeight = (float)data.bikeWeight;
        FTP = (float)data.ftp;
        PowerZones = data.powerZones;
        HeartRateZones = data.heartRateZones;
        BikeGearCount = data.bikeGearCount;
        BikeGear = data.bikeGear;
    }

    public virtual void Initialize(Training training)
    {
        Training = training;
        Training.OnStateChanged += OnTrainingStateChanged;
    }

    public virtual void Dispose()
    {
        Training.OnStateChanged -= OnTrainingStateChanged;
    }

    public virtual void Update()
    {
        double runningTime = Training.RunningTime;
        if (lastUpdateRunningTime == -1)
        {
            lastUpdateRunningTime = runningTime;
        }
        // A running time of 12.0 followed by 12.5 gives a delta of 0.5.
        deltaUpdateRunningTime = runningTime - lastUpdateRunningTime;
        lastUpdateRunningTime = runningTime;
    }

    public virtual void LateUpdate()
    {
        double runningTime = Training.RunningTime;
        if (lastLateUpdateRunningTime == -1)
        {
            lastLateUpdateRunningTime = runningTime;
        }
        deltaLateUpdateRunningTime = runningTime - lastLateUpdateRunningTime;
        lastLateUpdateRunningTime = runningTime;
    }

    public virtual void OnTrainingStateChanged()
    {
    }

    public abstract double GetCurrentValue(SampleType sampleType, out bool valid);
}
