/*
 * Moves an object along keyframes keyed to video time, in play mode and in the editor alike.
 * AddKeyPoint records the current transform at the current video time and keeps the list sorted,
 * which the search in Update relies on. Update finds the first key at or after the video time and
 * interpolates from the previous key. Before the first key or after the last, the object is either
 * held at that end key or hidden, depending on visibleAllTime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

[System.Serializable]
public class RouteMovingModelKeyPoint 
{
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale;
    public float videoTime;
}

[ExecuteInEditMode]
public class RouteMovingModel : MonoBehaviour
{
    VideoPlayer video;

    public bool visibleAllTime = true;
    public bool enableControl = true;

    [SerializeField]
    public List<RouteMovingModelKeyPoint> keyPoints;

    MeshRenderer meshRenderer = null;

    // Start is called before the first frame update
    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Relies on Update having already found the video player. A key whose time equals an existing
    /// one is ignored.
    /// </summary>
    public void AddKeyPoint()
    {
        RouteMovingModelKeyPoint point = new RouteMovingModelKeyPoint()
        {
            position = transform.position,
            rotation = transform.rotation.eulerAngles,
            videoTime = (float)video.time,
            scale = transform.localScale
        };

        for(int i = 0;i < keyPoints.Count; i++)
        {
            if(keyPoints[i].videoTime == video.time)
            {
                return;
            }
        }

        keyPoints.Add(point);
        keyPoints.Sort((RouteMovingModelKeyPoint a, RouteMovingModelKeyPoint b) =>
        {
            return (a.videoTime.CompareTo(b.videoTime));
        });
    }

    // Update is called once per frame
    public void Update()
    {

        if (keyPoints == null) keyPoints = new List<RouteMovingModelKeyPoint>();
        // Requires a RouteTrainingController in the scene; without one, FindObjectOfType returns
        // null and the member access throws.
        if (video == null)
            video = FindObjectOfType<RouteTrainingController>().videoPlayer;

        if (meshRenderer == null) meshRenderer = GetComponent<MeshRenderer>();

        // With fewer than two keys the transform is left untouched.
        if (keyPoints.Count < 2) return;

        if (enableControl == false) return;

        int i = 0;

        // After this loop, i is the index of the first key at or after the video time, or
        // keyPoints.Count if there is none.
        for (i = 0; i < keyPoints.Count; i++)
        {
            if (keyPoints[i].videoTime >= video.time)
            {
                break;
            }
        }

        if (meshRenderer == null) return;

        if (i == 0)
        {
            if (visibleAllTime == false)
            {
                meshRenderer.enabled = false;
                return;
            }
            else
                meshRenderer.enabled = true;

            transform.position = keyPoints[0].position;
            transform.rotation = Quaternion.Euler(keyPoints[0].rotation);
            transform.localScale = keyPoints[0].scale;
            return;
        }

        if (i == keyPoints.Count)
        {
            if (visibleAllTime == false)
            {
                meshRenderer.enabled = false;
                return;
            }
            else
                meshRenderer.enabled = true;

            transform.position = keyPoints[i - 1].position;
            transform.rotation = Quaternion.Euler(keyPoints[i - 1].rotation);
            transform.localScale = keyPoints[i - 1].scale;
            return;
        }

        meshRenderer.enabled = true;
        // Neighbouring keys with equal times would divide by zero, so the later key is applied
        // directly.
        if (keyPoints[i].videoTime == keyPoints[i - 1].videoTime)
        {
            transform.position = keyPoints[i].position;
            transform.rotation = Quaternion.Euler(keyPoints[i].rotation);
            transform.localScale = keyPoints[i].scale;
        }
        else
        {
            // Fraction between the two keys: keys at 10 s and 20 s with the video at 14 s give t =
            // 0.4.
            float t = ((float)video.time - keyPoints[i - 1].videoTime) / (keyPoints[i].videoTime - keyPoints[i - 1].videoTime);
            transform.position = Vector3.Lerp(keyPoints[i - 1].position, keyPoints[i].position, t);
            transform.rotation = Quaternion.Lerp(Quaternion.Euler(keyPoints[i - 1].rotation), Quaternion.Euler(keyPoints[i].rotation), t);
            transform.localScale = Vector3.Lerp(keyPoints[i - 1].scale, keyPoints[i].scale, t);
        }
        
    }

}
