/*
 * Builds a ribbon-shaped route model from the Route's camera trajectory and splits it into mesh
 * chunks, and separately filters a point cloud file against existing meshes. UpdateStructure runs
 * Generate on a background thread, which resamples the camera positions on the ground plane into
 * evenly spaced samples with yaw-only rotations and interpolated altitudes, then fills MapF with
 * one row of cross-section vertices per sample. Running stays true until Generate clears
 * thGenerator. ConstructMeshes creates Unity objects, so it runs on the main thread after that and
 * reads MapF, maxMapIndex, pointSegmentSize and pointAreaSize as Generate left them.
 * GenerateNEwMethod reads a space-separated point file, writes the mirrored trajectory and point
 * chunks next to it, and adds a RouteModelDetail object for each chunk.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.IO;
using UnityEngine;
using System.Text;
using System.Globalization;
using Debug = UnityEngine.Debug;

public class RouteModelGenerator
{
    private Route route;
    /// <summary>
    /// Copied from the route in Generate, so GetGroundPoint cannot be used before Generate has run.
    /// </summary>
    private Vector3[] cameraPositions;
    private Quaternion[] cameraRotations;
    /// <summary>
    /// Each cross-section row has pointAreaSize * 2 + 2 columns: pointAreaSize + 1 on the left side
    /// and pointAreaSize + 1 on the right side.
    /// </summary>
    private int pointAreaSize;
    private float pointSegmentSize;
    private float scale;
    private Thread thGenerator = null;
    /// <summary>
    /// Rows are resampled trajectory points and columns are cross-section vertices; x is stored
    /// negated and ConstructMeshes negates it back.
    /// </summary>
    private Vector3[,] MapF = null;
    /// <summary>
    /// Index of the last row of MapF, which equals the number of samples added after the first.
    /// </summary>
    private int maxMapIndex = 0;

    public float Progress { get; private set; }
    /// <summary>
    /// True from UpdateStructure until Generate reaches its end and clears the thread reference.
    /// </summary>
    public bool Running { get { return thGenerator != null; } }

    public RouteModelGenerator(Route route)
    {
        this.route = route;
    }

    /// <summary>
    /// Starts a new generator thread on each call; poll Running to know when MapF is ready.
    /// </summary>
    public void UpdateStructure()
    {
        thGenerator = new Thread(Generate);
        thGenerator.Start();
    }

    /// <summary>
    /// Every object passed in needs a MeshCollider, otherwise GetComponent returns null and the
    /// assignment throws.
    /// </summary>
    void EnableColiders(GameObject[] Meshes, bool enabled)
    {
        foreach (GameObject gm in Meshes)
        {
            gm.GetComponent<MeshCollider>().enabled = enabled;
        }
    }

    public void GenerateNEwMethod(string filePath, GameObject[] lMeshes, GameObject[] rMeshes, int MeshFramesSize)
    {
        string raw_traj_points = File.ReadAllText(filePath);
        StringReader reader = new StringReader(raw_traj_points);
        StringBuilder result = new StringBuilder();
        int pointCounter = 0;
        int fileCounter = 0;
        // Turning these colliders off for the first pass lets the raycast below detect only other
        // colliders, so points that lie above something else are dropped.
        EnableColiders(lMeshes, false);
        EnableColiders(rMeshes, false);
        // Writes each camera position as "x;y;z" with x negated, using the invariant culture so
        // decimals always use a dot.
        for (int cameraIndex = 0; cameraIndex < route.cameraPositions.Length; cameraIndex++)
        {
            Vector3 pos = route.cameraPositions[cameraIndex];
            pos.x = -1 * pos.x;
            result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", pos.x, pos.y, pos.z));
        }

        File.WriteAllText(filePath + "_traj.txt", result.ToString());
        result.Clear();
        string line;

        RaycastHit autohitInfo;
        List<Vector3> points = new List<Vector3>();
        List<Vector3> colors = new List<Vector3>();

        using (StringReader reader1 = reader)
        {
            
            do
            {
                line = reader.ReadLine();
                if (line != null)
                {
                    // Each line needs at least six space-separated numbers (x y z r g b); fewer
                    // entries make the indexing throw. Only the position is multiplied by
                    // route.scale.
                    string[] entries = line.Split(" ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                    Vector3 position = new Vector3(float.Parse(entries[0], CultureInfo.InvariantCulture), float.Parse(entries[1], CultureInfo.InvariantCulture), float.Parse(entries[2], CultureInfo.InvariantCulture)) * route.scale;
                    Vector3 color = new Vector3(float.Parse(entries[3], CultureInfo.InvariantCulture), float.Parse(entries[4], CultureInfo.InvariantCulture), float.Parse(entries[5], CultureInfo.InvariantCulture));
                    // Skips any point that has an enabled collider within 100 units straight below
                    // it.
                    if (Physics.Raycast(position, Vector3.down, out autohitInfo, 100f)) continue;
                    points.Add(position);
                    colors.Add(color);
                    
                }
            }
            while (line != null);
        }
        // Second pass with the meshes enabled again: a point is kept only if its downward ray hits
        // within 100 units. The hit triangle index is halved and tracked as minFrame and maxFrame,
        // so triangle 41 counts as 20.
        EnableColiders(lMeshes, true);
        EnableColiders(rMeshes, true);
        int minFrame = Int32.MaxValue;
        int maxFrame = 0;
        for (int i = 0; i < points.Count; i++)
        {
            var position = points[i];

            if (Physics.Raycast(position, Vector3.down, out autohitInfo, 100f))
            {
                minFrame = Math.Min(minFrame, autohitInfo.triangleIndex / 2);
                maxFrame = Math.Max(maxFrame, autohitInfo.triangleIndex / 2);

                var color = colors[i];
                position.x = -1 * position.x;
                result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4};{5}", 
                        position.x, position.y, position.z, (int)color.x, (int)color.y, (int)color.z));
                pointCounter++;

                // The chunk is flushed once the counter passes 500000, at the 500001st point. Its
                // time range is frame * MeshFramesSize / route.VideoFps, so minFrame 20,
                // MeshFramesSize 5 and VideoFps 25 give a start of 4.
                if(pointCounter > 500000)
                {
                    pointCounter = 0;
                    File.WriteAllText(filePath + "_update_" + fileCounter.ToString() + ".txt", result.ToString());
                    CreateDetailModel(fileCounter, minFrame * MeshFramesSize / route.VideoFps, maxFrame * MeshFramesSize / route.VideoFps);
                    fileCounter++;
                    result.Clear();
                    minFrame = Int32.MaxValue;
                    maxFrame = 0;
                }
            }

        }
        // Writes the remaining points, possibly none, as the last numbered chunk.
        File.WriteAllText(filePath + "_update_" + fileCounter.ToString() + ".txt", result.ToString());
        CreateDetailModel(fileCounter, minFrame * MeshFramesSize / route.VideoFps, maxFrame * MeshFramesSize / route.VideoFps);
    }

    /// <summary>
    /// Creates an empty detail object under the route with mesh components but no mesh assigned,
    /// and records only its video time range.
    /// </summary>
    private void CreateDetailModel(int index, float startTime, float endTime) {
        GameObject go = new GameObject("RouteModelDetail_" + index.ToString());
        MeshFilter meshFilter = go.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
        MeshCollider meshCollider = go.AddComponent<MeshCollider>();
        RouteModelDetail detail = go.AddComponent<RouteModelDetail>();
        detail.startVideoTime = startTime;
        detail.endVideoTime = endTime;
        go.transform.parent = route.transform;
    }

    private void Generate()
    {
        pointAreaSize = route.pointAreaSize;
        cameraPositions = route.cameraPositions;
        scale = route.scale;
        pointSegmentSize = route.pointSegmentSize;
        cameraRotations = route.cameraRotations;

        List<Vector3> pointsTrajectory = new List<Vector3>();
        List<float> pointsAlts = new List<float>();
        List<Quaternion> pointsRotations = new List<Quaternion>();
        Dictionary<int, int> camToPointPositions = new Dictionary<int, int>();
        
        // Altitude is split off into pointsAlts and y is zeroed, so the spacing below is measured
        // on the ground plane only.
        Vector3 ttt = cameraPositions[0];
        pointsAlts.Add(ttt.y);
        ttt.y = 0;
        pointsTrajectory.Add(ttt);
        pointsRotations.Add(getFlatRotation(cameraRotations[0]));

        Vector3 lastPoint = pointsTrajectory[0];
        Quaternion lastRotation = pointsRotations[0];
        float lastAltitude = pointsAlts[0];
        camToPointPositions.Add(0, 0);

        // Advances toward each camera position in steps of pointSegmentSize * scale, using part as
        // the fraction of the remaining distance. With a step of 2 and a distance of 5, part is
        // 0.4 and then 0.667; the leftover 1 unit carries over to the next camera target.
        // camToPointPositions maps each camera index to the first sample made while heading to it,
        // or to the latest sample if none was made.
        for (int i = 1; i < cameraPositions.Length; i++)
        {
            Vector3 thightTarget = cameraPositions[i];
            float gTag = thightTarget.y;
            thightTarget.y = 0;

            while (Vector3.Distance(lastPoint, thightTarget) >= pointSegmentSize * scale)
            {
                float part = (pointSegmentSize * scale) / Vector3.Distance(lastPoint, thightTarget);
                lastRotation = Quaternion.Lerp(lastRotation, getFlatRotation(cameraRotations[i]), part);
                lastPoint = Vector3.Lerp(lastPoint, thightTarget, part);
                lastAltitude = Mathf.Lerp(lastAltitude, gTag, part);

                pointsTrajectory.Add(lastPoint);
                pointsRotations.Add(lastRotation);
                pointsAlts.Add(lastAltitude);

                if (camToPointPositions.ContainsKey(i) == false) camToPointPositions.Add(i, pointsTrajectory.Count - 1);
            }

            if (camToPointPositions.ContainsKey(i) == false) camToPointPositions.Add(i, pointsTrajectory.Count - 1);
        }

        // Allocated with one row per sample; MapF is replaced on every run.
        var StructureMap = new StructureMapSegment[pointsTrajectory.Count, pointAreaSize * 2 + 2];
        MapF = new Vector3[pointsTrajectory.Count, pointAreaSize * 2 + 2];
        
        for(int i = 0; i < pointsRotations.Count; i++)
        {
            for(int j = 0; j < pointAreaSize * 2 + 2; j++)
            {
                StructureMap[i, j] = new StructureMapSegment();
            }
        }

        try
        {
            maxMapIndex = pointsTrajectory.Count - 1;

            for(int pointIndex = 0; pointIndex <= maxMapIndex; pointIndex++)
            {
                int modulePlacement = pointAreaSize;
                Vector3 point = pointsTrajectory[pointIndex] + 
                    pointsRotations[pointIndex] * Vector3.left * 
                    (route.lOffset * scale + (float)(pointAreaSize - modulePlacement) / (float)pointAreaSize * pointSegmentSize * scale * pointAreaSize);
                point.y = pointsAlts[pointIndex] - route.yOffset * scale;
                point.x *= -1;
                StructureMap[pointIndex, modulePlacement].SetFinalPoint(point);

                modulePlacement = pointAreaSize + 1;
                point = pointsTrajectory[pointIndex] - 
                    pointsRotations[pointIndex] * Vector3.left * 
                    (route.rOffset * scale + (float)(modulePlacement - pointAreaSize - 1) / (float)pointAreaSize * pointSegmentSize * scale * pointAreaSize);
                point.y = pointsAlts[pointIndex] - route.yOffset * scale;
                point.x *= -1;
                StructureMap[pointIndex, modulePlacement].SetFinalPoint(point);
            }

            // Columns k up to pointAreaSize lie to the left and higher k lie to the right; the
            // divide and multiply by pointAreaSize cancel out. With pointAreaSize 2, column 0 sits
            // at lOffset * scale plus 2 steps left, column 2 at lOffset * scale, column 3 at
            // rOffset * scale, and column 5 at rOffset * scale plus 2 steps right.
            Func<int, int, Vector3> getPointFromMap = (int i, int k) => {
                Vector3 point = Vector3.zero;
                if (k > pointAreaSize)
                    point = pointsTrajectory[i] - pointsRotations[i] * 
                        Vector3.left * ( route.rOffset * scale + (float)(k - pointAreaSize - 1) / (float)(pointAreaSize) * pointSegmentSize * scale * (pointAreaSize));
                else
                    point = pointsTrajectory[i] + pointsRotations[i] * 
                        Vector3.left * ( route.lOffset * scale + (float)(pointAreaSize - k) / (float)(pointAreaSize) * pointSegmentSize * scale * pointAreaSize);

                point.y = pointsAlts[i] - route.yOffset * scale;
                point.x *= -1;

                return point;
                };

            for (var i = 0; i <= maxMapIndex; i++)
            {
                for (var k = 0; k < pointAreaSize * 2 + 2; k++)
                {
                    var point = getPointFromMap(i, k);
                    // The outermost column on each side is lifted by 6 * scale, forming raised
                    // rims along the ribbon.
                    if (k == 0 || k == pointAreaSize * 2 + 1) point.y += route.scale * 6f;
                    MapF[i, k] = point;
                }
            }
        }
        catch(Exception)
        {
            
        }

        // Reached even when the mapping block threw, so Running always turns false and callers
        // stop waiting.
        thGenerator = null;
        return;
        
    }

    /// <summary>
    /// Cuts the rows of MapF into chunks of pp_Step + 1 rows, so neighbouring chunks share a
    /// boundary row, and builds one mesh object per chunk.
    /// </summary>
    public void ConstructMeshes()
    {
        if (MapF == null || MapF.Length == 0) return;

        // Rows per chunk are 500 / pointSegmentSize, truncated, so a segment size of 2 gives 250.
        // RouteModelLODResolver repeats this calculation to map samples to chunk numbers, so both
        // must stay in step.
        var pp_Step = (int)(500 / pointSegmentSize);
        // Without this, maxMapIndex 501 with a step of 250 would leave a last chunk of rows 500
        // and 501 only; a step of 251 makes the second chunk cover rows 251 to 501.
        if (maxMapIndex % pp_Step == 1) pp_Step += 1;
        
        for (var m = 0; m * pp_Step < maxMapIndex; ++m)
        {
            var triangles = new List<int>();
            var tt = new List<Vector3>();

            // Vertex (local row, k) is stored at local row * vertexesCount + k, which the triangle
            // indices below depend on.
            var vertexesCount = (pointAreaSize * 2 + 2);
            var startIndex = m * pp_Step;
            for (var i = startIndex; i <= maxMapIndex && i <= startIndex + pp_Step; i++)
            {
                for (var k = 0; k < vertexesCount; k++)
                {
                    var index = i - startIndex;

                    Vector3 point = MapF[i, k];
                    point.x *= -1;
                    tt.Add(point);

                    // The first row and first column open no quad. Every other vertex closes the
                    // quad with the previous row and column as two triangles.
                    if (k == 0 || index == 0) continue;

                    int i1 = (index - 1) * (vertexesCount) + (k - 1);
                    int i2 = (index - 1) * (vertexesCount) + k;
                    int i3 = (index) * (vertexesCount) + (k - 1);
                    int i4 = (index) * (vertexesCount) + k;

                    triangles.Add(i4);
                    triangles.Add(i2);
                    triangles.Add(i1);
                    triangles.Add(i4);
                    triangles.Add(i1);
                    triangles.Add(i3);
                    
                }
            }

            Mesh mesh = new Mesh
            {
                vertices = tt.ToArray(),
            };
            mesh.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);
            mesh.RecalculateNormals();

            // RouteModelLODResolver finds these objects by the "RouteModel" tag and parses the
            // number after the 11-character name prefix.
            GameObject tpm = new GameObject("RouteModel_" + m.ToString(), typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));

            Material mm = new Material(Shader.Find("Legacy Shaders/Transparent/Specular"));
            // Semi-transparent dark red.
            mm.color = new Color32(82, 0, 0, 103);
            mm.SetFloat("_Shininess", 1f);

            MeshRenderer meshRenderer = tpm.GetComponent<MeshRenderer>();
            meshRenderer.material = mm;
            tpm.GetComponent<MeshFilter>().sharedMesh = mesh;
            tpm.GetComponent<MeshCollider>().sharedMesh = tpm.GetComponent<MeshFilter>().sharedMesh;
            tpm.transform.parent = route.transform;
            tpm.tag = "RouteModel";
        }

        // Adds the LOD resolver only once, so repeated builds reuse the existing one.
        RouteModelLODResolver rm_lod_resolver = route.gameObject.GetComponent<RouteModelLODResolver>();
        if (rm_lod_resolver == null) route.gameObject.AddComponent(typeof(RouteModelLODResolver));

    }


    /// <summary>
    /// Returns the distance from the point to its clamped projection on the segment. normal points
    /// from the point to that projection, and over is true when the projection lies at the segment
    /// end, within 0.0001.
    /// </summary>
    public static float computeDistance(Vector3 lineStart, Vector3 lineEnd, Vector3 point, out Vector3 normal, out bool over, out Vector3 crs)
    {
        Vector3 lineVec = lineEnd - lineStart;
        float linemagSq = lineVec.magnitude;
        crs = RouteModelGenerator.ProjectPointLine(point, lineStart, lineEnd);
        normal = crs - point;

        lineVec = crs - lineStart;
        over = lineVec.magnitude >= (linemagSq - 0.0001f);
        return Vector3.Magnitude(normal);
    }

    /// <summary>
    /// The projection parameter is clamped to [0, length], so the result always lies on the
    /// segment. A segment shorter than 1E-06 returns practically lineStart.
    /// </summary>
    public static Vector3 ProjectPointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        Vector3 rhs = point - lineStart;
        Vector3 vector2 = lineEnd - lineStart;
        float magnitude = vector2.magnitude;
        Vector3 lhs = vector2;
        if (magnitude > 1E-06f)
        {
            lhs = (Vector3)(lhs / magnitude);
        }
        float num2 = Mathf.Clamp(Vector3.Dot(lhs, rhs), 0f, magnitude);
        return (lineStart + ((Vector3)(lhs * num2)));
    }

    /// <summary>
    /// Keeps only the yaw, so the cross-sections stay level whatever the camera pitch and roll.
    /// </summary>
    Quaternion getFlatRotation(Quaternion rot)
    {
        return Quaternion.Euler(0, rot.eulerAngles.y, 0);
    }

    /// <summary>
    /// Finds the trajectory segment closest to the given point and returns that segment's end
    /// camera position lowered by 3 units. With fewer than two camera positions it falls back to
    /// index 0.
    /// </summary>
    public Vector3 GetGroundPoint(Vector3 worldCooords)
    {

        float minDistance = float.MaxValue;
        Vector3 hitPosition = Vector3.zero;
        int hitSegmentIdx = 0;

        for(int i = 1;i <cameraPositions.Length; i++)
        {

            Vector3 pos1 = cameraPositions[i - 1];
            Vector3 pos2 = cameraPositions[i];

            Vector3 cross;
            Vector3 normal;
            bool over;

            float dist = RouteModelGenerator.computeDistance(pos1, pos2, worldCooords, out normal, out over, out cross);
            if(dist < minDistance)
            {
                hitSegmentIdx = i;
                minDistance = dist;
                hitPosition = normal;
            }
        }

        return cameraPositions[hitSegmentIdx] - Vector3.up * 3f;

    }

    private class StructureInterpolationPoint
    {
        public Vector2 pos2D;
        public float dst;
        public float y;
    }

    /// <summary>
    /// Running average of positions: GetFinalPoint returns sum / count, or zero when nothing was
    /// added. SetFinalPoint gives a value a weight of 10, so a later AddPoint(w) yields (10v + w) /
    /// 11.
    /// </summary>
    class StructureMapSegment
    {

        public StructureMapSegment()
        {
            PointCoordsSum = new Vector3(0f, 0f, 0f);
            PointCount = 0;
        }

        public int PointCount { get; private set; }

        public Vector3 PointCoordsSum { get; private set; }

        public void SetFinalPoint(Vector3 v)
        {
            PointCoordsSum = v * 10f;
            PointCount = 10;
        }

        public Vector3 GetFinalPoint()
        {
            if (PointCount > 0)
            {
                return PointCoordsSum / PointCount;
            }
            return Vector3.zero;
        }

        public void AddPoint(Vector3 v)
        {
            PointCoordsSum += v;
            PointCount += 1;
        }

    }

}
