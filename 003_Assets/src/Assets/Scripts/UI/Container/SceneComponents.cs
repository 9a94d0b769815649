using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// The map of the route; in the secondary view it shares the screen with the video.
/// </summary>
public class MapController : MonoBehaviourWithLog
{
    private RouteTrainingController trainingController;

    public bool SecondaryViewMode { get; set; }

    public bool IsActive
    {
        get { return gameObject.activeSelf; }
    }

    public void Initialize(RouteTrainingController controller)
    {
        trainingController = controller;
        logger.Info("Map of route {0}", controller.Route.ID);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}

/// <summary>
/// The road signs drawn into an AR route's video.
/// </summary>
public class RoadSignController : MonoBehaviourWithLog
{
    private RouteTrainingController trainingController;

    public void Initialize(RouteTrainingController controller)
    {
        trainingController = controller;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}

/// <summary>
/// A detailed part of a route model, shown while the video is between its times.
/// </summary>
public class RouteModelDetail : MonoBehaviour
{
    public float startVideoTime;
    public float endVideoTime;

    private RouteTrainingController trainingController;

    private void Update()
    {
        if (trainingController == null)
            trainingController = FindObjectOfType<RouteTrainingController>();
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (trainingController == null || meshRenderer == null)
            return;
        float time = trainingController.VideoTime;
        meshRenderer.enabled = time >= startVideoTime && time <= endVideoTime;
    }
}

namespace Assets.VideoInterpolator.Scripts
{
    /// <summary>
    /// Optical-flow frame interpolation of the route video; it draws nothing here.
    /// </summary>
    public class VideoInterpolator : MonoBehaviour
    {
        public Vector2Int videoResolution;
        public int displacement;

        public bool CanInterpolate { get; set; }

        public bool Initialized
        {
            get { return videoResolution.x > 0 && videoResolution.y > 0; }
        }
    }
}
