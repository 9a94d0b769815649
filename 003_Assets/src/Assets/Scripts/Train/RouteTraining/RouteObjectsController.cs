/*
 * Once per second, activates each RouteObject found under this object in Start only if its frame
 * lies between the current frame and 5000 frames ahead, and the main camera is within 500 route
 * units of it. Route units are the distance divided by the route scale. Objects added later are
 * not managed, and inactive objects skip their own fading Update.
 */
using System;
using UnityEngine;


public class RouteObjectsController : MonoBehaviour
{
    private RouteObject[] objectstoCheck;
    private RouteTrainingController trainingController;
    private DateTime lastcheck = DateTime.MinValue;

    public void Start()
    {
        objectstoCheck = GetComponentsInChildren<RouteObject>();
        trainingController = FindObjectOfType<RouteTrainingController>();
    }

    private void Update()
    {
        if (trainingController == null || trainingController.Route == null) return;

        var dd = DateTime.UtcNow.Subtract(lastcheck).TotalSeconds;
        // Skips checks until a second has passed. A negative difference, such as after the clock
        // moves back, forces a check, and the first Update always checks because lastcheck starts
        // at MinValue.
        if (dd >= 0 && dd < 1) return;

        lastcheck = DateTime.UtcNow;

        foreach (var route in objectstoCheck)
        {
            
            if (route.videoFrame < trainingController.VideoFrame || route.videoFrame > trainingController.VideoFrame + 5000)
            {
                route.gameObject.SetActive(false);
            }
            else if( Vector3.Distance(Camera.main.transform.position, route.gameObject.transform.position) / trainingController.Route.scale  > 500)
            {
                route.gameObject.SetActive(false);
            }
            else
            {
                route.gameObject.SetActive(true);
            }
        }
        
    }
}
