/*
 * Shows an object only within a window of frames before the video reaches it, fading it in through
 * a per-renderer property block so the shared material stays unchanged. Update finds its
 * controller, route and renderers lazily, computes addit (the frame the look-ahead window
 * reaches), toggles the renderers, and changes alpha by at most Time.deltaTime per call.
 * ResetPosition moves the object to the route's camera position for a given frame.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class RouteObject : MonoBehaviour
{

    protected RouteTrainingController trainingController;

    Renderer[] renderers;
    MaterialPropertyBlock propertyBlock;

    protected Route route = null; 
    /// <summary>
    /// Alpha from the previous Update; it is reset to 0 while hidden, so each new appearance fades
    /// in again.
    /// </summary>
    protected float lastAplha = 0f;

    public float visibleFromFrame = -1;
    public float videoFrame = -1;

    // Start is called before the first frame update
    void Start()
    {
        trainingController = FindObjectOfType<RouteTrainingController>();
        route = GetComponentInParent<Route>();
        renderers = GetComponents<MeshRenderer>();
    }

    // Update is called once per frame
    protected virtual void Update()
    {

        if (renderers == null)
        {
            renderers = GetComponents<MeshRenderer>();
        }

        if (trainingController == null)
        {
            trainingController = FindObjectOfType<RouteTrainingController>();
        }

        if(route == null)
        {
            route = GetComponentInParent<Route>();
        }

        if (route == null || trainingController == null || renderers == null) return;

        float addit = visibleFromFrame;
        if(visibleFromFrame < 0)
        {
            // Without visibleFromFrame, the look-ahead comes from the route's visibility value for
            // the current frame.
            addit = trainingController.VideoFrame + trainingController.Route.GetVisibilityForFrame(trainingController.VideoFrame);
        }
        else
        {
            // Equivalent to making the object visible once the current frame exceeds
            // visibleFromFrame - 10, and keeping it visible until videoFrame is passed.
            addit = trainingController.VideoFrame + (videoFrame - visibleFromFrame);
        }

        bool visible = videoFrame > trainingController.VideoFrame && videoFrame < addit + 10;

        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = visible;
        }

        if (visible)
        {
            float alpha = 1f;
            // Alpha ramps over the last 10 frames of the window. With videoFrame 200 and
            // visibleFromFrame 100, the current frame 95 gives addit 195 and alpha 0, frame 105
            // gives 0.5, and frame 110 gives 1.
            if (addit - videoFrame <= 10 && videoFrame < addit)
            {
                alpha = Mathf.Lerp(0f, 1f, (addit - videoFrame) / 10f);
            } 
            else if (videoFrame > addit)
            {
                alpha = 0;
            }
            // Limits the change to Time.deltaTime per Update, so a full fade takes about one
            // second.
            if (Math.Abs(alpha - lastAplha) > Time.deltaTime)
            {
                if (alpha > lastAplha)
                {
                    alpha = lastAplha + Time.deltaTime;
                }
                else
                {
                    alpha = lastAplha - Time.deltaTime;
                }
            }
            lastAplha = alpha;
            foreach (Renderer renderer in renderers)
            {
                var clr = renderer.sharedMaterial.color;
                clr.a = alpha;
                if (propertyBlock == null) propertyBlock = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(propertyBlock);
                propertyBlock.SetColor("_Color", clr);
                renderer.SetPropertyBlock(propertyBlock);

            }
        }
        else
        {
            lastAplha = 0f;
        }
    }

    /// <summary>
    /// Uses the route found in Start or Update, so it needs one of them to have run.
    /// </summary>
    public void ResetPosition(float frame)
    {
        Vector3 groundPosition = route.GetCameraPosition(frame);
        gameObject.transform.position = groundPosition;
    }

}
