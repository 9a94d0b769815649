/*
 * Holds the ridden route and converts between route distance, video frames and camera poses.
 * Loading sorts the profile and video points by distance and precomputes the cumulative ascent at
 * each point; loading a pose file fills per-frame positions, rotations and projection parameters,
 * a smoothed position copy and each frame's cumulative route distance. Profile queries interpolate
 * linearly between the points around a distance and clamp to the end values. Frame queries use the
 * per-frame pose distances when poses are loaded and the video point table otherwise. The camera
 * methods blend the poses of the two frames around a fractional frame and apply them to a
 * Transform or Camera.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Assets.Scripts.Messaging.Data;
using UnityEngine;

/// <summary>
/// The route being ridden: its profile (distance, altitude, location), the video's time at each distance
/// and, for AR routes, the camera pose of each video frame.
/// </summary>
public class Route : MonoBehaviour
{
    /// <summary>
    /// Frames visible ahead reported when a frame has no positive visibility entry.
    /// </summary>
    private const float DefaultVisibleFrames = 150f;

    [Header("Model")]
    public float scale = 1f;
    public float yOffset = 0f;
    public float lOffset = 0f;
    public float rOffset = 0f;
    public float routeYOffset = 1.5f;
    public int pointAreaSize = 10;
    public float pointSegmentSize = 1f;
    /// <summary>
    /// Copied to FrameOffsetInUse on each LoadRouteData.
    /// </summary>
    public int frameOffset = 0;
    /// <summary>
    /// Converts video seconds to frames and back in the lookups without poses.
    /// </summary>
    public float videoFps = 30f;

    [Header("Camera poses, one a video frame")]
    public Vector3[] cameraPositions;
    /// <summary>
    /// Each pose position averaged with up to two frames on either side.
    /// </summary>
    public Vector3[] filteredCameraPositions;
    public Quaternion[] cameraRotations;
    public float[] cameraRouteSegments;             // route distance of each frame
    public Vector4[] cameraProjectionParameters;    // focal length x, y and principal point x, y, relative to the frame size
    public int[] frameVisibility;                   // frames visible ahead of each frame

    private RoutePoint[] points = new RoutePoint[0];
    private VideoPoint[] videoPoints = new VideoPoint[0];
    /// <summary>
    /// Cumulative ascent up to each point, parallel to points.
    /// </summary>
    private double[] climbs = new double[0];
    private SetRouteData data;

    public int ID { get { return data != null ? data.routeID : 0; } }
    public string title { get { return data != null ? data.routeName : null; } }
    public float Length { get { return points.Length > 0 ? (float)points[points.Length - 1].distance : 0f; } }
    public float VideoFps { get { return videoFps; } }
    public int FrameCount
    {
        // With poses there is one frame per pose; otherwise the last video point's time times the
        // frame rate, truncated, e.g. 120.5 s at 30 fps gives 3615, and 0 with no video points.
        get { return IsAR ? cameraPositions.Length : videoPoints.Length > 0 ? (int)(videoPoints.Last().time * videoFps) : 0; }
    }
    public int FrameOffsetInUse { get; set; }
    public bool IsAR { get { return cameraPositions != null && cameraPositions.Length > 0; } }
    public bool HasVideo { get { return data != null && !string.IsNullOrEmpty(data.videoUrl) && videoPoints.Length > 0; } }
    public bool IsDataLoaded { get { return data != null; } }
    public float AverageSlope { get { return data != null ? data.avgSlope : 0f; } }
    public float MaxSlope { get { return data != null ? data.maxSlope : 0f; } }

    public void LoadRouteData(SetRouteData routeData)
    {
        data = routeData;
        // Null arrays become empty ones and both tables are sorted by distance, which the forward
        // scans in PointIndex and Lookup rely on.
        points = (routeData.points ?? new RoutePoint[0]).OrderBy(p => p.distance).ToArray();
        videoPoints = (routeData.videoPoints ?? new VideoPoint[0]).OrderBy(p => p.distance).ToArray();
        climbs = new double[points.Length];
        // Only rises count: altitudes 100, 110, 105, 120 give climbs 0, 10, 10, 25.
        for (int i = 1; i < points.Length; i++)
            climbs[i] = climbs[i - 1] + Math.Max(0d, points[i].altitude - points[i - 1].altitude);
        FrameOffsetInUse = frameOffset;
    }

    public void LoadRouteData(TextAsset routeJson)
    {
        LoadRouteData(JsonUtility.FromJson<SetRouteData>(routeJson.text));
    }

    /// <summary>
    /// Reads camera poses, a frame a line: position x y z, rotation x y z w and optionally the projection
    /// parameters fx fy cx cy, separated by spaces.
    /// </summary>
    public void LoadCameraPoses(FileInfo file, float poseScale)
    {
        var positions = new List<Vector3>();
        var rotations = new List<Quaternion>();
        var projections = new List<Vector4>();
        foreach (string line in File.ReadAllLines(file.FullName))
        {
            // float.Parse throws on a token that is not a number; the invariant culture reads a
            // period as the decimal point.
            float[] v = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            // Lines with fewer than seven values, such as blank ones, are skipped.
            if (v.Length < 7)
                continue;
            positions.Add(new Vector3(v[0], v[1], v[2]) * poseScale);
            rotations.Add(new Quaternion(v[3], v[4], v[5], v[6]));
            // Without the four projection values a default is used: focal lengths 1 and 1.78 and
            // the principal point in the frame's center.
            projections.Add(v.Length >= 11 ? new Vector4(v[7], v[8], v[9], v[10]) : new Vector4(1f, 1.78f, 0.5f, 0.5f));
        }
        cameraPositions = positions.ToArray();
        cameraRotations = rotations.ToArray();
        cameraProjectionParameters = projections.ToArray();
        filteredCameraPositions = new Vector3[cameraPositions.Length];
        cameraRouteSegments = new float[cameraPositions.Length];
        for (int i = 0; i < cameraPositions.Length; i++)
        {
            // The window is clamped at the ends, so frame 0 averages frames 0 to 2.
            int from = Math.Max(0, i - 2), to = Math.Min(cameraPositions.Length - 1, i + 2);
            Vector3 sum = Vector3.zero;
            for (int j = from; j <= to; j++)
                sum += cameraPositions[j];
            filteredCameraPositions[i] = sum / (to - from + 1);
            if (i > 0)
                cameraRouteSegments[i] = cameraRouteSegments[i - 1] + Vector3.Distance(cameraPositions[i], cameraPositions[i - 1]) / scale;
        }
    }

    //! profile
    public float GetSlope(float distance)
    {
        if (points.Length < 2)
            return 0f;
        // At or before the first point the first segment is used, and past the last point the last
        // one.
        int i = Math.Max(1, PointIndex(distance));
        double run = points[i].distance - points[i - 1].distance;
        // Percent grade: from altitude 100 m at 0 m to 104 m at 200 m gives 2; a zero-length
        // segment gives 0.
        return run > 0 ? (float)((points[i].altitude - points[i - 1].altitude) / run * 100d) : 0f;
    }

    public float GetAltitude(float distance)
    {
        return (float)Interpolate(distance, p => p.altitude);
    }

    public void GetLocation(float distance, out double latitude, out double longitude)
    {
        latitude = Interpolate(distance, p => p.latitude);
        longitude = Interpolate(distance, p => p.longitude);
    }

    // altitude gained from the start
    public float GetClimb(float distance)
    {
        // Adds the ascent of the points before the segment and the rise inside it up to the
        // distance; with points at 0, 100, 200, 300 m and the altitudes above, 250 m gives 10 +
        // (112.5 − 105) = 17.5. Before the first point it is 0, and past the last it is the full
        // climb.
        int i = PointIndex(distance);
        if (i < 1)
            return 0f;
        return (float)(climbs[i - 1] + Math.Max(0d, Interpolate(distance, p => p.altitude) - points[i - 1].altitude));
    }

    public float GetClimbBetween(float distance1, float distance2)
    {
        // Clamped at 0, so a reversed pair gives no climb.
        return Math.Max(0f, GetClimb(distance2) - GetClimb(distance1));
    }

    //! video frames
    public float GetFrameForDistance(float distance)
    {
        // With poses, the per-frame distances are searched for a fractional frame; otherwise the
        // video time at the distance is read and converted to frames.
        if (IsAR)
            return SearchFrame(cameraRouteSegments, distance);
        return (float)Lookup(videoPoints, distance, p => p.distance, p => p.time) * videoFps;
    }

    public float GetDistanceForFrame(float frame)
    {
        if (IsAR)
            return Sample(cameraRouteSegments, frame);
        return (float)Lookup(videoPoints, frame / videoFps, p => p.time, p => p.distance);
    }

    public float AverageVideoSpeed(float frame1, float frame2)
    {
        // Video distance per second between two frames, 0 when they are equal; frames 0 and 30 at
        // 30 fps span one second.
        float seconds = (frame2 - frame1) / videoFps;
        return seconds != 0f ? (GetDistanceForFrame(frame2) - GetDistanceForFrame(frame1)) / seconds : 0f;
    }

    public float GetVisibilityForFrame(float frame)
    {
        int i = (int)frame;
        // The frame is truncated; a missing array, an index out of range or a non-positive entry
        // gives the default.
        return frameVisibility != null && i >= 0 && i < frameVisibility.Length && frameVisibility[i] > 0 ? frameVisibility[i] : DefaultVisibleFrames;
    }

    //! camera
    public Vector3 GetCameraPosition(float frame)
    {
        return GetCameraPosition(frame, cameraPositions);
    }

    public Vector3 GetCameraPosition(float frame, Vector3[] positions)
    {
        // Callers may pass the raw or the smoothed array; an empty one gives the origin.
        if (positions == null || positions.Length == 0)
            return Vector3.zero;
        int i;
        float t;
        FrameAt(frame, positions.Length, out i, out t);
        // Blends the floor frame's pose with the next one, the last pose repeating at the end.
        return Vector3.Lerp(positions[i], positions[Math.Min(i + 1, positions.Length - 1)], t);
    }

    public Quaternion GetCameraRotation(float frame)
    {
        if (cameraRotations == null || cameraRotations.Length == 0)
            return Quaternion.identity;
        int i;
        float t;
        FrameAt(frame, cameraRotations.Length, out i, out t);
        // Quaternion.Lerp normalizes the blend, so the result is a unit rotation.
        return Quaternion.Lerp(cameraRotations[i], cameraRotations[Math.Min(i + 1, cameraRotations.Length - 1)], t);
    }

    public void SetCameraTransform(float frame, Transform target)
    {
        SetCameraTransform(frame, target, Vector3.zero, Quaternion.identity);
    }

    public void SetCameraTransform(float frame, Transform target, Vector3 offset, Quaternion rotation)
    {
        SetCameraTransformForRider(frame, frame, target, offset, rotation);
    }

    // placed at the frame's position, turned as at the rotation frame
    public void SetCameraTransformForRider(float frame, float rotationFrame, Transform target, Vector3 offset, Quaternion rotation)
    {
        // The offset is added in world space, while rotation is applied in the camera's own axes
        // after the rotation frame's rotation.
        target.SetPositionAndRotation(GetCameraPosition(frame) + offset, GetCameraRotation(rotationFrame) * rotation);
    }

    public void SetCameraProjection(float frame, Camera camera, bool offCenter)
    {
        if (cameraProjectionParameters == null || cameraProjectionParameters.Length == 0)
            return;
        int i;
        float t;
        // Only the floor frame's parameters are used; the fraction is ignored.
        FrameAt(frame, cameraProjectionParameters.Length, out i, out t);
        Vector4 p = cameraProjectionParameters[i];
        // Vertical field of view from fy, relative to frame height: the default 1.78 gives
        // 2·atan(0.5/1.78), about 31.4 degrees.
        camera.fieldOfView = 2f * (float)Math.Atan(0.5f / p.y) * Mathf.Rad2Deg;
        // Width over height from the two relative focal lengths; the default gives 1.78.
        camera.aspect = p.y / p.x;
        // The off-center component is looked up only when asked for, and a missing one leaves the
        // center as it is.
        OffCenterProjection projection = offCenter ? camera.GetComponent<OffCenterProjection>() : null;
        if (projection != null)
        {
            // Maps the principal point from 0..1 to −1..1, so 0.5 becomes 0, the center.
            projection.normalizedProjectionCenter = new Vector2(2f * p.z - 1f, 2f * p.w - 1f);
            projection.UpdateProjectionMatrix();
        }
    }

    // uv of a model vertex: where the frame's camera sees it (x, y), its depth (z) and the frame (w)
    protected void BindVertexToFrame(Route route, int frame, Vector3 vertex, ref Vector4 uv)
    {
        Quaternion r = route.GetCameraRotation(frame);
        // The conjugate undoes the camera's rotation, bringing the vertex offset into the camera's
        // own axes.
        Vector3 local = new Quaternion(-r.x, -r.y, -r.z, r.w) * (vertex - route.GetCameraPosition(frame));
        // Frames past the projection array use the same default as LoadCameraPoses.
        Vector4 p = route.cameraProjectionParameters != null && frame < route.cameraProjectionParameters.Length ? route.cameraProjectionParameters[frame] : new Vector4(1f, 1.78f, 0.5f, 0.5f);
        // A depth near zero is replaced by 1e-5 so the division below stays finite.
        float depth = Math.Abs(local.z) > 1e-5f ? local.z : 1e-5f;
        // Pinhole projection relative to the frame size, x = cx + fx·x/z; z keeps its sign and the
        // frame index is carried in w.
        uv = new Vector4(p.z + p.x * local.x / depth, p.w + p.y * local.y / depth, local.z, frame);
    }

    private void FrameAt(float frame, int count, out int index, out float t)
    {
        // Clamps to the valid range and splits into index and fraction, e.g. 12.25 gives 12 and
        // 0.25; with 10 frames, 15 gives 9 and 0.
        frame = Mathf.Clamp(frame, 0f, count - 1);
        index = (int)frame;
        t = frame - index;
    }

    private static float Sample(float[] values, float frame)
    {
        if (values == null || values.Length == 0)
            return 0f;
        float f = Mathf.Clamp(frame, 0f, values.Length - 1);
        int i = (int)f;
        return Mathf.Lerp(values[i], values[Math.Min(i + 1, values.Length - 1)], f - i);
    }

    private static float SearchFrame(float[] values, float distance)
    {
        if (values == null || values.Length == 0)
            return 0f;
        // Values must be ascending; an exact hit returns its index.
        int i = Array.BinarySearch(values, distance);
        if (i >= 0)
            return i;
        // The complement is the insertion point, the index of the first larger value.
        i = ~i;
        if (i == 0)
            return 0f;
        if (i == values.Length)
            return values.Length - 1;
        // Between the two neighbors, the distance is turned into a fractional index by VTMath.Lerp
        // over the pairs (distance, index).
        return VTMath.Lerp(values[i - 1], i - 1, values[i], i, distance);
    }

    private static double Lookup<T>(T[] table, double x, Func<T, double> getX, Func<T, double> getY)
    {
        if (table.Length == 0)
            return 0d;
        int i = 0;
        // Linear scan to the first entry whose x is not below the query; the table must be sorted
        // by that x.
        while (i < table.Length && getX(table[i]) < x)
            i++;
        // Queries before the first entry or past the last one clamp to the end values.
        if (i == 0)
            return getY(table[0]);
        if (i == table.Length)
            return getY(table[i - 1]);
        return VTMath.Lerp(getX(table[i - 1]), getY(table[i - 1]), getX(table[i]), getY(table[i]), x);
    }

    // index of the first point at or after the distance
    private int PointIndex(float distance)
    {
        int i = 0;
        // Stops at the last index so the result stays in range; with no points it is 0.
        while (i < points.Length - 1 && points[i].distance < distance)
            i++;
        return i;
    }

    private double Interpolate(float distance, Func<RoutePoint, double> value)
    {
        return Lookup(points, distance, p => p.distance, value);
    }
}
