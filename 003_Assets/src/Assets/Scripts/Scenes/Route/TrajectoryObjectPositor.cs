/*
 * Positions this object along the route trajectory, in the editor as well as in play mode, and can
 * make it follow the playing video. The frame comes from a distance along the route, from the
 * video time plus an offset, or from a fixed time. The object is then offset sideways, aligned
 * with the route, and dropped onto whatever collider lies below it.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class TrajectoryObjectPositor : MonoBehaviour {
    public bool enableControl = true;

    private Route route;
    private UnityEngine.Video.VideoPlayer video;

    public enum PositionDefinition { VideoTime, Distance }
    public float distance;
    public float offsetX;
    public TextAsset routeJsonData;
    public PositionDefinition PositionDefMethod;
    public float yOffset;
    public float VideoTime; // video time when cycling on trainer starts 
    public bool FollowCamera { get; private set; }
    
    /// <summary>
    /// Converts VideoTime between an absolute time and an offset from the current video time, so
    /// the computed frame does not jump. With VideoTime 10 and video time 4, leaving follow mode
    /// sets 14, and frame 14 * fps equals (4 + 10) * fps.
    /// </summary>
    public void SwitchCameraFollow()
    {
        this.FollowCamera = !this.FollowCamera;
        if (this.FollowCamera)
            this.VideoTime = this.VideoTime - (float)this.video.time;
        else
            this.VideoTime = this.VideoTime + (float)this.video.time;
    }

    void UpdateTransform () {
        float frame = 0;
        if (PositionDefMethod == PositionDefinition.Distance) {
            frame = route.GetFrameForDistance(distance);
        } else if (FollowCamera) {
            frame = (float)((video.time + VideoTime) * route.VideoFps);
        }else
            frame = VideoTime * route.VideoFps;
        Quaternion rotation = route.GetCameraRotation(frame);
        Vector3 pos = Vector3.zero;

        // The sideways offset is rotated to the route direction at that frame and scaled to route
        // units.
        Vector3 offset = rotation * Vector3.left * offsetX * route.scale;

        Vector3 finalPos = pos + offset;

        route.SetCameraTransform(frame, transform, finalPos, Quaternion.Euler(0, -90, 0));

        RaycastHit hit2;
        // A downward raycast snaps the object onto the ground below it, raised by yOffset. If
        // nothing is hit, the position set by the route is kept.
        if (Physics.Raycast(transform.position, Vector3.down, out hit2)) {
            transform.position = hit2.point + Vector3.up * yOffset;
        }
    }


    // Use this for initialization
    void Start () {
        FollowCamera = true;
        animator = GetComponent<Animator>();
        if (animator != null) {
            animator.SetFloat("speed", 5);
            animator.SetFloat("ftp", 150);
            animator.SetFloat("cadence", 90);
        }
    }

    private void OnGUI() {
        if (Application.isPlaying) return;
        if (route == null) return;
    }

    // Update is called once per frame
    void Update() {
        // Route and video player are looked up lazily because this also runs in edit mode, before
        // other objects may be set up.
        if (route == null) {
            route = UnityEngine.Object.FindObjectOfType<Route>();
        }

        if (video == null) {
            video = UnityEngine.Object.FindObjectOfType<RouteTrainingController>().videoPlayer;
        }

        if (route == null) return;

        // Route data is loaded from the assigned JSON only in Distance mode, and only while the
        // route has none loaded.
        if (!route.IsDataLoaded && routeJsonData != null && PositionDefMethod == PositionDefinition.Distance) {
            route.LoadRouteData(routeJsonData);
        }

        if (!enableControl) return;

        UpdateTransform();
    }


    private Animator animator;
}
