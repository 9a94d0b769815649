// Does Unity's part for the Unity client outside Unity: passes on the player arguments (-app-port, -arlogfile,
// -routetest, read by the scripts from the command line), initializes like Unity, builds the main scene's objects
// from the client's own scripts and runs the frame loop until the client quits.
using System;
using System.Diagnostics;
using System.Threading;
using Assets.Scripts.Messaging;
using Assets.Scripts.Network;
using Assets.Scripts.UI;
using Assets.VideoInterpolator.Scripts;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace UnityHost
{
    public static class Program
    {
        private const float FrameTime = 1f / 60f;

        public static void Main(string[] args)
        {
            Sydenor.AppBootstrapper.Init();
            BuildScene();
            bool quit = false;
            Application.quitting += () => quit = true;
            var watch = Stopwatch.StartNew();
            float last = 0f;
            while (!quit)
            {
                float now = (float)watch.Elapsed.TotalSeconds;
                PlayerLoop.RunFrame(now - last);
                last = now;
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0f, FrameTime - (watch.Elapsed.TotalSeconds - now))));
            }
        }

        // the main scene: its objects and the references the inspector would hold
        public static void BuildScene()
        {
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };

            var main = new GameObject("Main");
            var settings = main.AddComponent<SettingsController>();
            var messaging = main.AddComponent<MessagingController>();
            var route = main.AddComponent<RouteTrainingController>();
            var warmUp = new GameObject("WarmUp").AddComponent<FreeRideTrainingController>();
            var coolDown = new GameObject("CoolDown").AddComponent<FreeRideTrainingController>();
            var network = new GameObject("Network").AddComponent<NetworkController>();
            var pager = main.AddComponent<TrainingPagerController>();

            var ui = new GameObject("UI", typeof(RectTransform)).AddComponent<UIContainer>();
            var flash = new GameObject("FlashMessage", typeof(RectTransform)).AddComponent<FlashMessageScript>();
            flash.text = flash.gameObject.AddComponent<Text>();
            flash.transform.SetParent(ui.transform);
            pager.pager = new GameObject("Pager", typeof(RectTransform));
            new GameObject("Content", typeof(RectTransform)).transform.SetParent(pager.pager.transform);
            pager.pager.transform.SetParent(ui.transform);

            var video = new GameObject("Video");
            route.videoPlayer = video.AddComponent<VideoPlayer>();
            route.videoInterpolator = new GameObject("VideoInterpolator").AddComponent<VideoInterpolator>();
            route.videoInterpolator.transform.SetParent(camera.transform);
            route.mapPrefab = PlayerLoop.AsPrefab(new GameObject("MapPage", typeof(RectTransform), typeof(MapController)));
            route.roadSignControllerPrefab = PlayerLoop.AsPrefab(new GameObject("RoadSigns", typeof(RoadSignController)));
            route.zDepthMaterial = new Material(Shader.Find("SydenorAR/Route/ModelDepth"));
            route.zDepthShadowsMaterial = new Material(Shader.Find("SydenorAR/Route/ModelDepth"));
            route.trainingPagerController = pager;
            route.uiContainer = ui;
            route.settingsController = settings;
            route.messagingController = messaging;

            foreach (var (controller, type) in new[] { (warmUp, ActivityType.Warmup), (coolDown, ActivityType.Cooldown) })
            {
                controller.activityType = type;
                controller.settingsController = settings;
                controller.messagingController = messaging;
            }

            messaging.routeTrainingController = route;
            messaging.warmUpTrainingContoller = warmUp;
            messaging.coolDownTrainingController = coolDown;
            messaging.settingsController = settings;
            messaging.networkController = network;
            messaging.uiContainer = ui;
            settings.messagingController = messaging;
            network.trainingController = route;
            network.uIContainer = ui;
            pager.trainingController = route;
            pager.settingsController = settings;
            ui.messagingController = messaging;
            ui.trainingController = route;
            ui.warmUpTrainingController = warmUp;
            ui.coolDownTrainingController = coolDown;
            ui.settingsController = settings;
            ui.flashMessage = flash;
        }
    }
}
