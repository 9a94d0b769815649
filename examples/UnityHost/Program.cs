// Does Unity's part for the Unity client outside Unity: passes on the player arguments (-app-port, -arlogfile,
// -routetest, read by the scripts from the command line), initializes like Unity, builds the main scene's objects
// from the client's own scripts and runs the frame loop until the client quits; a button named on a line of the
// standard input is clicked.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Assets.Scripts.Messaging;
using Assets.Scripts.Network;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Results;
using Assets.VideoInterpolator.Scripts;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace UnityHost
{
    public static class Program
    {
        /// <summary>
        /// Target frame length in seconds, 60 frames a second; the loop sleeps off whatever part a
        /// frame leaves.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        public static void Main(string[] args)
        {
            Sydenor.AppBootstrapper.Init();
            BuildScene();
            bool quit = false;
            // Read only at the top of each pass, so once it is set the current pass still finishes
            // its frame and sleep.
            Application.quitting += () => quit = true;
            // the user's clicks: a line on the standard input names the button clicked
            var clicks = new ConcurrentQueue<string>();
            // Console.ReadLine blocks, so reading runs on a background thread that ends at end of
            // input and does not keep the process alive; the queue hands each line to the loop
            // thread, which alone touches the scene.
            new Thread(() => { for (string line; (line = Console.ReadLine()) != null;) clicks.Enqueue(line); }) { IsBackground = true }.Start();
            var watch = Stopwatch.StartNew();
            float last = 0f;
            while (!quit)
            {
                // Every waiting line is handled before the next frame; a line clicks each
                // interactable button with exactly that name, and a line matching none is dropped.
                while (clicks.TryDequeue(out string name))
                    foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
                        if (button.name == name && button.interactable)
                            button.onClick.Invoke();
                // Each frame gets the real time since the one before as its delta, so slow frames
                // pass a larger delta; the first delta is the time since the stopwatch started.
                float now = (float)watch.Elapsed.TotalSeconds;
                PlayerLoop.RunFrame(now - last);
                last = now;
                // Sleeps only what is left of the frame time after this frame's work: a 5 ms frame
                // sleeps about 11.7 ms, one over 16.7 ms does not sleep.
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0f, FrameTime - (watch.Elapsed.TotalSeconds - now))));
            }
        }

        // the main scene: its objects and the references the inspector would hold
        public static void BuildScene()
        {
            // Tagged so Camera.main, which looks for the MainCamera tag, finds it.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };

            var main = new GameObject("Main");
            var settings = main.AddComponent<SettingsController>();
            var messaging = main.AddComponent<MessagingController>();
            var route = main.AddComponent<RouteTrainingController>();
            // Same controller type twice; the two are told apart only by the activityType set
            // below.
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
            var statistics = new GameObject("StatisticsPage", typeof(RectTransform)).AddComponent<StatisticsScript>();
            // Graphics returns the filled view and it must be stored back: for a struct view the
            // fields were set on a boxed copy.
            statistics.view = Graphics(statistics.view, statistics);
            // The page is fully assembled, graphics included, before it is registered as the
            // pager's prefab.
            pager.statisticsPagePrefab = PlayerLoop.AsPrefab(statistics.gameObject);

            var gearing = new GameObject("Gearing", typeof(RectTransform)).AddComponent<GearingScript>();
            gearing.mask = (Image)Child(gearing, "Mask", typeof(Image));
            gearing.markersCanvas = (Canvas)Child(gearing, "Markers", typeof(Canvas));
            gearing.markerPrefab = PlayerLoop.AsPrefab(new GameObject("Marker", typeof(RectTransform)));
            gearing.buttonPlus = (Button)Child(gearing, "Plus", typeof(Button));
            gearing.buttonMinus = (Button)Child(gearing, "Minus", typeof(Button));
            // Without these listeners a Plus or Minus line on the standard input would click
            // buttons that do nothing.
            gearing.buttonPlus.onClick.AddListener(gearing.ButtonPlusClick);
            gearing.buttonMinus.onClick.AddListener(gearing.ButtonMinusClick);
            gearing.transform.SetParent(ui.transform);

            var results = new GameObject("ResultsDialog", typeof(RectTransform)).AddComponent<RouteResultsDialogScript>();
            // The dialog's own RectTransform serves as its panel; the cast holds since the object
            // was created with typeof(RectTransform).
            results.panel = (RectTransform)results.transform;
            results.layout = results.gameObject.AddComponent<VerticalLayoutGroup>();
            results.resultsCanvas = (Canvas)Child(results, "Results", typeof(Canvas));
            results.result = Graphics(new Result(), results);
            var row = new GameObject("Result", typeof(RectTransform)).AddComponent<ResultScript>();
            row.result = Graphics(new Result(), row);
            results.resultPrefab = PlayerLoop.AsPrefab(row.gameObject);
            results.transform.SetParent(ui.transform);
            // Called after its fields are assigned and it is parented, so the dialog starts
            // closed.
            results.Hide();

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

            // Warm-up and cool-down differ only in activityType and share the same settings and
            // messaging controllers.
            foreach (var (controller, type) in new[] { (warmUp, ActivityType.Warmup), (coolDown, ActivityType.Cooldown) })
            {
                controller.activityType = type;
                controller.settingsController = settings;
                controller.messagingController = messaging;
            }

            // Wired only once every object exists, because the controllers point at one another in
            // cycles, e.g. messaging to settings and settings back to messaging.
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
            ui.resultsDialog = results;
            gearing.routeTrainingController = route;
            gearing.messagingController = messaging;
            results.trainingController = route;
        }

        // a child object of the parent with a component of the given type
        private static Component Child(Component parent, string name, Type type)
        {
            // Each child gets a RectTransform so it sits in the UI under its parent; the added
            // component is returned for the caller to cast.
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform);
            return child.AddComponent(type);
        }

        // the view with each of its Text and Image fields on a child object of the parent
        private static T Graphics<T>(T view, Component parent)
        {
            // Boxed once so every SetValue changes the copy that is returned; for a struct,
            // passing view directly would change a new box each time and lose the values.
            object boxed = view;
            // Type.GetFields() without flags sees public fields only, and only fields whose type
            // derives from Graphic, such as Text or Image, get a child named after the field.
            foreach (FieldInfo field in typeof(T).GetFields())
                if (typeof(Graphic).IsAssignableFrom(field.FieldType))
                    field.SetValue(boxed, Child(parent, field.Name, field.FieldType));
            return (T)boxed;
        }
    }
}
