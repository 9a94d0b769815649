/*
 * Drives the rider models frame by frame on a clock the test owns: the now field is what each
 * Training reads, so moving it and then calling Update and LateUpdate stands in for game time
 * passing. Real riders get pushed power samples. They are checked for speed on the flat and on the
 * climbing stretch of a three-point route, and for zone time, average and normalized power,
 * intensity and stress. The pedaling checker is fed cadence at set times and its events are
 * collected, and the virtual rider replays its per-second recorded samples against the same clock.
 */
using System.Collections.Generic;
using Assets.Scripts.Messaging.Data;
using UnityEngine;
using Xunit;

public class RiderTests
{
    /// <summary>
    /// Seconds on the test clock; it starts at zero, so every training started here begins at time
    /// zero.
    /// </summary>
    private double now;

    private Training StartedTraining()
    {
        // The training reads time through this lambda, so later changes to now are seen without
        // handing it a new value.
        var training = new Training(() => now);
        training.Start();
        return training;
    }

    private static Route FlatThenClimbingRoute()
    {
        Route route = new GameObject("Route").AddComponent<Route>();
        // Flat at 100 m for the first 1000 m, then 100 m of rise over the next 2000 m: 100 / 2000
        // gives 5 % on the second stretch.
        route.LoadRouteData(new SetRouteData
        {
            points = new[]
            {
                new RoutePoint { distance = 0, altitude = 100 },
                new RoutePoint { distance = 1000, altitude = 100 },
                new RoutePoint { distance = 3000, altitude = 200 }
            }
        });
        return route;
    }

    private void Ride(RealRider rider, int seconds, double power)
    {
        // One pass per second: the clock moves first so the sample carries the new time, then
        // Update and LateUpdate run in the engine's frame order.
        for (int i = 0; i < seconds; i++)
        {
            now += 1;
            rider.AddSample(new Sample(SampleType.Power, power, now));
            rider.Update();
            rider.LateUpdate();
        }
    }

    [Fact]
    public void RealRiderSpeedFollowsPowerAndSlope()
    {
        var rider = new RouteRealRider(new AddRiderData { ID = 1, weight = 70, bikeWeight = 9, ftp = 200 });
        rider.Initialize(StartedTraining(), FlatThenClimbingRoute());

        // 30 s at 200 W from rest: about 9 m/s once up to speed, and the start keeps the distance
        // between 200 and 300 m, under the 270 m a steady 9 m/s would give.
        Ride(rider, 30, 200);
        Assert.InRange(rider.Speed, 8.5f, 9.5f);          // about 32 km/h on the flat
        Assert.InRange(rider.RouteDistance, 200f, 300f);

        // 1500 m lies on the 5 % stretch between the 1000 m and 3000 m points.
        rider.RouteDistance = 1500;                      // 5 % up
        Ride(rider, 30, 200);
        Assert.InRange(rider.Speed, 3.8f, 4.6f);
        Assert.True(rider.Climb > 5f);
    }

    [Fact]
    public void RealRiderPowerMetricsFromPushedSamples()
    {
        var rider = new FreeRideRealRider(new AddRiderData { ID = 1, weight = 70, ftp = 200, powerZones = new Zones { limits = new double[] { 150, 250 } } });
        rider.Initialize(StartedTraining());

        // With limits 150 and 250, 100 W falls in zone 0 and 300 W in zone 2, so zone 1 stays
        // empty; the average is (60 × 100 + 60 × 300) / 120 = 200 W.
        Ride(rider, 60, 100);
        Ride(rider, 60, 300);

        Assert.Equal(59, rider.PowerZones.TimeInZone(0), 6);   // the first frame has no time before it
        Assert.Equal(0, rider.PowerZones.TimeInZone(1), 6);
        Assert.Equal(60, rider.PowerZones.TimeInZone(2), 6);
        Assert.InRange(rider.GetAverageValue(SampleType.Power), 199, 201);
        Assert.InRange(rider.NormalizedPower, 240, 290);      // above the average for uneven power
        Assert.Equal(rider.NormalizedPower / 200, rider.IntesityFactor, 9);
        // Stress is hours times 100 times the intensity factor squared: 120 s is 1/30 h, so an
        // intensity of 1.3 gives 100 × 1.69 / 30 ≈ 5.6.
        Assert.Equal(120.0 / 3600 * 100 * rider.IntesityFactor * rider.IntesityFactor, rider.TrainingStressScore, 9);
    }

