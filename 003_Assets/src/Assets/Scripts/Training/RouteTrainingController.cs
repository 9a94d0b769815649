/*
 * Runs a route ride in Unity. It gets the route in one of three ways: it uses a Route already in
 * the scene, loads an additive AR scene from an asset bundle, or creates an empty Route. It then
 * prepares the route video, map and road signs, and tears them all down again in Destroy. Each
 * Update turns video time into a frame, places the camera from that frame, and changes video
 * playback speed or seeks so the camera keeps pace with the followed rider's route distance. Real
 * riders come from the base class. Net, virtual and ghost riders live here in ID-keyed
 * dictionaries, and on AR routes each has a RouteRiderController model that lane placement,
 * visibility and title checks work on. Update and LateUpdate do nothing until initialization sets
 * Initialized.
 */
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.UI;
using Assets.VideoInterpolator.Scripts;
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class RouteTrainingController : BaseTrainingController<RouteRealRider>
{
    /// <summary>
    /// videoPlayer's time, multiplied by route.VideoFps, gives the frame that positions the camera.
    /// videoInterpolator is enabled only while a video route is loaded. With optical flow on, its
    /// resolution and displacement come from the route's video metadata, not from the decoded
    /// texture.
    /// </summary>
    [Header("Route training controller")]
    public VideoPlayer videoPlayer;
    public VideoInterpolator videoInterpolator;
    public MediaPlayer mediaPlayer;
    public UIContainer uiContainer;
    public GameObject malePrefab;
    public GameObject femalePrefab;
    public GameObject ghostPrefab;
    public GameObject mapPrefab;
    public GameObject roadSignControllerPrefab;
    public TrainingPagerController trainingPagerController;

    /// <summary>
    /// showGhostRiders switches the pair of pacing ghosts on and off each AR frame.
    /// UpdateGhostRiders overwrites both target power fields, so values typed into them are
    /// replaced at the next retarget.
    /// </summary>
    [Header("Ghosts - test")]
    public bool showGhostRiders;
    public float targetGhostPower1;
    public float targetGhostPower2;

    /// <summary>
    /// zDepthMaterial gets _Transparency 0 at initialization, and zDepthShadowsMaterial replaces
    /// the material of every child mesh named RouteMesh#.
    /// </summary>
    [Header("Materials")]
    public Material zDepthMaterial;
    public Material zDepthShadowsMaterial;

    private Route route;
    private SetRouteData routeData;
    private AssetBundle assetBundle;
    private MapController mapController;
    private RoadSignController roadSignController;

    // Real riders
    public float RealityLevel { get; set; } = PausePowerResistance;
    /// <summary>
    /// Each controller dictionary is keyed by the same rider ID as its rider dictionary and is
    /// filled only on AR routes. GetAllRiderControllers merges all four into one map, which relies
    /// on IDs being unique across kinds.
    /// </summary>
    private Dictionary<int, RouteRiderController> realRiderControllers = new Dictionary<int, RouteRiderController>();

    // Net riders
    private Dictionary<int, RouteNetRider> netRiders = new Dictionary<int, RouteNetRider>();
    private Dictionary<int, RouteRiderController> netRiderControllers = new Dictionary<int, RouteRiderController>();

    // Ghost riders
    private DateTime lastPlaybackSpeedChange;
    /// <summary>
    /// These throttle timestamps are reset to DateTime.MinValue at initialization, so the first
    /// interval check after a load always passes.
    /// </summary>
    private DateTime lastTargetGhostPowerUpdate;
    private DateTime lastGhostPowerUpdate;
    private Dictionary<int, GhostRider> ghostRiders = new Dictionary<int, GhostRider>();
    private Dictionary<int, RouteRiderController> ghostRiderControllers = new Dictionary<int, RouteRiderController>();

    // Virtual riders
    private Dictionary<int, VirtualRider> virtualRiders = new Dictionary<int, VirtualRider>();
    private Dictionary<int, RouteRiderController> virtualRiderControllers = new Dictionary<int, RouteRiderController>();

    /// <summary>
    /// MaxCameraDistanceError is the gap in route distance, between where the camera should be and
    /// where the video camera is, beyond which the video seeks instead of changing speed.
    /// MaxPlaybackSpeed is the base speed ceiling, and the graphics quality level is added to it.
    /// </summary>
    private const float MaxCameraDistanceError = 40.0f;
    private const float MaxPlaybackSpeed = 1.5f;

    /// <summary>
    /// Seeks are refused for 5 seconds after the last finished seek, and speed changes for 0.1
    /// seconds after the last change. Video loading counts as in progress for at most 15 seconds.
    /// </summary>
    private const float MinVideoSkipInterval = 5.0f;
    private const float MinVideoPlaybackChangeInterval = 0.1f;
    private const float VideoLoadingTimeout = 15.0f;
    private DateTime lastSeekFinished;

    /// <summary>
    /// The follow distance is subtracted from the followed rider's route distance to get the
    /// camera's route distance. With Me (0) the camera sits at the rider, and the followed rider's
    /// model is hidden.
    /// </summary>
    private const float CameraFollowDistanceNear = 6.0f;
    private const float CameraFollowDistanceFar = 11.0f;
    private const float CameraFollowDistanceMe = 0.0f;

    private const string RouteSceneName = "route_scene";

    private const float DefaultLaneWidth = 0.7f;
    private const float DefaultLaneCount = 6.0f;

    /// <summary>
    /// The constant 100 does several jobs: it is the power sent while paused, the starting
    /// RealityLevel (full slope), and the route-distance margin used for ghost spawning and
    /// leapfrogging.
    /// </summary>
    private const float PausePowerResistance = 100.0f;

    /// <summary>
    /// Title occlusion raycasts run when more than 2 seconds have passed. Model enable checks run
    /// when more than 0.3 seconds have passed.
    /// </summary>
    private DateTime lastDetectRiderTitlesCollisions;
    private DateTime lastRiderGameObjectEnableCheck;

    /// <summary>
    /// videoInitTimeStart and loadingVideoInner together bound how long LoadingVideo can report
    /// true.
    /// </summary>
    private DateTime videoInitTimeStart;

    /// <summary>
    /// lastRenderedFrame holds the index from the latest frameReady event, and UpdateCamera snaps
    /// VideoFrame back to it when the two drift apart. videoPlaybackSpeed is the target speed from
    /// UpdateVideoPlaybackSpeed, where 0 means pause.
    /// </summary>
    private float prevVideoFrame;
    private double updateCameraTimestamp;
    private int lastRenderedFrame;
    private float videoPlaybackSpeed;
    private bool loadingVideoInner;

    public Route Route
    {
        get
        {
            return route;
        }
    }

    /// <summary>
    /// Splits is set by SetSplits, which reorders each split's results by position in place.
    /// </summary>
    public SplitResult[] Splits { get; private set; }

    /// <summary>
    /// Records are the position-sorted results of the last split, or null when there are no splits
    /// or the last one is null.
    /// </summary>
    public UserSplitResult[] Records
    {
        get
        {
            return Splits?.LastOrDefault()?.results;
        }
    }

    public bool Initialized { get; private set; }
    public bool Initializing { get; private set; }
    public bool Destroying { get; private set; }
    public bool AutoStopped { get; private set; }

    /// <summary>
    /// True while the video is preparing and SetResolution has not yet cleared the flag. It turns
    /// false on its own once 15 seconds have passed since the video started preparing, even if
    /// loading never finished.
    /// </summary>
    public bool LoadingVideo
    {
        get
        {
            if (!loadingVideoInner)
            {
                return false;
            }
            return (DateTime.UtcNow.Subtract(videoInitTimeStart).TotalSeconds < VideoLoadingTimeout);
        }
    }

    /// <summary>
    /// Race mode comes from the route data. It disables pausing, auto pause and slope scaling, and
    /// it makes reaching the finish end the ride.
    /// </summary>
    public bool RaceMode
    {
        get
        {
            return (routeData != null) ? routeData.race : false;
        }
    }

    public bool IsVideoActive { get; private set; }

    public bool IsMapActive
    {
        get
        {
            if (mapController == null)
            {
                return false;
            }
            return mapController.IsActive;
        }
    }

    /// <summary>
    /// Once a Route exists, its own IsAR flag decides. Before that, in Initialize, a route counts
    /// as AR when it has video and a non-empty asset file path, which selects the asset bundle
    /// path.
    /// </summary>
    public bool IsAR
    {
        get
        {
            if (routeData == null)
            {
                return false;
            }
            if (this.route != null)
            {
                return route.IsAR;
            }
            return HasVideo && !string.IsNullOrEmpty(routeData.routeAssetFilePath);
        }
    }

    public SetRouteData RouteData
    {
        get
        {
            return this.routeData;
        }
    }

    /// <summary>
    /// A video needs both a non-empty URL and at least one video point. Without either, the ride
    /// runs on the map only.
    /// </summary>
    public bool HasVideo
    {
        get
        {
            if (routeData == null)
            {
                return false;
            }
            if (routeData.videoPoints == null || routeData.videoPoints.Length == 0)
            {
                return false;
            }
            return !string.IsNullOrEmpty(routeData.videoUrl);
        }
    }

    /// <summary>
    /// A URL starting with http in any letter case is a stream. Any other non-empty URL is treated
    /// as a downloaded file.
    /// </summary>
    public VideoSource VideoSource
    {
        get
        {
            if (!HasVideo)
            {
                return VideoSource.None;
            }
            else if (routeData.videoUrl.ToLower().StartsWith("http"))
            {
                return VideoSource.Stream;
            }
            else
            {
                return VideoSource.Download;
            }
        }
    }

    /// <summary>
    /// FollowedRider is set to MainRider whenever a real rider is added, and cleared when that
    /// rider is removed or the controller resets. Its route distance drives video speed and
    /// seeking.
    /// </summary>
    public IRouteRider FollowedRider { get; private set; }

    private void PlayVideo()
    {
        videoPlayer.Play();
    }

    private void PauseVideo()
    {
        videoPlayer.Pause();
    }

    private void StopVideo()
    {
        videoPlayer.Stop();
    }

    /// <summary>
    /// Video time is in seconds. Update multiplies it by route.VideoFps to get VideoFrame.
    /// </summary>
    public float VideoTime
    {
        get
        {
            return (float)videoPlayer.time;
        }
    }

    public float VideoFrame { get; private set; }

    /// <summary>
    /// CameraFrame is the video frame shifted back by the frame offset in use and floored at zero.
    /// For example, VideoFrame 3 with offset 5 gives 0, not -2.
    /// </summary>
    public float CameraFrame
    {
        get
        {
            return Mathf.Max(0.0f, VideoFrame - route.FrameOffsetInUse);
        }
    }

    /// <summary>
    /// Subscribes to scene events so that the additive AR scene can finish initialization when it
    /// loads and finish teardown when it unloads.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SceneManager.sceneUnloaded += SceneManager_SceneUnloaded;
    }

    /// <summary>
    /// Unsubscribes the static SceneManager events, so a destroyed controller is no longer called
    /// by later scene loads.
    /// </summary>
    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        SceneManager.sceneUnloaded -= SceneManager_SceneUnloaded;
    }

    /// <summary>
    /// An auto stop always ends the ride. Auto pause and auto resume apply only when the setting is
    /// on and the ride is not a race. Resume is refused at the finish, because Update would pause
    /// the ride again there.
    /// </summary>
    protected override void MainRider_OnPedalingChanged(PedalingChange change)
    {
        if (change.ChangeType == PedalingChangeType.AutoStop)
        {
            AutoStop();
        }
        else if (settingsController.Settings.autoPause && !RaceMode)
        {
            if (change.ChangeType == PedalingChangeType.AutoPause && !Training.IsPaused)
            {
                PauseRide();
            }
            else if (change.ChangeType == PedalingChangeType.AutoResume && Training.IsPaused && !MainRider.IsAtFinish)
            {
                ResumeRide();
            }
        }
    }

    /// <summary>
    /// AutoStopped stays true until the next Initialize, so code reading it after FinishRide can
    /// tell an auto stop from a user stop.
    /// </summary>
    private void AutoStop()
    {
        logger.Info("Training auto stopped");
        AutoStopped = true;
        FinishRide();
    }

    /// <summary>
    /// Deletes each real rider's main training file that exists on disk. Null entries in the rider
    /// dictionary are skipped.
    /// </summary>
    public void DeleteActivities()
    {
        foreach (RouteRealRider rider in realRiders.Values)
        {
            if (rider != null)
            {
                DeleteActivity(rider);
            }
        }
    }

    private void DeleteActivity(RealRider rider)
    {
        string filepath = rider.MainTrainingFilePath;
        if (File.Exists(filepath))
        {
            logger.Info($"Delete activity filepath={filepath}");
            File.Delete(filepath);
        }
    }

    /// <summary>
    /// Repeated calls are ignored while initialization is running or finished. Initializing is
    /// cleared at the end of InitializeAfterVideoInfoLoaded, or in the error branches of the load
    /// chain, which allows a retry.
    /// </summary>
    public void Initialize(SetRouteData data)
    {
        if (Initialized || Initializing)
        {
            return;
        }

        Initializing = true;

        this.routeData = data;
        AutoStopped = false;

        trainingPagerController.CreatePages();

        // A Route already in the scene takes priority. Otherwise an AR route loads its scene
        // additively, and the sceneLoaded handler continues the chain. A non-AR route gets a new
        // empty Route object and continues at once.
        route = FindObjectOfType<Route>();
        if (route != null)
        {
            InitializeAfterSceneLoaded();
        }
        else if (IsAR)
        {
            // The bundle is kept in assetBundle so that teardown can unload it together with its
            // loaded objects.
            assetBundle = AssetBundle.LoadFromFile(data.routeAssetFilePath);
            if (assetBundle != null)
            {
                SceneManager.LoadSceneAsync(RouteSceneName, LoadSceneMode.Additive);
            }
            else
            {
                uiContainer.ShowErrorDialog("AR asset file loading error.", () => { messagingController.Quit(); });
                Initializing = false;
            }
        }
        else
        {
            GameObject gameObject = new GameObject("Route");
            route = gameObject.AddComponent<Route>();
            InitializeAfterSceneLoaded();
        }
    }

    /// <summary>
    /// Reacts to any load of a scene with the route scene name, finds its Route, and continues the
    /// same initialization chain as the non-AR path.
    /// </summary>
    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == RouteSceneName)
        {
            route = FindObjectOfType<Route>();
            InitializeAfterSceneLoaded();
        }
    }

    /// <summary>
    /// Loads route data, resets the controller's ride state, and then continues to the video stage.
    /// For optical-flow videos, the video stage runs only after the metadata coroutine calls back.
    /// </summary>
    private void InitializeAfterSceneLoaded()
    {
        if (Initialized)
        {
            return;
        }

        route.LoadRouteData(routeData);

        RealityLevel = PausePowerResistance;
        lastPlaybackSpeedChange = DateTime.MinValue;
        lastTargetGhostPowerUpdate = DateTime.MinValue;
        lastGhostPowerUpdate = DateTime.MinValue;
        lastDetectRiderTitlesCollisions = DateTime.MinValue;

        FollowedRider = null;

        videoPlaybackSpeed = 0.0f;

        // Optical flow needs the original video size and displacement from the metadata before
        // playback can be set up.
        if (HasVideo && routeData.useOpticalFlow)
        {
            string videoUrl = routeData.videoUrl;
            StartCoroutine
            (
                DownloadManager.LoadRouteVideoInfoCoroutine(videoUrl, (videoInfo, error) =>
                {
                    if (videoInfo != null)
                    {
                        logger.Debug("Video metadata loaded.");
                        videoInterpolator.videoResolution = new Vector2Int(videoInfo.ow, videoInfo.oh);
                        videoInterpolator.displacement = videoInfo.di;
                        InitializeAfterVideoInfoLoaded();
                    }
                    else
                    {
                        logger.Debug("Video matadata loading failed.");

                        // When a streamed video has no metadata, the code falls back to the same
                        // URL with the _ar.mp4 suffix replaced by .mp4 and turns optical flow off.
                        // For example, route_ar.mp4 becomes route.mp4. A downloaded file without
                        // metadata is fatal instead.
                        if (VideoSource == VideoSource.Stream)
                        {
                            routeData.videoUrl = routeData.videoUrl.Replace("_ar.mp4", ".mp4");
                            routeData.useOpticalFlow = false;
                            InitializeAfterVideoInfoLoaded();
                        }
                        else
                        {
                            uiContainer.ShowErrorDialog("Video metadata loading error.", () => { messagingController.Quit(); });
                            Initializing = false;
                        }
                    }
                }, 1)
            ) ;
        }
        else
        {
            InitializeAfterVideoInfoLoaded();
        }
    }

    /// <summary>
    /// Starts video preparation, creates the map and road signs, adjusts the route meshes, and then
    /// marks the controller as initialized. Playback itself begins in the prepareCompleted handler.
    /// </summary>
    private void InitializeAfterVideoInfoLoaded()
    {
        if (HasVideo)
        {
            videoInterpolator.enabled = true;

            // Loading time is measured from here for LoadingVideo's 15-second timeout.
            // lastRenderedFrame is reset so that UpdateCamera does not snap to a frame from the
            // previous route.
            videoInitTimeStart = DateTime.UtcNow;
            loadingVideoInner = true;
            lastRenderedFrame = 0;

            videoPlayer.gameObject.SetActive(true);

            videoPlayer.url = routeData.videoUrl;
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.frameReady += VideoPlayer_frameReady;
            videoPlayer.prepareCompleted += VideoPlayer_prepareCompleted;
            videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
            videoPlayer.errorReceived += VideoPlayer_ErrorReceived;
            videoPlayer.Prepare();

            // Turning the video on also shows every existing rider model and the road signs.
            SetVideoActive(true);
        }

        // The map is always created, but it is shown only when there is no video, so video routes
        // start in video view.
        GameObject mapGameObject = Instantiate(mapPrefab, transform);
        mapGameObject.name = "Map";
        mapController = mapGameObject.GetComponent<MapController>();
        mapController.Initialize(this);
        SetMapActive(!HasVideo);

        if (IsAR)
        {
            GameObject roadSignGameObject = Instantiate(roadSignControllerPrefab, transform);
            roadSignController = roadSignGameObject.GetComponent<RoadSignController>();
            roadSignController.Initialize(this);
        }

        uiContainer.Initialize();

        // Every child renderer stops casting shadows. Only RouteMesh# meshes are switched to the
        // shadow-receiving depth material and extended below.
        zDepthMaterial.SetFloat("_Transparency", 0.0f);
        MeshRenderer[] meshRenderers = route.GetComponentsInChildren<MeshRenderer>();
        foreach (var meshRenderer in meshRenderers)
        {
            meshRenderer.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;

            if (meshRenderer.gameObject.name.StartsWith("RouteMesh#"))
            {
                // Change Z-Depth Shadows shader
                meshRenderer.GetComponent<MeshRenderer>().material = zDepthShadowsMaterial;

                // Add some extra spikes to the mesh for shadows to always have something to fall on
                Mesh mesh = meshRenderer.gameObject.GetComponent<MeshFilter>().sharedMesh;
                // uv2.y of each even vertex holds a frame index. The loop rebuilds vertex pairs
                // and adds one extra vertex per pair, so vlen vertices grow to vlen + vlen/2. For
                // example, 100 vertices become 150, and the index buffer doubles to make room for
                // the new triangles.
                Vector2[] uv = mesh.uv2;
                Vector3[] vertices = mesh.vertices;
                int vlen = vertices.Length;
                Array.Resize(ref vertices, vlen + vlen / 2);
                int[] indices = mesh.GetIndices(0);
                int ilen = indices.Length;
                Array.Resize(ref indices, 2 * ilen);
                for (var i = 0; i < vlen; i += 2)
                {
                    // Round-tripping the frame through distance yields the fractional frame at
                    // which the camera pose is sampled, using the filtered camera positions.
                    int frameIndex = (int)uv[i].y;
                    float height = Route.GetDistanceForFrame(frameIndex);
                    float f = Route.GetFrameForDistance(height);
                    Quaternion rot = Route.GetCameraRotation(f);
                    Vector3 pos = Route.GetCameraPosition(f, Route.filteredCameraPositions);
                    float offsetMult = 0.96f; // to prevent at pitch z-fighting
                    // Both original vertices of a pair move to just under the camera path, at 0.96
                    // of routeYOffset. The second is pushed right by twice the route scale, and
                    // the extra vertex is pushed left by four times the scale.
                    vertices[i] = pos + rot * (Vector3.up * -Route.routeYOffset * offsetMult);
                    vertices[i + 1] = pos + rot * (Vector3.right * Route.scale * 2 + Vector3.up * -Route.routeYOffset * offsetMult);
                    vertices[i / 2 + vlen] = pos + rot * (Vector3.left * Route.scale * 4 + Vector3.up * -Route.routeYOffset * offsetMult);
                    // For each pair after the first, two triangles are added. One is (i, i-2,
                    // previous extra vertex) and the other is (i, previous extra vertex, current
                    // extra vertex). For example, i=4 writes six indices starting at ilen+6 and
                    // uses extra vertices vlen+1 and vlen+2.
                    if (i > 0)
                    {
                        indices[ilen + (i / 2 - 1) * 6] = i + 0;
                        indices[ilen + (i / 2 - 1) * 6 + 1] = i - 2;
                        indices[ilen + (i / 2 - 1) * 6 + 2] = i / 2 + vlen - 1;
                        indices[ilen + (i / 2 - 1) * 6 + 3] = i + 0;
                        indices[ilen + (i / 2 - 1) * 6 + 4] = i / 2 + vlen - 1;
                        indices[ilen + (i / 2 - 1) * 6 + 5] = i / 2 + vlen;
                    }
                }
                // The bounds are recalculated because the vertices moved. Otherwise culling would
                // keep using the old extent.
                mesh.vertices = vertices.ToArray();
                mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
                mesh.RecalculateBounds();

                // Disable MeshCollider for additional back face
                MeshCollider collider = meshRenderer.gameObject.GetComponent<MeshCollider>();
                // The mesh collider is removed from each extended route mesh.
                Destroy(collider);
            }
        }

        // The offset is set here once and again every AR Update, so a change to the video
        // smoothing setting takes effect while riding.
        SetFrameOffsetToUse();

        Initialized = true;
        Initializing = false;
    }

    /// <summary>
    /// Stores the array and replaces each split's results with a copy ordered by position. Records
    /// then reads the first place from the last split.
    /// </summary>
    public void SetSplits(SplitResult[] splits)
    {
        Splits = splits;
        foreach (SplitResult splitResult in splits)
        {
            splitResult.results = splitResult.results.OrderBy(r => r.position).ToArray();
        }
    }

    /// <summary>
    /// Optical flow with video smoothing uses one extra frame of offset. For example, frameOffset 2
    /// becomes 3, which moves CameraFrame back one more frame.
    /// </summary>
    private void SetFrameOffsetToUse()
    {
        route.FrameOffsetInUse = routeData.useOpticalFlow && settingsController.Settings.videoSmooth ? (route.frameOffset + 1) : route.frameOffset;
    }

    /// <summary>
    /// Every decoded frame records its index for UpdateCamera. Until the interpolator is ready,
    /// each frame also retries SetResolution, which returns early while the player is unprepared or
    /// has no texture.
    /// </summary>
    private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx)
    {
        if (route == null)
        {
            return;
        }
        lastRenderedFrame = (int)frameIdx;
        if (!videoInterpolator.Initialized)
        {
            SetResolution(settingsController.Settings.graphicsQualityLevel);
        }
    }

    /// <summary>
    /// A finished seek restarts both the 5-second seek lock and the 0.1-second speed-change lock,
    /// so playback speed is not changed straight after a jump.
    /// </summary>
    private void VideoPlayer_seekCompleted(VideoPlayer source)
    {
        lastSeekFinished = DateTime.UtcNow;
        lastPlaybackSpeedChange = DateTime.UtcNow;
    }

    /// <summary>
    /// Playback starts at half speed as soon as preparation ends, so frames are decoded while
    /// loading. UpdateVideoPlayback leaves the video running while loadingVideoInner is set.
    /// </summary>
    private void VideoPlayer_prepareCompleted(VideoPlayer source)
    {
        videoPlayer.playbackSpeed = 0.50f;
        PlayVideo();
    }

    /// <summary>
    /// Any player error shows a dialog whose only action quits through messagingController.
    /// </summary>
    private void VideoPlayer_ErrorReceived(VideoPlayer source, string message)
    {
        logger.Error("VideoPlayer error: {0}", message);
        uiContainer.ShowErrorDialog("Video loading error.", () => { messagingController.Quit(); });
    }

    /// <summary>
    /// Picks a full-screen resolution that matches the video's aspect ratio. Each candidate must be
    /// between 800 pixels wide and the video width. The grade, normally the quality level 0 to 2,
    /// chooses among the candidates in Screen.resolutions order. Reaching the screen step clears
    /// the loading flag, even if no resolution matches.
    /// </summary>
    public void SetResolution(int grade)
    {
        if (!videoPlayer.isPrepared)
        {
            return;
        }

        Texture texture = videoPlayer.texture;
        if (!texture)
        {
            return;
        }

        // The LOD cap comes from the settings quality level rather than from grade. Levels 0, 1
        // and 2 map to maximumLODLevel 2, 1 and 1.
        int[] qsLevels = { 2, 1, 1 };
        QualitySettings.maximumLODLevel = qsLevels[settingsController.Settings.graphicsQualityLevel];

        loadingVideoInner = false;

        Vector2Int videoResolution = new Vector2Int(texture.width, texture.height);
        // Without optical flow, the decoded texture size becomes the interpolator's resolution.
        // With it, the metadata size loaded earlier is kept and used for matching.
        videoInterpolator.CanInterpolate = routeData.useOpticalFlow;
        if (!videoInterpolator.CanInterpolate)
        {
            videoInterpolator.videoResolution = videoResolution;
        }
        else
        {
            videoResolution = videoInterpolator.videoResolution;
        }
        // Ratios are compared after rounding to two decimals. For example, 1920x1080 and 1280x720
        // both give 1.78 and match.
        float aspectRatio = (float)Math.Round((float)videoResolution.x / (float)videoResolution.y, 2);
        
        List<Resolution> resolutions = new List<Resolution>();
        foreach (Resolution res in Screen.resolutions)
        {
            if (res.width < 800)
            {
                continue;
            }
            if (res.width > videoResolution.x)
            {
                continue;
            }
            if ((float)Math.Round((float)res.width / (float)res.height, 2) == aspectRatio)
            {
                resolutions.Add(res);
            }
        }

        // With no matching mode the screen is left unchanged.
        if (resolutions.Count == 0)
        {
            return;
        }
        // grade becomes an index: one match gives index 0, and two matches give 1 for any grade
        // above 0. With more matches, grade 2 takes the last entry and grade 1 the middle. For
        // example, 5 matches with grade 1 gives index 2.
        if (resolutions.Count == 1)
        {
            grade = 0;
        }
        else if (resolutions.Count == 2)
        {
           grade = grade > 0 ? 1 : 0;
        }
        else if (resolutions.Count > 2)
        {
            if (grade == 2)
            {
                grade = resolutions.Count - 1;
            }
            else if (grade == 1)
            {
                grade = resolutions.Count / 2;
            }
        }
        Resolution resolution = resolutions[grade];
        Screen.SetResolution(resolution.width, resolution.height, true);
    }

    /// <summary>
    /// Ignored unless initialized, and ignored on repeated calls. An AR route whose scene is loaded
    /// unloads it asynchronously and finishes in the sceneUnloaded handler. Other cases finish at
    /// once.
    /// </summary>
    public void Destroy()
    {
        if (!Initialized || Destroying)
        {
            return;
        }
        Destroying = true;

        // When an AR Route was already in the scene and no route scene was loaded, the Route
        // object is left in place and only the controller's own objects are torn down.
        if (IsAR)
        {
            if (SceneManager.GetSceneByName(RouteSceneName).isLoaded)
            {
               SceneManager.UnloadSceneAsync(RouteSceneName);
            }
            else
            {
                DestroyAfterSceneUnloaded();
            }
        }
        else
        {
            // The non-AR path destroys the Route object.
            Destroy(route.gameObject);
            DestroyAfterSceneUnloaded();
        }
    }

    private void SceneManager_SceneUnloaded(Scene scene)
    {
        if (scene.name == RouteSceneName)
        {
            DestroyAfterSceneUnloaded();
        }
    }

    /// <summary>
    /// Releases everything that initialization created, and only then clears Initialized, so
    /// Initialize can run again for a new route.
    /// </summary>
    private void DestroyAfterSceneUnloaded()
    {
        // Unload(true) also unloads objects already loaded from the bundle. UnloadUnusedAssets
        // then frees assets that are no longer referenced.
        if (assetBundle != null)
        {
            assetBundle.Unload(true);
            assetBundle = null;

            Resources.UnloadUnusedAssets();
        }

        // Handlers are detached so that a later Initialize, which attaches them again, does not
        // receive double events.
        if (HasVideo)
        {
            videoPlayer.Stop();
            videoPlayer.frameReady -= VideoPlayer_frameReady;
            videoPlayer.prepareCompleted -= VideoPlayer_prepareCompleted;
            videoPlayer.seekCompleted -= VideoPlayer_seekCompleted;
            videoPlayer.errorReceived -= VideoPlayer_ErrorReceived;
        }

        videoInterpolator.enabled = false;

        Destroy(mapController.gameObject);

        if (roadSignController != null)
        {
            Destroy(roadSignController.gameObject);
        }

        trainingPagerController.DestroyPages();
        uiContainer.Destroy();
        // Reset removes ghost, net and virtual riders together with their models, and clears
        // FollowedRider.
        Reset();
        route = null;
        Splits = null;

        // Forcing a collection and waiting for finalizers runs on the main thread, so this step
        // can stall a frame.
        GC.Collect();
        GC.WaitForPendingFinalizers();

        Initialized = false;
        Destroying = false;
    }

    /// <summary>
    /// Base reset state is cleared first, then every non-real rider is disposed and its model
    /// destroyed.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        FollowedRider = null;
        RemoveGhostRiders();
        RemoveNetRiders();
        RemoveVirtualRiders();
    }

    /// <summary>
    /// Each frame handles the finish, converts video time to a frame, and, on AR routes, moves the
    /// camera, rider models and ghosts. Resistance and video playback are then updated for every
    /// route type.
    /// </summary>
    protected override void Update()
    {
        if (!Initialized)
        {
            return;
        }

        base.Update();

        // At the finish, a race ends the ride once. A normal ride is paused instead, and auto
        // resume is refused there.
        if (MainRider != null && MainRider.IsAtFinish)
        {
            if (RaceMode)
            {
                if (!Training.IsFinished)
                {
                    FinishRide();
                }
            }
            else if (!Training.IsPaused)
            {
                PauseRide();
            }
        }

        // Once the interpolator is ready, the screen resolution is set during loading. The
        // interpolator is then placed 0.1 beyond the camera's near clip plane so that it renders
        // in front of the scene.
        if (HasVideo)
        {
            if (loadingVideoInner && videoInterpolator.Initialized)
            {
                SetResolution(settingsController.Settings.graphicsQualityLevel);
            }

            prevVideoFrame = VideoFrame;
            VideoFrame = VideoTime * route.VideoFps;
            videoInterpolator.transform.localPosition = new Vector3(0.0f, 0.0f, Camera.main.nearClipPlane + MinVideoPlaybackChangeInterval);
        }

        // The camera pose comes from CameraFrame, so it must be updated before the rider checks
        // that use the camera's route distance.
        if (IsAR)
        {
            SetFrameOffsetToUse();
            UpdateCamera();

            // The followed rider's model is visible only in video view and when the camera sits
            // behind it. With Me the camera is inside the rider, so the model is hidden.
            if (FollowedRider != null)
            {
                float cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);
                bool followedRiderVisible = (cameraFollowDistance > 0.0f && IsVideoActive);
                RouteRiderController followedRiderController = realRiderControllers[FollowedRider.ID];
                followedRiderController.gameObject.SetActive(followedRiderVisible);
            }

            UpdateGhostRiders();

            float cameraDistance = route.GetDistanceForFrame(CameraFrame);

            DetectRidersCollisions(cameraDistance);
            CheckRidersGameObjectsEnable(cameraDistance);

            // Title occlusion is expensive, so it runs only after more than 2 seconds.
            TimeSpan ts1 = DateTime.UtcNow.Subtract(lastDetectRiderTitlesCollisions);
            if (ts1.TotalSeconds > 2.0f)
            {
                DetectRiderTitlesCollisions();
            }
        }

        UpdateResistance();
        UpdateVideoPlayback();
    }

    /// <summary>
    /// The base LateUpdate runs only after initialization has completed.
    /// </summary>
    protected override void LateUpdate()
    {
        if (!Initialized)
        {
            return;
        }

        base.LateUpdate();
    }

    /// <summary>
    /// Background ticks keep sending slope or pause power while the main loop is not updating.
    /// </summary>
    protected override void UpdateOnBackground()
    {
        base.UpdateOnBackground();

        UpdateResistance();
    }

    /// <summary>
    /// Moves the main camera to the pose stored for CameraFrame and applies that frame's
    /// projection, so the 3D scene lines up with the video frame on screen.
    /// </summary>
    private void UpdateCamera()
    {
        double ts = UnixTimestamp.Now;

        // Snaps to the last decoded frame when the computed frame is more than 10 frames away. For
        // example, computed frame 250 against decoded frame 200 becomes 200.
        if (Math.Abs(VideoFrame - lastRenderedFrame) > 10) // fix seek bug
        {
            VideoFrame = lastRenderedFrame;
        }

        route.SetCameraTransform(CameraFrame, Camera.main.transform);
        route.SetCameraProjection(CameraFrame, Camera.main, false);

        updateCameraTimestamp = ts;
    }

    /// <summary>
    /// Sends a message only when at least one second has passed since the last message of the same
    /// type. A running ride gets slope messages, and a paused ride gets the fixed pause power of
    /// 100.
    /// </summary>
    private void UpdateResistance()
    {
        if (Training.IsRunning)
        {
            double ts = messagingController.IntervalFromLastMessageSend("set_slope");
            if (ts >= 1.0f)
            {
                SendSlope();
            }
        }
        if (Training.IsPaused)
        {
            double ts = messagingController.IntervalFromLastMessageSend("set_power");
            if (ts >= 1.0f)
            {
                SendPower(PausePowerResistance);
            }
        }
    }

    /// <summary>
    /// While the ride runs in video view, the computed speed either plays the video or pauses it at
    /// 0. When the ride is not running, the video pauses unless it is still loading, so the
    /// half-speed preparation playback continues.
    /// </summary>
    private void UpdateVideoPlayback()
    {
        if (HasVideo && IsVideoActive && Training.IsRunning)
        {
            UpdateVideoPlaybackSpeed(FollowedRider);
            if (videoPlaybackSpeed > 0.0f)
            {
                videoPlayer.playbackSpeed = videoPlaybackSpeed;
                PlayVideo();
            }
            else
            {
                PauseVideo();
                logger.Debug("Video paused - playback speed was set to 0");
            }
        }
        else if (!loadingVideoInner)
        {
            PauseVideo();
        }
    }

    /// <summary>
    /// Sets the flag and shows or hides every rider model, the main rider's included, plus the road
    /// signs. It has no effect on routes without video.
    /// </summary>
    public void SetVideoActive(bool active)
    {
        if (!HasVideo)
        {
            return;
        }

        IsVideoActive = active;

        Dictionary<int, RouteRiderController> riderControllers = GetAllRiderControllers();
        foreach (var riderController in riderControllers.Values)
        {
            riderController.gameObject.SetActive(active);
        }

        if (roadSignController != null)
        {
            roadSignController.SetActive(active);
        }
    }

    public void SetMapActive(bool active)
    {
        if (mapController != null)
        {
            mapController.SetActive(active);
        }
    }

    /// <summary>
    /// Each net, ghost and virtual rider is updated under the inherited backgroundLock, one rider
    /// per lock.
    /// </summary>
    protected override void UpdateRiders()
    {
        base.UpdateRiders();

        foreach (var rider in netRiders.Values)
        {
            lock (backgroundLock)
            {
                rider.Update();
                rider.LateUpdate();
            }
        }

        foreach (var rider in ghostRiders.Values)
        {
            lock (backgroundLock)
            {
                rider.Update();
                rider.LateUpdate();
            }
        }

        foreach (var rider in virtualRiders.Values)
        {
            lock (backgroundLock)
            {
                rider.Update();
                rider.LateUpdate();
            }
        }
    }

    /// <summary>
    /// Limits the number of rider models shown. Only riders between 10 behind the camera and 500
    /// ahead are candidates, ordered by route distance, and the first 50, 30 or 15 are shown for
    /// quality levels 2 or higher, 1 and 0. The main rider is left to Update.
    /// </summary>
    private void CheckRidersGameObjectsEnable(float cameraDistance)
    {
        if (!IsVideoActive)
        {
            return;
        }

        // A negative interval, when the clock moves backwards, does not block the check.
        TimeSpan ts1 = DateTime.UtcNow.Subtract(lastRiderGameObjectEnableCheck);
        if (ts1.TotalSeconds >= 0.0f && ts1.TotalSeconds <= 0.3f)
        {
            return;
        }
        lastRiderGameObjectEnableCheck = DateTime.UtcNow;

        IEnumerable<RouteRiderController> collection = GetAllRiderControllers().Values.Where(x => x.Rider != MainRider);
        List<RouteRiderController> riderControllers = new List<RouteRiderController>();

        foreach (var riderController in collection)
        {
            // For example, with the camera at 1000, riders strictly between 990 and 1500 are
            // candidates. All other models are hidden at once.
            bool active = riderController.Rider.RouteDistance > cameraDistance - 10.0f && riderController.Rider.RouteDistance < cameraDistance + 500.0f;
            if (active)
            {
                riderControllers.Add(riderController);
            }
            else
            {
                riderController.gameObject.SetActive(false);
            }
        }
        // Ascending order puts the riders just behind and nearest ahead of the camera first, so
        // they keep their models when the cap cuts off the list.
        riderControllers.Sort(delegate (RouteRiderController a, RouteRiderController b)
        {
            return a.Rider.RouteDistance.CompareTo(b.Rider.RouteDistance);
        });

        int maxCount = 50;
        if (settingsController.Settings.graphicsQualityLevel == 1)
        {
            maxCount = 30;
        }
        else if (settingsController.Settings.graphicsQualityLevel == 0)
        {
            maxCount = 15;
        }

        for (int i = 0; i < riderControllers.Count; i++)
        {
            riderControllers[i].gameObject.SetActive(i < maxCount);
        }
    }

    /// <summary>
    /// Moves riders near the camera sideways so that they do not overlap. Riders are sorted by
    /// lane, and within a lane the one further ahead comes first. Each rider is then pushed past
    /// every rider earlier in the list that it collides with.
    /// </summary>
    private void DetectRidersCollisions(float cameraDistance)
    {
        // Only riders from 50 behind to 200 ahead of the camera that have not finished take part.
        // Everyone else keeps their current lane.
        List<RouteRiderController> riderControllers = new List<RouteRiderController>(GetAllRiderControllers().Values.Where(x => x.Rider.RouteDistance > cameraDistance - 50.0f && x.Rider.RouteDistance < cameraDistance + 200.0f && !x.Rider.IsAtFinish));
        riderControllers.Sort(delegate (RouteRiderController r1, RouteRiderController r2)
        {
            int val = r1.Lane.CompareTo(r2.Lane);
            if (val == 0)
            {
                val = r2.Rider.RouteDistance.CompareTo(r1.Rider.RouteDistance);
            }
            return val;
        });

        float maxLane = 0.0f;

        for (int i = 0;  i < riderControllers.Count; i++)
        {
            RouteRiderController riderController = riderControllers[i];
            // targetLane starts at 0, so a rider with no collision drifts back to lane 0.
            float targetLane = 0.0f;
            for (int j = i - 1; j >= 0; j--)
            {
                RouteRiderController riderController2 = riderControllers[j];
                // A positive parameter is the lane gap needed to clear the other rider. The target
                // is the highest lane that clears all of them.
                float collisionParameter = riderController.GetCollisionParameter(riderController2);
                if (collisionParameter > 0.0f)
                {
                    float riderLane = riderController2.Lane + collisionParameter;
                    targetLane = Mathf.Max(riderLane, targetLane);
                }
            }

            // The lane speed changes by 5 per second toward the target and is capped at the larger
            // of 1 and the remaining distance. On reaching the target, the speed decays back to 0.
            float laneChangeMaxVistorSpeed = Math.Max(1.0f, Math.Abs(targetLane - riderController.Lane));

            if (targetLane > riderController.Lane)
            {
                riderController.LaneChangeVector = Mathf.Clamp(riderController.LaneChangeVector + Time.deltaTime * 5.0f, -laneChangeMaxVistorSpeed, laneChangeMaxVistorSpeed);
            }
            else if (targetLane < riderController.Lane)
            {
                riderController.LaneChangeVector = Mathf.Clamp(riderController.LaneChangeVector - Time.deltaTime * 5.0f, -laneChangeMaxVistorSpeed, laneChangeMaxVistorSpeed);
            }
            else if (riderController.LaneChangeVector > 0.0f)
            {
                riderController.LaneChangeVector = Mathf.Clamp(riderController.LaneChangeVector - Time.deltaTime * 5.0f, 0.0f, laneChangeMaxVistorSpeed);
            }
            else if (riderController.LaneChangeVector < 0.0f)
            {
                riderController.LaneChangeVector = Mathf.Clamp(riderController.LaneChangeVector + Time.deltaTime * 5.0f, -laneChangeMaxVistorSpeed, 0.0f);
            }

            // The new lane is clamped between the old lane and the target, so a rider never
            // overshoots.
            riderController.Lane = Mathf.Clamp(riderController.Lane + riderController.LaneChangeVector * Time.deltaTime, Math.Min(riderController.Lane, targetLane), Math.Max(riderController.Lane, targetLane));
            maxLane = Mathf.Max(riderController.Lane, maxLane);
        }

        // Lanes are narrowed once they go past 5. For example, a maximum lane of 7 gives a width
        // of 0.7 × 5/7 = 0.5.
        float laneWidth = DefaultLaneWidth;
        if (maxLane != 0.0f)
        {
            laneWidth *= Mathf.Min(5.0f / maxLane, 1.0f);
        }
        for (int i = 0; i < riderControllers.Count; i++)
        {
            RouteRiderController riderController = riderControllers[i];
            riderController.LaneWidth = laneWidth;
        }

        // Riders near the camera get a sideways LaneCamera of 0.2 × (10 − gap). For example, a gap
        // of 0 gives 2, a gap of 5 gives 1, and a gap of 10 or more gives 0.
        for (int i = 0; i < riderControllers.Count; i++)
        {
            RouteRiderController riderController = riderControllers[i];
            float riderCameraDistance = Math.Abs(riderController.Rider.RouteDistance - cameraDistance);
            float meForce = 10.0f;
            float meRadius = 2.0f;
            riderController.LaneCamera = Math.Max(meRadius / meForce * (meForce - riderCameraDistance), 0.0f);
        }
    }

    /// <summary>
    /// Shows a rider's name only when its title is in front of the camera, inside the viewport, and
    /// is the first thing on the title layer that a ray from the camera hits. Titles hidden behind
    /// other titles turn off.
    /// </summary>
    private void DetectRiderTitlesCollisions()
    {
        foreach (RouteRiderController riderController in GetAllRiderControllers().Values)
        {
            if (riderController.nameGameObject == null)
            {
                continue;
            }

            bool showTitle = false;

            Vector3 riderControllerNamePosition = riderController.nameGameObject.transform.position;
            Vector3 riderControllerNamePositionVP = Camera.main.WorldToViewportPoint(riderControllerNamePosition);

            bool inView = riderControllerNamePositionVP.x > 0.0f && riderControllerNamePositionVP.x < 1.0f && riderControllerNamePositionVP.y > 0.0f && riderControllerNamePositionVP.y < 1.0f && riderControllerNamePositionVP.z > 0.0f;
            float cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);
            if (inView)
            {
                // The followed rider's title is skipped in Me view, where the camera sits at that
                // rider.
                if (FollowedRider != riderController.Rider || cameraFollowDistance != 0.0f)
                {
                    Vector3 origin = Camera.main.transform.position;
                    Vector3 dir = riderControllerNamePosition - origin;
                    Ray ray = new Ray(origin, dir);
                    float maxDistance = 501.0f * route.scale;
                    RaycastHit hitInfo;
                    // The ray reaches 501 route-scale units, a little past the 500 ahead at which
                    // models stop being shown.
                    if (Physics.Raycast(ray, out hitInfo, maxDistance, riderController.titleLayerMask))
                    {
                        showTitle = hitInfo.transform == riderController.nameGameObject.transform;
                    }
                }
            }

            riderController.showTitle = showTitle;
        }

        lastDetectRiderTitlesCollisions = DateTime.UtcNow;
    }

    /// <summary>
    /// Keeps the camera at the rider's distance minus the follow distance. Large gaps are closed by
    /// seeking. Otherwise, at most every 0.1 seconds, it predicts one second ahead and changes
    /// speed only if the gap would grow. The new speed is based on the rider's speed against the
    /// video's speed, plus a correction for half the frame gap.
    /// </summary>
    private void UpdateVideoPlaybackSpeed(IRouteRider rider)
    {
        if (rider == null)
        {
            return;
        }

        float riderFrame = route.GetFrameForDistance(rider.RouteDistance);
        float cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);
        float riderRouteCameraDistance = Math.Max(0.0f, rider.RouteDistance - cameraFollowDistance);
        // The follow distance shrinks the frame margin. For example, Near gives 40 − 12 = 28, so
        // with the rider at frame 1000, a camera frame above 1028 seeks back.
        float maxCameraDistanceError = MaxCameraDistanceError - cameraFollowDistance * 2.0f;

        if (CameraFrame > riderFrame + maxCameraDistanceError)
        {
            SkipVideoToDistance(riderRouteCameraDistance);
            return;
        }

        float cameraRouteDistance = route.GetDistanceForFrame(CameraFrame);
        float cameraDistanceError = riderRouteCameraDistance - cameraRouteDistance;

        // The same 40 limit, measured in route distance, triggers a seek when the camera is too
        // far behind or ahead.
        if (Math.Abs(cameraDistanceError) > MaxCameraDistanceError)
        {
            SkipVideoToDistance(riderRouteCameraDistance);
            return;
        }

        TimeSpan ts1 = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange);
        if (ts1.TotalSeconds >= 0.0f && ts1.TotalSeconds < MinVideoPlaybackChangeInterval)
        {
            return;
        }

        // One second ahead, the target moves by the rider's speed and the camera by the current
        // playback speed times VideoFps frames.
        float timeDelta = 1.0f;
        float riderSpeedDelta = timeDelta * rider.Speed;

        float futureCameraDistance = riderRouteCameraDistance + riderSpeedDelta;

        float futureCameraFrame = CameraFrame + timeDelta * videoPlaybackSpeed * route.VideoFps;
        float futureCameraRouteDistance = route.GetDistanceForFrame(futureCameraFrame);

        float futureCameraDistanceError = futureCameraDistance - futureCameraRouteDistance;

        // When the gap would shrink anyway, the current speed is kept, which avoids constant small
        // changes.
        if (Math.Abs(futureCameraDistanceError) > Math.Abs(cameraDistanceError))
        {
            // For example, a rider speed of 8 over a stretch filmed at average video speed 10
            // gives 0.8. A camera 15 frames behind at 30 fps adds 7.5/30 = 0.25, for a playback
            // speed of 1.05.
            float riderFrameInSecond = route.GetFrameForDistance(rider.RouteDistance + riderSpeedDelta);
            float videoSpeed = route.AverageVideoSpeed(riderFrame, riderFrameInSecond);
            float playbackSpeed = videoSpeed != 0.0f ? (rider.Speed / videoSpeed) : 0.0f;

            // The name says distance, but the value is the frame number of the camera's target
            // distance, so diffFromCamera counts frames.
            float cameraFrameRouteDistance = route.GetFrameForDistance(riderRouteCameraDistance);
            float diffFromCamera = cameraFrameRouteDistance - CameraFrame;
            playbackSpeed += (diffFromCamera / 2.0f) / route.VideoFps;

            // The cap rises with quality, from 1.5 at level 0 to 3.5 at level 2, and the speed
            // never drops below 0.
            float maxPlaybackSpeed = MaxPlaybackSpeed;
            maxPlaybackSpeed += settingsController.Settings.graphicsQualityLevel;
            playbackSpeed = Mathf.Clamp(playbackSpeed, 0.0f, maxPlaybackSpeed);

            // Only a real change restarts the 0.1-second change lock.
            if (playbackSpeed != videoPlaybackSpeed)
            {
                videoPlaybackSpeed = playbackSpeed;
                lastPlaybackSpeedChange = DateTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// The 5-second lock counts from the last finished seek, so seeks that are still running do not
    /// start it. A blocked call is dropped rather than queued.
    /// </summary>
    public void SkipVideoToFrame(long frame)
    {
        // avoid bug in Unity video player - skipping video and video freezing
        TimeSpan ts1 = DateTime.UtcNow.Subtract(lastSeekFinished);
        if (ts1.TotalSeconds >= 0.0f && ts1.TotalSeconds < MinVideoSkipInterval)
        {
            return;
        }

        // Frames convert to seconds. For example, frame 300 at 30 fps sets the time to 10 seconds.
        videoPlayer.time = (double)frame / (double)route.VideoFps;
    }

    /// <summary>
    /// The fractional frame is truncated before seeking.
    /// </summary>
    public void SkipVideoToDistance(float distance)
    {
        float frame = route.GetFrameForDistance(distance);
        SkipVideoToFrame((int)frame);
    }

    /// <summary>
    /// The statistics page is added once the base ride has started.
    /// </summary>
    public override void StartRide()
    {
        base.StartRide();
        trainingPagerController.AddStatisticsPage();
    }

    /// <summary>
    /// Race rides cannot be paused. This also covers the auto pause path and Update's pause at the
    /// finish.
    /// </summary>
    public override void PauseRide()
    {
        if (RaceMode)
        {
            return;
        }

        base.PauseRide();
    }

    public override void ResumeRide()
    {
        base.ResumeRide();
    }

    public override void FinishRide()
    {
        base.FinishRide();
    }

    /// <summary>
    /// Real and virtual riders return to the start, while net riders keep their positions. The
    /// ghosts are removed, and UpdateGhostRiders recreates them after the main rider covers 100
    /// again.
    /// </summary>
    public void RestartTraining()
    {
        foreach (var rider in realRiders.Values)
        {
            rider.BackToStart();
        }
        foreach (var rider in virtualRiders.Values)
        {
            rider.BackToStart();
        }

        RemoveGhostRiders();
        ResumeRide();
    }

    /// <summary>
    /// The rider is bound to the training and route before the base adds it. Only after a
    /// successful add does it get a color, an AR model and the follow role.
    /// </summary>
    public override bool AddRealRider(RouteRealRider rider)
    {
        rider.Initialize(Training, route);
        bool added = base.AddRealRider(rider);
        if (added)
        {
            // The main rider always gets MainRiderColor. Other riders get the least used palette
            // color.
            rider.Color = (rider == MainRider ? MainRiderColor : GetNextRiderColor());
            if (IsAR)
            {
                GameObject riderGameObject = Instantiate(rider.Sex == Sex.M ? malePrefab : femalePrefab, transform);
                riderGameObject.SetActive(IsVideoActive);
                RouteRiderController riderController = riderGameObject.GetComponent<RouteRiderController>();
                riderController.Rider = rider;
                riderController.Lane = 0.0f;
                riderController.LaneWidth = DefaultLaneWidth;
                realRiderControllers.Add(rider.ID, riderController);
            }
            // Every successful add makes MainRider the followed rider again.
            FollowedRider = MainRider;
        }
        return added;
    }

    /// <summary>
    /// Also drops the rider's model and stops following it. The video then stops adjusting speed
    /// until another real rider is added.
    /// </summary>
    public override void RemoveRealRider(int ID)
    {
        base.RemoveRealRider(ID);
        if (realRiderControllers.TryGetValue(ID, out RouteRiderController riderController))
        {
            Destroy(riderController.gameObject);
            realRiderControllers.Remove(ID);
        }
        if (FollowedRider != null && FollowedRider.ID == ID)
        {
            FollowedRider = null;
        }
    }

    /// <summary>
    /// A second rider with the same UserID is rejected. Accepted riders are keyed by a newly
    /// generated ID, not by UserID.
    /// </summary>
    public bool AddNetRider(RouteNetRider rider)
    {
        if (GetNetRiderByUserID(rider.UserID) != null)
        {
            return false;
        }

        rider.ID = GenerateRiderId();
        rider.Color = GetNextRiderColor();
        netRiders.Add(rider.ID, rider);

        rider.Initialize(Training, route);

        if (IsAR)
        {
            GameObject riderGameObject = Instantiate(rider.Sex == Sex.M ? malePrefab : femalePrefab, transform);
            riderGameObject.SetActive(IsVideoActive);
            RouteRiderController riderController = riderGameObject.GetComponent<RouteRiderController>();
            riderController.Rider = rider;
            riderController.Lane = 0.0f;
            riderController.LaneWidth = DefaultLaneWidth;
            netRiderControllers.Add(rider.ID, riderController);
        }

        return true;
    }

    /// <summary>
    /// The rider is disposed before it is removed. A missing ID is ignored, and any model with that
    /// ID is destroyed on its own.
    /// </summary>
    public void RemoveNetRider(int ID)
    {
        RouteNetRider netRider = GetNetRider(ID);
        if (netRider != null)
        {
            netRider.Dispose();
            netRiders.Remove(ID);
        }

        if (netRiderControllers.TryGetValue(ID, out RouteRiderController riderController))
        {
            Destroy(riderController.gameObject);
            netRiderControllers.Remove(ID);
        }
    }

    /// <summary>
    /// Looks up the rider by UserID and removes it by its generated ID.
    /// </summary>
    public void RemoveNetRiderByUserID(int userID)
    {
        RouteNetRider netRider = GetNetRiderByUserID(userID);
        if (netRider != null)
        {
            RemoveNetRider(netRider.ID);
        }
    }

    /// <summary>
    /// Iterates over a copy of the keys, because RemoveNetRider changes the dictionary.
    /// </summary>
    public virtual void RemoveNetRiders()
    {
        List<int> keys = new List<int>(netRiders.Keys);
        foreach (int key in keys)
        {
            RemoveNetRider(key);
        }
    }

    public RouteNetRider GetNetRider(int ID)
    {
        netRiders.TryGetValue(ID, out RouteNetRider netRider);
        return netRider;
    }

    /// <summary>
    /// A linear search that returns the first match or null.
    /// </summary>
    public RouteNetRider GetNetRiderByUserID(int userID)
    {
        foreach (RouteNetRider netRider in netRiders.Values)
        {
            if (netRider.UserID == userID)
            {
                return netRider;
            }
        }
        return null;
    }

    public Dictionary<int, RouteNetRider> NetRiders
    {
        get
        {
            return netRiders;
        }
    }

    /// <summary>
    /// Never rejects a rider, and each call adds a new virtual rider under a new ID.
    /// </summary>
    public bool AddVirtualRider(VirtualRider rider)
    {
        rider.ID = GenerateRiderId();
        rider.Color = GetNextRiderColor();
        virtualRiders.Add(rider.ID, rider);

        rider.Initialize(Training, route);

        if (IsAR)
        {
            GameObject riderGameObject = Instantiate(rider.Sex == Sex.M ? malePrefab : femalePrefab, transform);
            riderGameObject.SetActive(IsVideoActive);
            RouteRiderController riderController = riderGameObject.GetComponent<RouteRiderController>();
            riderController.Rider = rider;
            riderController.Lane = 0.0f;
            riderController.LaneWidth = DefaultLaneWidth;
            virtualRiderControllers.Add(rider.ID, riderController);
        }

        return true;
    }

    /// <summary>
    /// Each removal disposes the virtual rider and destroys its model.
    /// </summary>
    public void RemoveVirtualRider(int ID)
    {
        VirtualRider virtualRider = GetVirtualRider(ID);
        if (virtualRider != null)
        {
            virtualRider.Dispose();
            virtualRiders.Remove(ID);
        }

        if (virtualRiderControllers.TryGetValue(ID, out RouteRiderController riderController))
        {
            Destroy(riderController.gameObject);
            virtualRiderControllers.Remove(ID);
        }
    }

    public virtual void RemoveVirtualRiders()
    {
        List<int> keys = new List<int>(virtualRiders.Keys);
        foreach (int key in keys)
        {
            RemoveVirtualRider(key);
        }
    }

    public VirtualRider GetVirtualRider(int ID)
    {
        virtualRiders.TryGetValue(ID, out VirtualRider virtualRider);
        return virtualRider;
    }

    public Dictionary<int, VirtualRider> VirtualRiders
    {
        get
        {
            return virtualRiders;
        }
    }

    /// <summary>
    /// IDs from all four rider kinds, ghosts included.
    /// </summary>
    public override List<int> GetAllRidersIds()
    {
        List<int> list = new List<int>();
        list.AddRange(RealRiders.Keys);
        list.AddRange(NetRiders.Keys);
        list.AddRange(VirtualRiders.Keys);
        list.AddRange(GhostRiders.Keys);
        return list;
    }

    /// <summary>
    /// Ghosts are left out unless asked for, so that callers can list only real, net and virtual
    /// riders.
    /// </summary>
    public List<IRouteRider> GetAllRouteRiders(bool addGhosts = false)
    {
        List<IRouteRider> list = new List<IRouteRider>();
        list.AddRange(RealRiders.Values);
        list.AddRange(NetRiders.Values);
        list.AddRange(VirtualRiders.Values);
        if (addGhosts)
        {
            list.AddRange(GhostRiders.Values);
        }
        return list;
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so this depends on IDs being unique across all
    /// rider kinds.
    /// </summary>
    public Dictionary<int, IRouteRider> GetAllRiders()
    {
        Dictionary<int, IRouteRider> dictionary = new Dictionary<int, IRouteRider>();
        foreach (var rider in realRiders.Values)
        {
            dictionary.Add(rider.ID, rider);
        }
        foreach (var rider in netRiders.Values)
        {
            dictionary.Add(rider.ID, rider);
        }
        foreach (var rider in virtualRiders.Values)
        {
            dictionary.Add(rider.ID, rider);
        }
        foreach (var rider in ghostRiders.Values)
        {
            dictionary.Add(rider.ID, rider);
        }
        return dictionary;
    }

    /// <summary>
    /// Builds a new map of all models on every call. It is used each frame by the lane, visibility
    /// and title checks.
    /// </summary>
    private Dictionary<int, RouteRiderController> GetAllRiderControllers()
    {
        Dictionary<int, RouteRiderController> dictionary = new Dictionary<int, RouteRiderController>();
        foreach (var riderController in realRiderControllers.Values)
        {
            dictionary.Add(riderController.Rider.ID, riderController);
        }
        foreach (var riderController in netRiderControllers.Values)
        {
            dictionary.Add(riderController.Rider.ID, riderController);
        }
        foreach (var riderController in virtualRiderControllers.Values)
        {
            dictionary.Add(riderController.Rider.ID, riderController);
        }
        foreach (var riderController in ghostRiderControllers.Values)
        {
            dictionary.Add(riderController.Rider.ID, riderController);
        }
        return dictionary;
    }

    /// <summary>
    /// A ghost copies the main rider's weight and bike weight. It gets an ID but no set color, so
    /// it gets the ghost model on AR routes.
    /// </summary>
    private GhostRider AddGhostRider()
    {
        GhostRider rider = new GhostRider()
        {
            ID = GenerateRiderId(),
            Name = "Ghost",
            Weight = MainRider.Weight,
            BikeWeight = MainRider.BikeWeight
        };
        ghostRiders.Add(rider.ID, rider);

        rider.Initialize(Training, route);

        if (IsAR)
        {
            GameObject riderGameObject = Instantiate(ghostPrefab, transform);
            riderGameObject.SetActive(IsVideoActive);
            RouteRiderController riderController = riderGameObject.GetComponent<RouteRiderController>();
            riderController.Rider = rider;
            riderController.Lane = 0.0f;
            riderController.LaneWidth = DefaultLaneWidth;
            ghostRiderControllers.Add(rider.ID, riderController);
        }

        return rider;
    }

    private void RemoveGhostRider(int ID)
    {
        GhostRider rider = GetGhostRider(ID);
        if (rider != null)
        {
            rider.Dispose();
            ghostRiders.Remove(ID);
        }

        if (ghostRiderControllers.TryGetValue(ID, out RouteRiderController riderController))
        {
            Destroy(riderController.gameObject);
            ghostRiderControllers.Remove(ID);
        }
    }

    private GhostRider GetGhostRider(int ID)
    {
        ghostRiders.TryGetValue(ID, out GhostRider ghostRider);
        return ghostRider;
    }

    public Dictionary<int, GhostRider> GhostRiders
    {
        get
        {
            return ghostRiders;
        }
    }

    private void RemoveGhostRiders()
    {
        List<int> keys = new List<int>(ghostRiders.Keys);
        foreach (int key in keys)
        {
            RemoveGhostRider(key);
        }
    }

    /// <summary>
    /// Runs a pair of ghosts that pace the main rider. Ghosts are removed when they are switched
    /// off, when there is no main rider, or within 100 of the route end. None appear in the first
    /// 100 of the route. Ghosts are only added in pairs and only removed all together, so the list
    /// always holds two.
    /// </summary>
    private void UpdateGhostRiders()
    {
        if (!showGhostRiders)
        {
            RemoveGhostRiders();
            return;
        }

        if (MainRider == null)
        {
            RemoveGhostRiders();
            return;
        }

        if (MainRider.RouteDistance + PausePowerResistance > route.Length)
        {
            RemoveGhostRiders();
            return;
        }

        if (MainRider.RouteDistance < PausePowerResistance)
        {
            return;
        }

        // Both new ghosts and retargeting need the main rider's power samples. Without them,
        // nothing changes.
        LinearSpline controlSampleSpline = MainRider.GetSamples(SampleType.Power);
        if (controlSampleSpline == null)
        {
            return;
        }

        if (ghostRiders.Count == 0)
        {
            GhostRider ghostRider1 = AddGhostRider();
            GhostRider ghostRider2 = AddGhostRider();

            // The first ghost starts 75 ahead of the main rider and the second 25 behind. Both
            // start at the rider's average power over the last 20 seconds of training time.
            ghostRider1.RouteDistance = MainRider.Distance + 75.0f;
            ghostRider2.RouteDistance = MainRider.Distance - 25.0f;

            double sampleTime = Training.TotalTime;
            float power = (float)controlSampleSpline.Average(sampleTime - 20.0f, sampleTime);
            ghostRider1.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
            ghostRider2.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));

            targetGhostPower1 = power;
            targetGhostPower2 = power;
        }
        else
        {
            // After sorting, ghostRider1 is the front ghost and ghostRider2 the rear one.
            List<GhostRider> rider = new List<GhostRider>(GhostRiders.Values);
            rider.Sort(delegate (GhostRider g1, GhostRider g2)
            {
                return g2.RouteDistance.CompareTo(g1.RouteDistance);
            });

            GhostRider ghostRider1 = rider[0];
            GhostRider ghostRider2 = rider[1];

            int aheadIndex = 0;
            // Overtaking the front ghost moves the rear ghost 100 ahead of it, and dropping behind
            // the rear ghost moves the front ghost 100 behind it. The swap keeps ghostRider1 as
            // the front ghost. aheadIndex records which of the two moves happened.
            if (MainRider.RouteDistance > ghostRider1.RouteDistance)
            {
                aheadIndex = 1;
                ghostRider2.RouteDistance = ghostRider1.RouteDistance + PausePowerResistance;
                GhostRider tmpGhostRider = ghostRider1;
                ghostRider1 = ghostRider2;
                ghostRider2 = tmpGhostRider;
            }
            else if (MainRider.RouteDistance < ghostRider2.RouteDistance)
            {
                aheadIndex = -1;
                ghostRider1.RouteDistance = ghostRider2.RouteDistance - PausePowerResistance;
                GhostRider tmpGhostRider = ghostRider1;
                ghostRider1 = ghostRider2;
                ghostRider2 = tmpGhostRider;
            }

            // Retargeting happens only on a leapfrog more than 5 seconds after the last one.
            TimeSpan ts1 = DateTime.UtcNow.Subtract(lastTargetGhostPowerUpdate);
            if (aheadIndex != 0 && ts1.TotalSeconds > 5)
            {
                bool sampleAtTimeFound;
                // A ghost with no current sample counts as 0 power.
                float ghostRider1Power = (float)ghostRider1.GetCurrentValue(SampleType.Power, out sampleAtTimeFound);
                if (!sampleAtTimeFound)
                {
                    ghostRider1Power = 0;
                }

                double sampleTime = Training.TotalTime;
                float power = (float)controlSampleSpline.Average(sampleTime - 20.0f, sampleTime);

                // The target is the midpoint of the ghost's power and the rider's 20-second
                // average, plus 5 after overtaking or minus 5 after dropping back, and never below
                // 0. For example, 200 and 220 after an overtake gives 215.
                float targetPower = Mathf.Lerp(ghostRider1Power, power, 0.5f) + 5.0f * aheadIndex;
                targetPower = Mathf.Max(0, targetPower);

                // After an overtake the new front ghost gets the target and the rear keeps the old
                // power. After a drop the reverse applies.
                if (aheadIndex > 0)
                {
                    targetGhostPower1 = targetPower;
                    targetGhostPower2 = ghostRider1Power;
                }
                else
                {
                    targetGhostPower1 = ghostRider1Power;
                    targetGhostPower2 = targetPower;
                }

                lastTargetGhostPowerUpdate = DateTime.UtcNow;
            }

            // About once per second, VTMath.Lerp gets the rear and front ghost positions with
            // their target powers, together with the main rider's distance. Both ghosts then get
            // the same resulting power.
            ts1 = DateTime.UtcNow.Subtract(lastGhostPowerUpdate);
            if (ts1.TotalSeconds > 1)
            {
                float power = VTMath.Lerp(ghostRider2.RouteDistance, targetGhostPower2, ghostRider1.RouteDistance, targetGhostPower1, MainRider.RouteDistance);
                ghostRider1.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
                ghostRider2.SetCurrentSample(new Sample(SampleType.Power, power, VTTimestamp.Now));
                lastGhostPowerUpdate = DateTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// Adds route fields to the base activity. The race flag is set only when the ride is a race
    /// and this rider reached the finish.
    /// </summary>
    protected override Activity CreateActivity(int riderId)
    {
        RouteRealRider routeRealRider = GetRealRider(riderId);
        Activity activity = base.CreateActivity(riderId);
        activity.trainingType = TrainingType.Route;
        activity.name = Route.title;
        activity.routeId = Route.ID;
        activity.race = RaceMode && routeRealRider.IsAtFinish;
        activity.climb = routeRealRider.Climb;
        return activity;
    }

    /// <summary>
    /// Sends each real rider the slope at its own route distance. Outside races, uphill slopes are
    /// scaled by RealityLevel percent and downhill slopes are sent as they are. For example, a
    /// slope of 6 at RealityLevel 50 is sent as 3.
    /// </summary>
    private void SendSlope()
    {
        foreach (var rider in realRiders.Values)
        {
            float slope = route.GetSlope(rider.RouteDistance);
            // In races the slope is sent as it is, and the rider's RealityLevel is not updated.
            if (!RaceMode)
            {
                if (slope > 0.0f)
                {
                    slope *= RealityLevel * 0.01f;
                }
                rider.RealityLevel = RealityLevel;
            }

            SetSlopeData message = new SetSlopeData() { ID = rider.UserID, slope = slope };
            messagingController.Send("set_slope", JsonUtility.ToJson(message));
        }
    }

    /// <summary>
    /// Sends the same power to every real rider, keyed by UserID.
    /// </summary>
    private void SendPower(float power)
    {
        foreach (RouteRealRider rider in realRiders.Values)
        {
            SetPowerData message = new SetPowerData() { ID = rider.UserID, power = power };
            messagingController.Send("set_power", JsonUtility.ToJson(message));
        }
    }

    /// <summary>
    /// Counts how many riders, ghosts included, use each palette color, and returns the first color
    /// with the lowest count. For example, counts [1,0,2,0] give index 1. Colors that are not in
    /// the palette are not counted.
    /// </summary>
    private Color GetNextRiderColor()
    {
        int[] colorsUsed = new int[VTColor.RiderColors.Length];
        System.Array.Clear(colorsUsed, 0, colorsUsed.Length);
        int i;
        foreach (var rider in GetAllRiders().Values)
        {
            i = System.Array.IndexOf(VTColor.RiderColors, rider.Color);
            if (i != -1)
            {
                colorsUsed[i]++;
            }
        }
        int min = colorsUsed.Min();
        i = System.Array.IndexOf(colorsUsed, min);
        return VTColor.RiderColors[i];
    }

    /// <summary>
    /// Any other value falls back to Me, which puts the camera at the rider with a distance of 0.
    /// </summary>
    private float GetCameraFollowDistance(CameraDistance cameraDistance)
    {
        switch (cameraDistance)
        {
            case CameraDistance.Far:
                return CameraFollowDistanceFar;
            case CameraDistance.Me:
                return CameraFollowDistanceMe;
            case CameraDistance.Near:
                return CameraFollowDistanceNear;
            default:
                return CameraFollowDistanceMe;
        }
    }
}
