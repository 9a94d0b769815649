/*
 * Runs a multiplayer server inside the test and starts route rides in the same process as its
 * clients. It then runs frames until the rides show the expected results: two users see each
 * other's names, and one user's power moves only that user's net rider. A second connection by a
 * user already in is refused with a flash message, and a finished rider drops out of the other
 * ride. Dispose destroys the rides' objects and disposes the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Scripts.Messaging;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Network;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MultiplayerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own server, started on port
    /// 0 in the constructor and reached through server.Port.
    /// </summary>
    private readonly MultiplayerServer.MultiplayerServer server = new MultiplayerServer.MultiplayerServer();
    /// <summary>
    /// The scene is shared by the whole process, so each ride's root object is kept here for
    /// Dispose to destroy.
    /// </summary>
    private readonly List<GameObject> objects = new List<GameObject>();

    public MultiplayerTests()
    {
        server.Start(0);
    }

    public void Dispose()
    {
        objects.ForEach(UnityEngine.Object.Destroy);
        server.Dispose();
    }

    private class Ride
    {
        public RouteTrainingController Controller;
        public NetworkController Network;
        public Text Flash;
    }

    // one client's scene: the route ride with its network controller, pointed at the server
    private Ride StartRide(int userId, string name)
    {
        var go = new GameObject("Ride " + userId);
        objects.Add(go);
        var settings = go.AddComponent<SettingsController>();
        var messaging = go.AddComponent<MessagingController>();
        var ui = go.AddComponent<UIContainer>();
        var flash = new GameObject("Flash").AddComponent<FlashMessageScript>();
        flash.text = flash.gameObject.AddComponent<Text>();
        flash.transform.SetParent(go.transform);
        var controller = go.AddComponent<RouteTrainingController>();
        var network = go.AddComponent<NetworkController>();
        var map = PlayerLoop.AsPrefab(new GameObject("MapPage"));
        map.AddComponent<MapController>();
        controller.settingsController = ui.settingsController = messaging.settingsController = settings;
        controller.messagingController = ui.messagingController = settings.messagingController = messaging;
        controller.uiContainer = network.uIContainer = ui;
        controller.trainingPagerController = go.AddComponent<TrainingPagerController>();
        controller.mapPrefab = map;
        controller.videoPlayer = go.AddComponent<UnityEngine.Video.VideoPlayer>();
        controller.videoInterpolator = go.AddComponent<Assets.VideoInterpolator.Scripts.VideoInterpolator>();
        controller.zDepthMaterial = new Material(Shader.Find("SydenorAR/Route/ModelDepth"));
        ui.trainingController = network.trainingController = messaging.routeTrainingController = controller;
        ui.flashMessage = flash;
        messaging.networkController = network;
        PlayerLoop.RunFrame(0.02f);

        network.IpAddress = "127.0.0.1";
        network.Port = server.Port;
        network.ClientAppId = "6.0.0";
        controller.Initialize(new SetRouteData
        {
            routeID = 77,
            routeName = "Col",
            points = new[] { new RoutePoint { distance = 0 }, new RoutePoint { distance = 5000 } }
        });
        controller.AddRealRider(new RouteRealRider(new AddRiderData { ID = userId, name = name, weight = 70, bikeWeight = 9, ftp = 250 }));
        controller.StartRide();
        return new Ride { Controller = controller, Network = network, Flash = flash.text };
    }

    /// <summary>
    /// Allows up to 10 s of wall time. Each pass runs eachFrame, then one 0.02 s frame, then the
    /// check, sleeping 20 ms between passes. It returns true as soon as the check holds and false
    /// at the timeout.
    /// </summary>
    private static bool RunUntil(Func<bool> condition, Action eachFrame = null)
    {
        for (DateTime end = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < end; Thread.Sleep(20))
        {
            eachFrame?.Invoke();
            PlayerLoop.RunFrame(0.02f);
            if (condition())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Gives the other user's rider as this ride's controller sees it; the test treats null as that
    /// user being absent.
    /// </summary>
    private static RouteNetRider NetRider(Ride ride, int userId) => ride.Controller.GetNetRiderByUserID(userId);

    [Fact]
    public void TwoRidersInOneRoomSeeEachOther()
    {
        Ride anna = StartRide(11, "Anna");
        Ride ben = StartRide(12, "Ben");

        Assert.True(RunUntil(() => NetRider(anna, 12) != null && NetRider(ben, 11) != null));
        Assert.Equal("Ben", NetRider(anna, 12).Name);
        Assert.Equal("Anna", NetRider(ben, 11).Name);

        // Ben rides: Anna sees him move
        Assert.True(RunUntil(() => NetRider(anna, 12).Distance > 2f,
            () => ben.Controller.UpdateRealRiderByUserID(12, new[] { new Sample(SampleType.Power, 300, VTTimestamp.Now) })));
        Assert.Equal(MPCommon.Messages.RiderStatus.Running, NetRider(anna, 12).Status);
        // No samples were given for user 11, so user 12's ride shows that rider at 0, to one
        // decimal place.
        Assert.Equal(0f, NetRider(ben, 11).Distance, 1);

        // a second connection of Anna is refused
        Ride annaAgain = StartRide(11, "Anna");
        // The condition holds once any flash text is set on the new ride.
        Assert.True(RunUntil(() => annaAgain.Flash.text != null));
        Assert.Contains("already connected", annaAgain.Flash.text);
        Assert.Null(NetRider(annaAgain, 12));

        // Ben stops: he drops out of Anna's ride
        ben.Controller.FinishRide();
        Assert.True(RunUntil(() => NetRider(anna, 12) == null));
    }
}
