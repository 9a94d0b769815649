/*
 * For each video frame, estimates how far ahead along the route this object must be placed before
 * a ray from that frame's camera position toward it hits a RouteModel object, and caches the
 * result in route.frameVisibility. Update finds the Route and the video player lazily and runs
 * ComputeVisibility for the current video frame, in edit mode as well. SetTranformToFrame does the
 * placement that each test needs.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FrameVisibilityCalculator : MonoBehaviour
{
    Route route;
    UnityEngine.Video.VideoPlayer video;
    public TextAsset routeJsonData;
    public float yOffset = 0;
    public float offsetX = 0;
    private int MAX_VISIBILITY_TEST = 500;

    void Start()
    {

    }

    /// <summary>
    /// Fills the cache for every frame before the current video frame; frames that already have a
    /// cached value only move the object.
    /// </summary>
    public void FixEmptyArray()
    {
        int fifth = (int)video.frame;
        for (int k = 0; k < fifth; k++)
        {
            ComputeVisibility(k);
        }
    }

    public void ClearArray()
    {
        route.frameVisibility = null;
    }

    /// <summary>
    /// Places this object on the route pose for frame frm, shifted sideways by offsetX ×
    /// route.scale and given a -90° Y rotation, then drops it onto whatever lies below plus
    /// yOffset; with no hit below, it stays at the pose.
    /// </summary>
    private void SetTranformToFrame(float frm, float offsetX = 0f)
    {
        Quaternion rotationNow = route.GetCameraRotation(frm);
        Vector3 cameraPosNow = Vector3.zero;
        Vector3 mod = rotationNow * Vector3.left * offsetX * route.scale;
        Vector3 translationOffset = cameraPosNow + mod;
        route.SetCameraTransform(frm, this.transform, translationOffset, Quaternion.Euler(0f , -90f, 0f));
        RaycastHit hit;
        if (Physics.Raycast(transform.position, Vector3.down, out hit))
        {
            transform.position = hit.point + Vector3.up * yOffset;
        }
    }

    private void ComputeVisibility(int cameraFrame = -1)
    {
        if (cameraFrame == -1) cameraFrame = (int)video.frame;
        if (cameraFrame < 0) return;

        // A stored value above zero is reused; computed values are at least 65, so zero marks a
        // frame that has not been computed yet.
        if (route.frameVisibility != null && route.frameVisibility.Length > cameraFrame &&
            route.frameVisibility[cameraFrame] > 0)
        {
            SetTranformToFrame(cameraFrame + route.frameVisibility[cameraFrame]);
            return;
        }
        Vector3 cameraPos = route.GetCameraPosition(cameraFrame);
        int interval = 15;
        var col = GetComponent<Collider>();

        // Tests offsets of 75, 80, … 2495 frames ahead, each centered and then shifted by offsetX,
        // and stops at the first placement where the ray hits a RouteModel object no farther away
        // than the collider's center; a hit beyond the center skips the shifted test.
        for (int i = 15; i < MAX_VISIBILITY_TEST; i++)
        {
            interval = i * 5;
            SetTranformToFrame(cameraFrame + interval);
            RaycastHit hit;
            if (Physics.Raycast(new Ray(cameraPos, Vector3.Normalize(col.bounds.center - cameraPos)), out hit))
            {
                if (hit.distance > Vector3.Distance(col.bounds.center, cameraPos))
                {
                    continue;
                }
                if (hit.transform.name.StartsWith("RouteModel"))
                {
                    break;
                }
            }
            SetTranformToFrame(cameraFrame + interval, offsetX);
            if (Physics.Raycast(new Ray(cameraPos, Vector3.Normalize(col.bounds.center - cameraPos)), out hit))
            {
                if (hit.distance > Vector3.Distance(col.bounds.center, cameraPos))
                {
                    continue;
                }
                if (hit.transform.name.StartsWith("RouteModel"))
                {
                    break;
                }
            }
        }

        // Reallocating on a length mismatch discards all earlier results.
        if (route.frameVisibility == null || route.frameVisibility.Length != route.cameraPositions.Length)
        {
            route.frameVisibility = new int[route.cameraPositions.Length];
        }
        // If the loop never breaks, the stored value is 2495 - 10 = 2485.
        route.frameVisibility[cameraFrame] = interval - 10;
    }

    private void Update()
    {
        if (route == null)
        {
            route = GameObject.FindObjectOfType<Route>();
        }
        if (video == null)
        {
            video = GameObject.FindObjectOfType<RouteTrainingController>().videoPlayer;
        }
        if (route == null)
        {
            return;
        }

        ComputeVisibility();
    }
}