    [Fact]
    public void PedalingCheckerPausesThenStops()
    {
        var rider = new FreeRideRealRider(1);
        rider.Initialize(StartedTraining());
        var changes = new List<PedalingChangeType>();
        rider.OnPedalingChanged += change => changes.Add(change.ChangeType);

        // Zero cadence is first read at 1 s; at 3 s only 2 s have passed, while at 5 s it is 4 s,
        // which is enough for an automatic pause.
        now = 1; rider.CheckPedaling(0);
        Assert.Empty(changes);
        now = 3; rider.CheckPedaling(0);
        now = 5; rider.CheckPedaling(0);
        Assert.Equal(new[] { PedalingChangeType.AutoPause }, changes);

        rider.CheckPedaling(150);                          // pedals again: a new pause needs 3 more seconds
        // Counting restarts from the zero reading at 6 s: 8 s is 2 s in, and 9 s is 3 s in and
        // raises the second pause.
        now = 6; rider.CheckPedaling(0);
        now = 8; rider.CheckPedaling(0);
        Assert.Single(changes);
        now = 9; rider.CheckPedaling(0);
        Assert.Equal(2, changes.Count);

        // Readings 7200 and 7201 s after the zero at 6 s add a single AutoStop and no further
        // pause.
        now = 6 + 7200; rider.CheckPedaling(0);
        now = 6 + 7201; rider.CheckPedaling(0);
        Assert.Equal(new[] { PedalingChangeType.AutoPause, PedalingChangeType.AutoPause, PedalingChangeType.AutoStop }, changes);
    }

    [Fact]
    public void VirtualRiderReplaysItsSamples()
    {
        var rider = new VirtualRider(new AddVirtualRiderData
        {
            ID = 5,
            name = "Partner",
            sex = 1,
            ftp = 250,
            samples = new[]
            {
                new VirtualRiderSamples { type = SampleType.Speed, data = new float[] { 0, 4, 8, 8, 8 } },
                new VirtualRiderSamples { type = SampleType.Distance, data = new float[] { 0, 2, 8, 16, 24 } },
                new VirtualRiderSamples { type = SampleType.Power, data = new float[] { 0, 150, 250, 250, 250 } }
            }
        });
        rider.Initialize(StartedTraining(), FlatThenClimbingRoute());

        // Samples are one per second from the start at 0 s: at 2.5 s the distance lies between 8
        // (at 2 s) and 16 (at 3 s), giving 12, and speed is 8 at both ends.
        now = 2.5;
        rider.Update();
        Assert.Equal(12f, rider.RouteDistance, 3);
        Assert.Equal(8f, rider.Speed, 3);
        // A sex value of 1 reads as Female.
        Assert.Equal(Sex.Female, rider.Sex);
        bool valid;
        Assert.Equal(250, rider.GetCurrentValue(SampleType.Power, out valid), 3);
        Assert.True(valid);

        // Five samples cover 0 to 4 s, so 10 s is past the recording.
        now = 10;
        rider.GetCurrentValue(SampleType.Power, out valid);
        Assert.False(valid);                               // the recording has ended

        // The replay restarts from the current time: one second later, at 11 s, the distance is
        // the 1 s sample, 2.
        rider.BackToStart();
        now = 11;
        rider.Update();
        Assert.Equal(2f, rider.RouteDistance, 3);
    }
}
