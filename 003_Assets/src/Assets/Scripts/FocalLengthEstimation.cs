/*
 * Builds a flat ribbon mesh along each camera trajectory found in a folder, one per focal length,
 * and shows one at a time. LoadFolder takes the focal length from each trajectory file name, loads
 * its poses into a new Route and turns them into meshes through GenerateMeshes and
 * CreateMeshObject. The three collections are filled together and keyed by the same focal lengths.
 * SetTrajectory, called directly or through CurrentTrajectory, looks up an index in the sorted
 * trajectoryList. It enables only that ribbon's renderers and points the inherited pose fields at
 * that Route, so Route queries on this object follow the selected trajectory.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public class FocalLengthEstimation : Route
{
    /// <summary>
    /// keys are configurations
    /// </summary>
    private Dictionary<int, GameObject> trajectories =
        new Dictionary<int, GameObject>();

    /// <summary>
    /// keys are configurations
    /// </summary>
    private Dictionary<int, Route> routes =
        new Dictionary<int, Route>();
        
    /// <summary>
    /// Focal lengths of the loaded trajectories in ascending order; indices used by SetTrajectory
    /// and CurrentConfiguration are positions in this list.
    /// </summary>
    private List<int> trajectoryList =
        new List<int>();
    
    private int currentIndex = -1;
    
    /// <summary>
    /// Loads all trajectory_*.txt content from a specified folder.
    /// If folder is invalid or contains no trajectories,
    /// the current content is destroyed and nothing is visualized.
    /// </summary>
    /// <param name="folderPath"></param>
    public void LoadFolder(string folderPath)
    {
        foreach (var item in trajectories.Values)
        {
            DestroyImmediate(item);
        }
        trajectoryList.Clear();
        trajectories.Clear();
        routes.Clear();
        // Resetting to -1 lets the later SetTrajectory(0) pass its same-index guard even if index
        // 0 was shown before.
        currentIndex = -1;

        var directory = new System.IO.DirectoryInfo(folderPath);
        if (!directory.Exists)
        {
            return;
        }

        var plots = directory.GetFiles("*.txt");

        foreach (var item in plots)
        {
            if (!item.Name.StartsWith("trajectory_"))
            {
                continue;
            }
            // Strips the 11-character prefix and the 4-character extension, so trajectory_35.txt
            // (17 characters) gives Substring(11, 2) = "35"; a non-numeric middle makes int.Parse
            // throw, and a repeated focal length makes routes.Add throw.
            int focalLength = int.Parse(item.Name.Substring(11, item.Name.Length - 15));
            Route route = new Route();
            route.LoadCameraPoses(item, 1f);
            // A null result means the path left the allowed coordinate range, so the file is
            // skipped and none of the three collections gets an entry.
            var go = GenerateMeshes(route, focalLength, yOffset: yOffset);
            if (go != null)
            {
                routes.Add(focalLength, route);
                trajectories.Add(focalLength, go);
                trajectoryList.Add(focalLength);
            }
        }
        trajectoryList.Sort((a, b) => a.CompareTo(b));  // dictionary doesn't ensure sorted order
        if (trajectories.Count > 0)
            SetTrajectory(0);
        else
            currentIndex = -1;
    }

    /// <summary>
    /// Number of recognized trajectories in the current folder.
    /// </summary>
    public int TrajectoriesCount => trajectories.Count;

    /// <summary>
    /// Index of the currently visible trajectory.
    /// </summary>
    public int CurrentTrajectory
    {
        get => currentIndex;
        set => SetTrajectory(value);
    }

    /// <summary>
    /// Miliimeter focal length of the current trajectory.
    /// </summary>
    public int CurrentConfiguration { get => currentIndex < 0 || currentIndex >= trajectories.Count ? 0 : trajectoryList[currentIndex]; }

    /// <summary>
    /// Makes the specific trajectory of the given index visible
    /// and hides all the other ones.
    /// </summary>
    /// <param name="index"></param>
    public void SetTrajectory(int index)
    {
        if (currentIndex == index)
        {
            return;
        }

        // Out-of-range indices are ignored, leaving the current selection and pose data unchanged.
        if (index < 0 || index >= trajectories.Count)
        {
            return;
        }
        currentIndex = index;
        int configuration = trajectoryList[index];
        // Every renderer under each trajectory root is toggled, because long paths are split into
        // several child chunk meshes.
        foreach (var kvp in trajectoryList)
        {
            foreach (var meshRenderer in trajectories[kvp].GetComponentsInChildren<MeshRenderer>())
                meshRenderer.enabled = (kvp == configuration);
        }
        // Base-class pose queries on this object now read the selected trajectory's data.
        cameraRotations = routes[configuration].cameraRotations;
        cameraRouteSegments = routes[configuration].cameraRouteSegments;
        cameraProjectionParameters = routes[configuration].cameraProjectionParameters;
        cameraPositions = routes[configuration].cameraPositions;
    }

    /// <summary>
    /// Samples the route every frameDistance frames and places a left and a right vertex
    /// vehicleWidth to each side of the camera, lowered by yOffset. This builds a strip of quads
    /// that is flushed into a separate chunk object when it nears vertexLimit or when its length
    /// passes maxLength. Returns the last chunk with the earlier chunks as its children, or null if
    /// any sample is out of range.
    /// </summary>
    private GameObject GenerateMeshes(Route route, int conf, float yOffset, int frameDistance = 15, float maxLength = 100000f, int vertexLimit = 65000)
    {
        float vehicleWidth = 3f;
        List<GameObject> chunks = new List<GameObject>();
        List<int> indices = new List<int>();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> coords0 = new List<Vector2>();
        List<Vector2> coords1 = new List<Vector2>();
        Quaternion rotation = route.GetCameraRotation(0);
        Vector3 position = route.GetCameraPosition(0) - Vector3.up * yOffset;
        Vector3 leftPoint = position + (rotation * Vector3.left) * vehicleWidth;
        Vector3 rightPoint = position + (rotation * Vector3.left) * (-vehicleWidth);
        Vector4 uv = Vector4.zero;
        // Both edge points take the center height, so the ribbon stays level even when the camera
        // is rolled.
        leftPoint.y = rightPoint.y = position.y;
        vertices.Add(leftPoint);
        BindVertexToFrame(route, 0, leftPoint, ref uv);
        coords0.Add(new Vector2(uv.x, uv.y));
        coords1.Add(new Vector2(uv.z, uv.w));
        vertices.Add(rightPoint);
        BindVertexToFrame(route, 0, rightPoint, ref uv);
        coords0.Add(new Vector2(uv.x, uv.y));
        coords1.Add(new Vector2(uv.z, uv.w));
        // Starts the first triangle with the right and then the left vertex of the first pair;
        // each loop step completes it and leaves two indices for the next step.
        indices.Add(1);
        indices.Add(0);

        float currentLength = 0;
        float totalLength = 0;
        for (int i = frameDistance; i < route.FrameCount; i += frameDistance)
        {
            rotation = route.GetCameraRotation(i);
            position = route.GetCameraPosition(i) - Vector3.up * yOffset;
            var maxCoord = 100000 * route.scale;
            // A sample beyond 100000 × route.scale on any axis discards the whole trajectory by
            // destroying the chunks already created; the unflushed lists hold no objects.
            if (position.x < -maxCoord || position.y < -maxCoord || position.z < -maxCoord || position.x > maxCoord || position.y > maxCoord || position.z > maxCoord)
            {
                foreach (var chunk in chunks)
                    DestroyImmediate(chunk);
                return null;
            }
            if (i > 0)
            {
                totalLength += Vector3.Distance(route.GetCameraPosition(i), route.GetCameraPosition(i - 1));
            }
            leftPoint = position + (rotation * Vector3.left) * vehicleWidth;
            rightPoint = position + (rotation * Vector3.left) * (-vehicleWidth);
            leftPoint.y = rightPoint.y = position.y;
            vertices.Add(leftPoint);
            BindVertexToFrame(route, i, leftPoint, ref uv);
            coords0.Add(new Vector2(uv.x, uv.y));
            coords1.Add(new Vector2(uv.z, uv.w));
            vertices.Add(rightPoint);
            BindVertexToFrame(route, i, rightPoint, ref uv);
            coords0.Add(new Vector2(uv.x, uv.y));
            coords1.Add(new Vector2(uv.z, uv.w));

            // The previous pair sits at Count-4 (left) and Count-3 (right), so with the two
            // pending indices this forms (prevRight, prevLeft, newRight) and (prevLeft, newLeft,
            // newRight); the first step yields 1,0,3 and 0,2,3.
            indices.Add(vertices.Count - 1);
            indices.Add(vertices.Count - 4);
            indices.Add(vertices.Count - 2);
            indices.Add(vertices.Count - 1);
            // Flushing at Count + 2 >= 65000 keeps each chunk under the 16-bit index limit; the
            // new chunk restarts with the current pair, so the strips join without a gap.
            if (vertices.Count + 2 >= vertexLimit || totalLength - currentLength > maxLength)
            {
                currentLength = totalLength;
                chunks.Add(CreateMeshObject(conf, vertices, coords0, coords1, indices));
                vertices.Clear();
                coords0.Clear();
                coords1.Clear();
                indices.Clear();
                vertices.Add(leftPoint);
                vertices.Add(rightPoint);
                BindVertexToFrame(route, i, leftPoint, ref uv);
                coords0.Add(new Vector2(uv.x, uv.y));
                coords1.Add(new Vector2(uv.z, uv.w));
                BindVertexToFrame(route, i, rightPoint, ref uv);
                coords0.Add(new Vector2(uv.x, uv.y));
                coords1.Add(new Vector2(uv.z, uv.w));
            }

            // The pending pair is added only when another sample follows, so the final frame
            // leaves no dangling indices.
            if (i + frameDistance < route.FrameCount && i + 1 != route.FrameCount)
            {
                indices.Add(vertices.Count - 1);
                indices.Add(vertices.Count - 2);
            }
            else if (i + 1 != route.FrameCount)
            {
                indices.Add(vertices.Count - 1);
                indices.Add(vertices.Count - 2);
                // Makes the loop increment land on the final frame: with FrameCount 100 and
                // frameDistance 15, samples 0 to 90 are followed by i = 84 and then 99.
                i = route.FrameCount - 1 - frameDistance;  // calculate mesh for the last frame too
            }
        }
        // The leftover vertices always become a mesh, and it parents the earlier chunks so that
        // one object stands for the trajectory.
        var last = CreateMeshObject(conf, vertices, coords0, coords1, indices);
        foreach (var chunk in chunks)
            chunk.transform.parent = last.transform;
        return last;
    }

    /// <summary>
    /// Builds one chunk with both UV channels from BindVertexToFrame's output, a Standard material
    /// and a collider that shares the render mesh; the chunk is named after the focal length and
    /// parented to this object.
    /// </summary>
    private GameObject CreateMeshObject(int id, List<Vector3> vertices, List<Vector2> coords0, List<Vector2> coords1, List<int> indices)
    {
        Mesh mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            uv = coords0.ToArray(),
            uv2 = coords1.ToArray()
        };
        mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
        var go = new GameObject("trajectory#" + id, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
        go.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        go.GetComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
        go.transform.parent = this.transform;
        return go;
    }
}
