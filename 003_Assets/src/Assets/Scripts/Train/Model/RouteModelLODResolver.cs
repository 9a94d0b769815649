/*
 * Shows only the route mesh chunks near the current video position. start, which Update keeps
 * calling until both the video player and the route are found, repeats the generator's
 * ground-plane resampling to map camera frames to sample indices, then collects the chunk
 * renderers sorted by their number. Each Update turns video time into a frame, looks up its
 * sample, divides by segmentLength to get the chunk, and enables visibleLen chunks from there on
 * while disabling the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Video;
[ExecuteInEditMode]
public class RouteModelLODResolver : MonoBehaviour
{
    VideoPlayer player = null;

    List<MeshRenderer> renderersLevels = new List<MeshRenderer>();

    System.Collections.Generic.Dictionary<int, int> CamToPointMap = new System.Collections.Generic.Dictionary<int, int>();

    int segmentLength;

    int lastSegment = -1;

    int visibleLen = 2;

    Route route = null;

    public void start()
    {
        route = gameObject.GetComponent<Route>();
        if (route == null) return;

        if (route.cameraPositions == null) return;

        RouteTrainingController rtc = FindObjectOfType<RouteTrainingController>();
        if (rtc == null) return;

        player = rtc.videoPlayer;
        if (player == null) return;

        // This map is filled only after every early return has passed, so it is built once.
        CamToPointMap.Add(0, 0);
        int poitCounter = 0;
        Vector3 lastPoint = route.cameraPositions[0];
        lastPoint.y = 0;
        
        for (int i = 1; i < route.cameraPositions.Length; i++)
        {
            Vector3 currentPoint = route.cameraPositions[i];
            currentPoint.y = 0;

            while (Vector3.Distance(lastPoint, currentPoint) >= route.pointSegmentSize * route.scale)
            {
                float part = (route.pointSegmentSize * route.scale) / Vector3.Distance(lastPoint, currentPoint);
                lastPoint = Vector3.Lerp(lastPoint, currentPoint, part);
                poitCounter++;
                if (CamToPointMap.ContainsKey(i) == false) CamToPointMap.Add(i, poitCounter);
            }

            if (CamToPointMap.ContainsKey(i) == false) CamToPointMap.Add(i, poitCounter);
        }


        segmentLength = (int)(500 / route.pointSegmentSize);
        // Same adjustment as in ConstructMeshes, so chunk boundaries agree with the generated
        // meshes.
        if (poitCounter % segmentLength == 1) ++segmentLength;

        // Names are "RouteModel_" plus a number; the 11-character prefix is cut off before
        // parsing, so chunks sort numerically rather than alphabetically.
        MeshRenderer[] systemMeshes = gameObject.GetComponentsInChildren<MeshRenderer>().Where(x => x.tag == "RouteModel" && x.name.StartsWith("RouteModel_")).OrderBy(x => int.Parse(x.name.Substring(11, x.name.Length-11))).ToArray();
        for(int i = 0; i < systemMeshes.Length; i++)
        {
            renderersLevels.Add(systemMeshes[i]);
        }

        if (systemMeshes.Length == 0) {
            // Fallback for names ending in "LOD0": 10 leading and 5 trailing characters are
            // dropped before parsing. These chunks get a window of 5 instead of 2.
            systemMeshes = gameObject.GetComponentsInChildren<MeshRenderer>().Where(x => x.tag == "RouteModel" && x.name.EndsWith("LOD0")).OrderBy(x => int.Parse(x.name.Substring(10, x.name.Length - 15))).ToArray();
            renderersLevels.AddRange(systemMeshes);
            visibleLen = 5;
        }
    }

    public void Update()
    {
        if (player == null || route == null)
        {
            start();
            return;
        }

        // Frame is video time times VideoFps, truncated. Frames past the last camera index are not
        // in the map and leave visibility unchanged.
        int dd = (int)((float)player.time * route.VideoFps);
        if (CamToPointMap.ContainsKey(dd))
        {
            int pointIndex = CamToPointMap[dd];
            int tag = pointIndex / segmentLength;

            // Visibility is rewritten only when the chunk changes.
            if (tag == lastSegment) return;
            lastSegment = tag;

            for (int i = 0; i < renderersLevels.Count; i++)
            {
                if (i < lastSegment)
                {
                    renderersLevels[i].enabled = false;
                    continue;
                }

                if(i < lastSegment + visibleLen)
                {
                    renderersLevels[i].enabled = true;
                    continue;
                }

                renderersLevels[i].enabled = false;

            }
        }
    }

}
