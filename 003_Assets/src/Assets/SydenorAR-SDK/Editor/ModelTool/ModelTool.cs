/*
 * Provides an edit-mode tool, attached next to a Route component, for viewing and trimming the
 * route's meshes with mouse and keyboard input from OnGUI. Update and OnGUI call Init while no
 * Route is cached; Init builds the display materials and caches the Route. OnGUI then sends mouse
 * presses to ResolveSelectionClick and key presses to ResolveSelectionKey, which either switch
 * workingMode or act on the current mode. In clear mode, rays are cast into the scene and the hit
 * triangles are cut from RouteModelDetail meshes and from their reverse-wound backwise twins. In
 * area-edit mode, a rectangle of route-mesh vertices, addressed by absolute vertex index in rows
 * of pointAreaSize*2+2, is shown as a green overlay; the keypad can grow, shrink, raise or lower
 * it, and the D key cuts the detail meshes above it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Video;


/// <summary>
/// Update and OnGUI return early in play mode, so the tool acts only while editing.
/// </summary>
[ ExecuteInEditMode ]
public class ModelTool : MonoBehaviour
{
    /// <summary>
    /// Current tool state, set by the E, C, P and Escape keys; a click reaches an operation only in
    /// ClearModel, ResizeModel and AreaEdit.
    /// </summary>
    public enum ModelToolMode
    {
        NoAction,
        TestPositionChange,
        ClearModel,
        ResizeModel,
        AreaEdit
    }

    /// <summary>
    /// Values are cast to and from the ints 0 to 2 held in _modelVisibility, so their order picks
    /// the material: transparent, overlay, then depth.
    /// </summary>
    public enum ModelVisibility
    {
        Normal,
        MixView,
        Full
    }

    /// <summary>
    /// Names the edge or axis that keypad plus and minus change in AreaKeyOperation; X edges move
    /// one column, Z edges move one whole row, and AreaY moves vertex heights.
    /// </summary>
    public enum AreaEditMode
    {
        AreaXPlus,
        AreaXMinus,
        AreaZPlus,
        AreaZMinus,
        AreaY
    }

    /// <summary>
    /// Marker cube that Init finds, or creates, as a child named TestPositionBox.
    /// </summary>
    GameObject testPositionBox = null;

    public ModelToolMode workingMode = ModelToolMode.NoAction;
    public ModelVisibility modelVisibility = ModelVisibility.Normal;

    /// <summary>
    /// Int mirror of modelVisibility; OnGUI compares the two, so a value changed in the Inspector
    /// is applied through SwitchVisibility.
    /// </summary>
    int _modelVisibility = 0;

    /// <summary>
    /// Sets the spacing of the 5 by 5 ray grid in ClearRay (ClearRadius/4 apart), and twice this
    /// value is the largest distance at which a grid hit still counts.
    /// </summary>
    public float ClearRadius = 5f;

    public AreaEditMode AreaEditingMode = AreaEditMode.AreaY;

    /// <summary>
    /// Created by Init and assigned by SwitchVisibility; all three stay null until Init runs.
    /// </summary>
    Material matTransparent = null;
    Material matModelDepth = null;
    Material matOverlay = null;

    /// <summary>
    /// Supplies pointAreaSize and scale; a null value is what makes Update and OnGUI call Init.
    /// </summary>
    Route route = null;

    /// <summary>
    /// Raycast hits of the two rectangle corners; EditAreaOperation needs at least two and clears
    /// the list after each attempt.
    /// </summary>
    List<RaycastHit> selectionPoints = new List<RaycastHit>();

    /// <summary>
    /// Absolute vertex indices of the selection's first and last corner in the selected model's
    /// mesh, or -1 before any selection; their remainders by the row length give the column range.
    /// </summary>
    int selectionStartIndex = -1;
    int selectionEndIndex = -1;

    /// <summary>
    /// Route model whose mesh the selection indices refer to; AreaKeyOperation ignores plus and
    /// minus while it is null.
    /// </summary>
    GameObject selectedModelGO = null;
    /// <summary>
    /// Green overlay object that shows the selection; it is reused across rebuilds and destroyed
    /// whenever the selection is discarded.
    /// </summary>
    GameObject selectionGO = null;

    static Comparison<int> qq = null;

    public int clearAreaSize = 2;

    /// <summary>
    /// With the default -1 the mode advances 0, 1, 2 and back to 0; any other argument is taken as
    /// is. Only renderers tagged RouteModel or named from RouteModelDetail get a material, inactive
    /// children included; an argument outside 0 to 2 matches no case and leaves their materials
    /// unchanged.
    /// </summary>
    public void SwitchVisibility(int modelVis = -1)
    {
        if (modelVis == -1)
        {
            _modelVisibility++;
            _modelVisibility = _modelVisibility % 3;
        }
        else
        {
            _modelVisibility = modelVis;
        }
        modelVisibility = (ModelVisibility)_modelVisibility;

        MeshRenderer[] models = transform.GetComponentsInChildren<MeshRenderer>(true);

        foreach (MeshRenderer m in models)
        {
            if (m.gameObject.tag == "RouteModel" || m.name.StartsWith("RouteModelDetail"))
            {
                switch (_modelVisibility)
                {
                    case 0:
                            m.material = matTransparent;
                        break;

                    case 1:
                            m.material = matOverlay;
                        break;

                    case 2:
                            m.material = matModelDepth;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Builds the green selection overlay from the vertices of mesh in the index range
    /// startIndex..endIndex whose column (the index modulo pointAreaSize*2+2) lies in
    /// lineIndexStart..lineIndexEnd. Columns 0..pointAreaSize and pointAreaSize+1 upwards form two
    /// halves, and a range spanning both draws nothing. Afterwards selectionStartIndex and
    /// selectionEndIndex hold the range, so later keypad edits start from it.
    /// </summary>
    void SetMeshFromPoints(Mesh mesh, int lineIndexStart, int lineIndexEnd, int startIndex, int endIndex)
    {
        bool lsframeStart = lineIndexStart < route.pointAreaSize + 1;

        if ((lineIndexEnd > route.pointAreaSize && lsframeStart)
            || (lineIndexEnd < route.pointAreaSize + 1 && !lsframeStart))
        {
            return;
        }

        // Vertices are copied and lifted by 0.01 in y; copying stops at the mesh's vertex count,
        // which cuts short a range running past the last row.
        Vector3[] vertices = mesh.vertices;

        List<Vector3> points = new List<Vector3>();
        for (int i = startIndex; i <= endIndex; i++)
        {
            int lineIndex = i % (route.pointAreaSize * 2 + 2);

            if (lineIndex < lineIndexStart || lineIndex > lineIndexEnd)
            {
                continue;
            }

            if (i >= vertices.Length)
            {
                break;
            }

            points.Add(new Vector3(vertices[i].x, vertices[i].y + 0.01f, vertices[i].z));
        }

        List<int> triangles = new List<int>();

        // x is the column count and y is the row count. Example with pointAreaSize 3 (rows of 8),
        // columns 1 to 3 and indices 9 to 27: the kept indices are 9-11, 17-19 and 25-27, so x = 3
        // and y = 3, and the grid below makes 4 cells of 2 triangles each.
        int x = lineIndexEnd - lineIndexStart + 1, y = points.Count / x;

        if (y > 1 && x > 1)
        {
            for (int _y = 0; _y < y; _y++)
            {
                for (int _x = 0; _x < x; _x++)
                {
                    // Each cell is built at its corner (_y, _x) from the neighbours at _y-1 and
                    // _x-1, so the first row and first column only serve as neighbours.
                    if (_x == 0 || _y == 0)
                    {
                        continue;
                    }

                    int A1 = (_y - 1) * x + _x - 1;
                    int B1 = (_y - 1) * x + _x;
                    int A2 = _y * x + _x - 1;
                    int B2 = _y * x + _x;

                    triangles.Add(B2);
                    triangles.Add(B1);
                    triangles.Add(A1);

                    triangles.Add(B2);
                    triangles.Add(A1);
                    triangles.Add(A2);
                }
            }
        }
        else
        {
            // A single row or column cannot form cells, so the points are treated as one line of
            // length x and widened into a band. One row is offset by -0.2*scale in z and another
            // by +0.2*scale; in each, the first point is pushed back 0.2*scale in x and one extra
            // point is added past the end, so each row holds x+1 points.
            x = Math.Min(Math.Max(x, y), points.Count);

            Vector3[] xr = points.ToArray();
            points.Clear();

            for (int _x = 0; _x < x; _x++)
            {
                if (_x == 0)
                {
                    points.Add(new Vector3(xr[_x].x - 0.2f * route.scale, xr[_x].y, xr[_x].z - 0.2f * route.scale));
                }
                else
                {
                    points.Add(new Vector3(xr[_x].x, xr[_x].y, xr[_x].z - 0.2f * route.scale));
                }
            }

            points.Add(new Vector3(xr[x - 1].x + 0.2f * route.scale, xr[x - 1].y, xr[x - 1].z - 0.2f * route.scale));

            for (int _x = 0; _x < x; _x++)
            {
                if (_x == 0)
                {
                    points.Add(new Vector3(xr[_x].x - 0.2f * route.scale, xr[_x].y, xr[_x].z + 0.2f * route.scale));
                }
                else
                {
                    points.Add(new Vector3(xr[_x].x, xr[_x].y, xr[_x].z + 0.2f * route.scale));
                }
            }

            points.Add(new Vector3(xr[x - 1].x + 0.2f * route.scale, xr[x - 1].y, xr[x - 1].z + 0.2f * route.scale));

            // Quad _x joins points _x-1 and _x of the first row with points x+_x and x+_x+1, the
            // same positions in the second row, which starts at index x+1. Example with x = 2: the
            // rows are 0-2 and 3-5, and the quads use (0,1,3,4) and (1,2,4,5).
            for (int _x = 1; _x <= x; _x++)
            {
                int i = _x - 1;
                int j = _x;

                int i2 = x + _x;
                int j2 = x + _x + 1;

                triangles.Add(j2);
                triangles.Add(j);
                triangles.Add(i);
                
                triangles.Add(j2);
                triangles.Add(i);
                triangles.Add(i2);
            }
        }


        GameObject go = selectionGO;
        Mesh m = null;

        // The overlay object is created once and its mesh is reused; the mesh is cleared first, so
        // triangles left from the old shape never index past the new vertex list.
        if (go == null)
        {
            go = new GameObject("SelectedModelArea", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
            this.selectionGO = go;
            m = new Mesh();
        }
        else
        {
            m = go.GetComponent<MeshFilter>().sharedMesh;
        }

        m.Clear();

        m.SetVertices(points);
        m.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);

        m.RecalculateNormals();

        Material m4 = new Material(Shader.Find("Standard"));
        m4.color = new Color32(0, 255, 0, 255);

        go.GetComponent<MeshRenderer>().material = m4;
        go.GetComponent<MeshFilter>().sharedMesh = m;
        go.GetComponent<MeshCollider>().sharedMesh = m;

        go.transform.parent = transform;

        selectionStartIndex = startIndex;
        selectionEndIndex = endIndex;
    }

    /// <summary>
    /// Turns the two picked corners into a selection. Each hit becomes its nearest mesh vertex and
    /// the pair is ordered; corners in different halves of the row, or on different meshes, clear
    /// the picks and stop the operation.
    /// </summary>
    void EditAreaOperation()
    {
        if (selectionPoints.Count < 2)
        {
            return;
        }

        int x1, x2 = 0;

        if (!GetPointFromScreen(selectionPoints[0], out x1) || !GetPointFromScreen(selectionPoints[1], out x2))
        {
            selectionPoints.Clear();
            return;
        }

        if (x1 > x2)
        {
            int c = x1;
            x1 = x2;
            x2 = c;
        }

        int lineIndex_start = x1 % (route.pointAreaSize * 2 + 2);
        int lineIndex_end = x2 % (route.pointAreaSize * 2 + 2);

        bool lsframeStart = lineIndex_start < route.pointAreaSize + 1;

        if ((lineIndex_end > route.pointAreaSize && lsframeStart)
            || (lineIndex_end < route.pointAreaSize + 1 && !lsframeStart))
        {
            selectionPoints.Clear();
            return;
        }

        // When the lower index has the higher column, the corners sit on the other diagonal;
        // moving both by the column gap turns them into the first and last corners. Example with
        // rows of 8: x1 = 10 (column 2) and x2 = 25 (column 1) give off = 1, so x1 = 9 and x2 =
        // 26, covering columns 1 to 2.
        if (lineIndex_end < lineIndex_start)
        {
            var le = lineIndex_start;
            var off = lineIndex_start - lineIndex_end;

            lineIndex_start = lineIndex_end;
            lineIndex_end = le;

            x1 -= off;
            x2 += off;
        }

        if (x1 > x2)
        {
            var c = x1;
            x1 = x2;
            x2 = c;
        }

        Mesh m1 = selectionPoints[0].transform.gameObject.GetComponent<MeshFilter>().sharedMesh;
        Mesh m2 = selectionPoints[1].transform.gameObject.GetComponent<MeshFilter>().sharedMesh;

        if (m1 != m2)
        {
            selectionPoints.Clear();
            return;
        }

        selectedModelGO = selectionPoints[0].transform.gameObject;
        SetMeshFromPoints(m1, lineIndex_start, lineIndex_end, x1, x2);
        selectionPoints.Clear();
    }

    /// <summary>
    /// Maps a hit on a RouteModel-tagged object to the vertex index of the hit triangle's corner
    /// that lies closest to hit.point. Returns false for other tags or for a triangle index beyond
    /// the mesh's index list. The index is read against the row layout, so it must come from the
    /// same mesh the selection is later built from.
    /// </summary>
    bool GetPointFromScreen(RaycastHit hit, out int pointIndex)
    {
        pointIndex = -1;

        if (hit.transform.gameObject.tag != "RouteModel")
        {
            return false;
        }

        var mesh = hit.transform.gameObject.GetComponent<MeshFilter>().sharedMesh;

        int triangleIndex = hit.triangleIndex;
        var indices = mesh.triangles;

        if ((triangleIndex * 3 + 2) >= indices.Length)
        {
            return false;
        }

        int[] indicesTriangle = { indices[triangleIndex * 3], indices[triangleIndex * 3 + 1], indices[triangleIndex * 3 + 2] };

        var vertices = mesh.vertices;

        float minDistance = float.MaxValue;
        int minIndex = 0;

        foreach (int i in indicesTriangle)
        {
            float d = Vector3.Distance(hit.point, vertices[i]);

            if (d < minDistance)
            {
                minDistance = d;
                minIndex = i;
            }
        }

        pointIndex = minIndex;

        return true;
    }

    /// <summary>
    /// Finds or creates the test cube, builds the three visibility materials and drops any leftover
    /// overlay before caching the Route. Update and OnGUI call it while route is null, so it runs
    /// again on each of their calls until a Route component is found.
    /// </summary>
    void Init()
    {
        Transform tr = transform.Find("TestPositionBox");

        if (tr != null)
        {
            testPositionBox = tr.gameObject;
        }
        else
        {
            testPositionBox = GameObject.CreatePrimitive(PrimitiveType.Cube);
            testPositionBox.name = "TestPositionBox";

            testPositionBox.transform.parent = gameObject.transform;
            // With its collider disabled, the cube is never returned by the tool's physics
            // raycasts.
            testPositionBox.GetComponent<Collider>().enabled = false;

        }

        matTransparent = new Material(Shader.Find("Legacy Shaders/Transparent/Specular"));
        matTransparent.color = new Color32(82, 0, 0, 103);
        matTransparent.SetFloat("_Shininess", 1f);

        matOverlay = new Material(Shader.Find("Standard"));
        matOverlay.color = new Color32(82, 0, 0, 103);
        matOverlay.SetFloat("_Metallic", 1f);

        matModelDepth = new Material(Shader.Find("SydenorAR/Route/ModelDepth"));

        if (selectionGO != null)
        {
            DestroyImmediate(selectionGO);
            selectionGO = null;
        }

        route = gameObject.GetComponent<Route>();
    }

    void ModelResize()
    {
        return;
    }

    void ModelTestOperation()
    {
        return;
    }

    /// <summary>
    /// Moves the selected vertices of the model mesh itself up or down by offsetVal, clamping each
    /// so it stays no lower than the vertex at column pointAreaSize of its own row. Example: an
    /// offset of -0.25 on a vertex at y 0.1, in a row where that vertex is at y 0, gives max(0,
    /// -0.15) = 0.
    /// </summary>
    void UpdateAreaMeshY(float offsetVal)
    {
        Mesh mesh = selectedModelGO.GetComponent<MeshFilter>().sharedMesh;

        int lineIndex_start = selectionStartIndex % (route.pointAreaSize * 2 + 2);
        int lineIndex_end = selectionEndIndex % (route.pointAreaSize * 2 + 2);

        Vector3[] vertices = mesh.vertices;

        for (int i = selectionStartIndex; i <= selectionEndIndex; i++)
        {
            int lineIndex = i % (route.pointAreaSize * 2 + 2);

            if (lineIndex < lineIndex_start || lineIndex > lineIndex_end)
            {
                continue;
            }

            // i - lineIndex is the first index of the row, so this reads column pointAreaSize in
            // the same row.
            float zeroline = vertices[i - lineIndex + route.pointAreaSize].y;

            vertices[i].y = Math.Max(zeroline, vertices[i].y + offsetVal);
        }

        mesh.vertices = vertices;

        MeshCollider mc = selectedModelGO.GetComponent<MeshCollider>();

        // Assigning null first and then the mesh makes the collider rebuild from the edited
        // vertices.
        mc.sharedMesh = null;
        mc.sharedMesh = mesh;
    }


    /// <summary>
    /// Cuts from each RouteModelDetail mesh the triangles lying over the selection overlay. Only
    /// details whose video time range overlaps the window from the player's current time to 20
    /// seconds later are affected.
    /// </summary>
    void DeleteDetailModelFromAreaEdit()
    {
        VideoPlayer vp = GameObject.FindObjectOfType<RouteTrainingController>().videoPlayer;

        if (selectionGO == null)
        {
            return;
        }

        MeshCollider mcmodel = selectionGO.GetComponent<MeshCollider>();
        RouteModelDetail[] rmds = route.GetComponentsInChildren<RouteModelDetail>();

        foreach (RouteModelDetail rmd in rmds)
        {
            // A detail is kept only when startVideoTime <= time + 20 and endVideoTime >= time; for
            // example, at time 100 a detail from 110 to 130 is kept and one ending at 95 is
            // skipped.
            if (!(rmd.startVideoTime <= (vp.time + 20)) || !(rmd.endVideoTime >= vp.time))
            {
                continue;
            }

            Mesh m = rmd.GetComponent<MeshFilter>().sharedMesh;
            Vector3[] v = m.vertices;

            List<int> indicies = new List<int>();

            for (int i = 0; i < v.Length; i++)
            {
                RaycastHit hit;

                // A vertex is marked when a ray pointing straight down from it meets the overlay's
                // collider within 100 units, so the marked vertices are those above the selection.
                if (mcmodel.Raycast(new Ray(v[i], Vector3.down), out hit, 100f))
                {
                    indicies.Add(i);
                }
            }

            List<int> newtri = new List<int>();

            int[] tr = m.triangles;

            // Any triangle touching a marked vertex is dropped; the vertices stay in place and
            // only the index list shrinks.
            for (int i = 0; i < tr.Length / 3; i++)
            {
                if (indicies.Contains(tr[i * 3]) || indicies.Contains(tr[i * 3 + 1]) || indicies.Contains(tr[i * 3 + 2]))
                {
                    continue;
                }

                newtri.Add(tr[i * 3]);
                newtri.Add(tr[i * 3 + 1]);
                newtri.Add(tr[i * 3 + 2]);
            }

            Mesh m2 = new Mesh();

            m2.vertices = v;
            m2.triangles = newtri.ToArray();

            rmd.GetComponent<MeshFilter>().mesh = m2;
            rmd.GetComponent<MeshFilter>().sharedMesh = m2;

            rmd.GetComponent<MeshCollider>().sharedMesh = null;
            rmd.GetComponent<MeshCollider>().sharedMesh = m2;

            Transform backwise = rmd.transform.Find("RouteModelDetail_backwise");

            if (backwise == null)
            {
                continue;
            }

            // The backwise child gets the same surviving triangles in the same order, each with
            // reversed winding, so triangle i names the same face in both meshes, which ClearRay's
            // paired removal relies on.
            int[] newindex = new int[newtri.Count];

            for (int i = 0; i < newindex.Length / 3; i++)
            {
                newindex[i * 3] = newtri[i * 3 + 2];
                newindex[i * 3 + 1] = newtri[i * 3 + 1];
                newindex[i * 3 + 2] = newtri[i * 3];
            }

            Mesh m3 = new Mesh();

            m3.vertices = v;
            m3.triangles = newindex;

            backwise.gameObject.GetComponent<MeshFilter>().mesh = m3;
            backwise.gameObject.GetComponent<MeshFilter>().sharedMesh = m3;

            backwise.gameObject.GetComponent<MeshCollider>().sharedMesh = null;
            backwise.gameObject.GetComponent<MeshCollider>().sharedMesh = m3;
        }
    }

    /// <summary>
    /// Keypad 4, 6, 8, 2 and 5 pick the edge to move, D cuts the detail meshes above the overlay,
    /// and keypad plus or minus applies the change to copies of the selection indices. The copies
    /// are committed, and the overlay rebuilt, only when the start stays at or above 0, the start
    /// column is not past the end column, and both columns stay in the half the start column was
    /// in.
    /// </summary>
    void AreaKeyOperation(Event e)
    {
        // Columns are taken before the change, and lsframeStart records which half the selection
        // is in.
        int lineIndex_start = selectionStartIndex % (route.pointAreaSize * 2 + 2);
        int lineIndex_end = selectionEndIndex % (route.pointAreaSize * 2 + 2);

        bool lsframeStart = lineIndex_start < route.pointAreaSize + 1;

        switch (e.keyCode)
        {
            case KeyCode.Keypad4:
                AreaEditingMode = AreaEditMode.AreaXMinus;
                break;

            case KeyCode.Keypad6:
                AreaEditingMode = AreaEditMode.AreaXPlus;
                break;

            case KeyCode.Keypad8:
                AreaEditingMode = AreaEditMode.AreaZPlus;
                break;

            case KeyCode.Keypad2:
                AreaEditingMode = AreaEditMode.AreaZMinus;
                break;

            case KeyCode.Keypad5:
                AreaEditingMode = AreaEditMode.AreaY;
                break;

            case KeyCode.D:
                DeleteDetailModelFromAreaEdit();
                break;

            case KeyCode.KeypadMinus:
            case KeyCode.KeypadPlus:

                if (selectedModelGO == null)
                {
                    break;
                }

                int selectionStartIndex_nonmod = selectionStartIndex;
                int selectionEndIndex_nonmod = selectionEndIndex;

                switch (AreaEditingMode)
                {
                    case AreaEditMode.AreaXMinus:

                        lineIndex_start += (e.keyCode == KeyCode.KeypadPlus) ? 1 : -1;
                        selectionStartIndex_nonmod += (e.keyCode == KeyCode.KeypadPlus) ? 1 : -1;

                        break;

                    case AreaEditMode.AreaXPlus:

                        lineIndex_end += (e.keyCode == KeyCode.KeypadPlus) ? 1 : -1;
                        selectionEndIndex_nonmod += (e.keyCode == KeyCode.KeypadPlus) ? 1 : -1;

                        break;

                    // Z edges move by a whole row of pointAreaSize*2+2 indices and leave the
                    // columns unchanged; for example, with rows of 8, plus on AreaZMinus moves the
                    // start from 9 to 17.
                    case AreaEditMode.AreaZMinus:

                        selectionStartIndex_nonmod += (e.keyCode == KeyCode.KeypadPlus) ? (route.pointAreaSize * 2 + 2) : -1 * (route.pointAreaSize * 2 + 2);

                         break;

                    case AreaEditMode.AreaZPlus:

                        selectionEndIndex_nonmod += (e.keyCode == KeyCode.KeypadPlus) ? (route.pointAreaSize * 2 + 2) : -1 * (route.pointAreaSize * 2 + 2);

                        break;

                    // Heights change at once while the indices stay the same, so for a valid
                    // selection the checks below pass and the overlay is rebuilt on the raised or
                    // lowered surface.
                    case AreaEditMode.AreaY:

                        UpdateAreaMeshY((e.keyCode == KeyCode.KeypadPlus) ? 0.25f : -0.25f);

                        break;
                }

                // The C# remainder keeps the sign, so a start column moved from 0 to -1 stays -1
                // and is rejected below; an end column pushed past the last column wraps to 0 and
                // is also rejected.
                lineIndex_start %= (route.pointAreaSize * 2 + 2);
                lineIndex_end %= (route.pointAreaSize * 2 + 2);

                if (selectionStartIndex_nonmod < 0 || lineIndex_start < 0)
                {
                    return;
                }

                if (lineIndex_start > lineIndex_end)
                {
                    return;
                }

                // Example with pointAreaSize 3: a selection in columns 0 to 3 cannot grow its end
                // to column 4, because that column belongs to the other half.
                if (lsframeStart)
                {
                    if (lineIndex_end > route.pointAreaSize || lineIndex_start > route.pointAreaSize)
                    {
                        return;
                    }
                }

                if (!lsframeStart)
                {
                    if (lineIndex_start < route.pointAreaSize + 1 || lineIndex_end < route.pointAreaSize + 1)
                    {
                        return;
                    }
                }

                Mesh mesh = selectedModelGO.GetComponent<MeshFilter>().sharedMesh;

                this.selectionEndIndex = selectionEndIndex_nonmod;
                this.selectionStartIndex = selectionStartIndex_nonmod;

                SetMeshFromPoints(mesh, lineIndex_start, lineIndex_end, selectionStartIndex, selectionEndIndex);
                break;
        }
        return;
    }

    /// <summary>
    /// Leaving AreaEdit discards the picks, the selected model and the overlay; from any other mode
    /// only workingMode changes.
    /// </summary>
    public void SwitchPositiomMode()
    {
        if (workingMode == ModelToolMode.AreaEdit)
        {
            workingMode = ModelToolMode.TestPositionChange;
            selectedModelGO = null;

            if (selectionGO != null)
            {
                DestroyImmediate(selectionGO);
                selectionGO = null;
            }

            selectionPoints.Clear();
        }

        workingMode = ModelToolMode.TestPositionChange;
    }

    /// <summary>
    /// As when switching to position mode, leaving AreaEdit discards the selection before the mode
    /// becomes ClearModel.
    /// </summary>
    public void SwitchClearMode()
    {
        if (workingMode == ModelToolMode.AreaEdit)
        {
            workingMode = ModelToolMode.ClearModel;
            selectedModelGO = null;

            if (selectionGO != null)
            {
                DestroyImmediate(selectionGO);
                selectionGO = null;
            }

            selectionPoints.Clear();
        }

        workingMode = ModelToolMode.ClearModel;
    }

    /// <summary>
    /// Leaves the selection state untouched.
    /// </summary>
    public void SwitchEditingMode()
    {
        workingMode = ModelToolMode.AreaEdit;
    }

    /// <summary>
    /// Handles key-down events only. Escape resets to NoAction and discards the selection. M, E, C
    /// and P are checked before the mode, so they never reach AreaKeyOperation; any other key goes
    /// there only in AreaEdit.
    /// </summary>
    public void ResolveSelectionKey(Event e)
    {
        if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
        {
            workingMode = ModelToolMode.NoAction;
            selectedModelGO = null;
            if (selectionGO != null)
            {
                DestroyImmediate(selectionGO);
                selectionGO = null;
            }

            selectionPoints.Clear();
        }
        else if (e.type == EventType.KeyDown && e.keyCode == KeyCode.M)
        {
            SwitchVisibility();
        }
        else if (e.type == EventType.KeyDown && e.keyCode == KeyCode.E)
        {
            SwitchEditingMode();
        }
        else if (e.type == EventType.KeyDown && e.keyCode == KeyCode.C)
        {
            SwitchClearMode();
        }
        else if (e.type == EventType.KeyDown && e.keyCode == KeyCode.P)
        {
            SwitchPositiomMode();
        }
        else if (e.type == EventType.KeyDown && workingMode == ModelToolMode.AreaEdit)
        {
            AreaKeyOperation(e);
        }
    }

    /// <summary>
    /// Used by OnGUI on a mouse press; it passes a ray with zero origin and zero direction.
    /// </summary>
    private void ResolveSelectionClick()
    {
        ResolveSelectionClick(new Ray(Vector3.zero, Vector3.zero));
    }

    public void ResolveSelectionClick(Ray r)
    {
        // Makes the main camera current when no camera, or another camera, is current.
        if (Camera.current == null ||
                Camera.current != Camera.main)
        {
            Camera.SetupCurrent(Camera.main);
        }

        RaycastHit hit;

        // Only ClearModel uses the ray; AreaEdit works from selectionPoints, and
        // TestPositionChange and NoAction do nothing.
        switch (workingMode)
        {
            case ModelToolMode.TestPositionChange:
                break;

            case ModelToolMode.ClearModel:
                
                    ModelClearOperation(r);
                    selectionPoints.Clear();
                
                break;

            case ModelToolMode.ResizeModel:
  
                    ModelResize();
                    selectionPoints.Clear();
                
                break;

            case ModelToolMode.AreaEdit:

                    EditAreaOperation();
                
                break;
        }
    }

    /// <summary>
    /// Removes from the mesh of transform every triangle index reported by hits on either transform
    /// or transform2. Hits on either object count because the paired meshes keep the same triangle
    /// order, so index i names the same face in both.
    /// </summary>
    void RemoveDetailTriangle(Transform transform, Transform transform2, RaycastHit[] hits)
    {
        Mesh m1 = transform.gameObject.GetComponent<MeshFilter>().sharedMesh;

        List<int> indexToRemove = new List<int>();

        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].transform == transform || hits[i].transform == transform2)
            {
                indexToRemove.Add(hits[i].triangleIndex);
            }
        }

        if (indexToRemove.Count == 0)
        {
            return;
        }

        // Sorting and then removing duplicates lets the loop below walk the list with one pointer
        // and makes the new array size exact. Example: 5 triangles with hits on 3, 1 and 1 give
        // [1, 3], and triangles 0, 2 and 4 move to slots 0, 1 and 2 of a 9-entry array.
        indexToRemove.Sort((a, b) => a.CompareTo(b));
        int[] indexToRemoveArray = indexToRemove.Distinct().ToArray();

        int[] triangles = m1.triangles;
        Vector3[] vertices = m1.vertices;

        int[] newTriangles = new int[triangles.Length - 3 * indexToRemoveArray.Length];

        int nextIndIndexToRemoveArray = 0;

        for (int i = 0; i < triangles.Length / 3; i++)
        {
            if (indexToRemoveArray.Length > nextIndIndexToRemoveArray && i == indexToRemoveArray[nextIndIndexToRemoveArray])
            {
                nextIndIndexToRemoveArray += 1;
            }
            else
            {
                newTriangles[(i - nextIndIndexToRemoveArray) * 3] = triangles[i * 3];
                newTriangles[(i - nextIndIndexToRemoveArray) * 3 + 1] = triangles[(i * 3) + 1];
                newTriangles[(i - nextIndIndexToRemoveArray) * 3 + 2] = triangles[(i * 3) + 2];
            }
        }

        m1.SetTriangles(newTriangles, 0);
        var mc = transform.gameObject.GetComponent<MeshCollider>();

        mc.sharedMesh = null;
        mc.sharedMesh = m1;
    }

    /// <summary>
    /// Runs ClearRay along the clicked ray when route is set. With iterations at 0 the array holds
    /// one ray, and after a hit that ray runs from r.origin toward the hit point; step and the
    /// cross vector spread rays only when iterations is above 0.
    /// </summary>
    void ModelClearOperation(Ray r)
    {
        if (route == null)
        {
            return;
        }

        int iterations = 0;
        float step = 0f;

        RaycastHit hit;

        Ray[] rays = new Ray[(iterations * 2 + 1) * (iterations * 2 + 1)];

        if (Physics.Raycast(r, out hit))
        {
            var vectorB = Vector3.Cross(r.direction, Vector3.up);

            int i = 0;

            for (int x = iterations * -1; x <= iterations; x++)
            {
                for (int y = iterations * -1; y <= iterations; y++)
                {
                    Vector3 p = hit.point + (x * vectorB * step) + (y * Vector3.up * step);

                    Ray rayP = new Ray(r.origin, Vector3.Normalize(p - r.origin));
                    rays[i] = rayP;
                    i++;
                }
            }
        }

        for (int i = 0; i < rays.Length; i++)
        {
            ClearRay(rays[i]);
        }
    }

    /// <summary>
    /// Cuts repeatedly through detail meshes along r. Each pass takes the nearest hit, samples a 5
    /// by 5 grid of rays around it, and removes every sampled triangle within 2*ClearRadius of the
    /// hit from the detail mesh and from its backwise twin. The centre ray aims at the hit point
    /// itself, so the hit triangle is normally removed and the next pass reaches the surface behind
    /// it. The loop ends when the ray hits nothing, a hit lies beyond 750 units, or the hit is not
    /// a RouteModelDetail object.
    /// </summary>
    void ClearRay(Ray r)
    {
        int iterations = 2;
        float step = ClearRadius / (iterations * 2);

        RaycastHit hit;

        while (Physics.Raycast(r, out hit))
        {
            if (hit.distance > 750)
            {
                break;
            }

            if (!hit.transform.gameObject.name.StartsWith("RouteModelDetail"))
            {
                break;
            }

            // The grid lies in the plane spanned by up and the horizontal vector across the ray;
            // with ClearRadius 5 the step is 1.25, so the points reach 2.5 to either side of the
            // hit. A vertical ray gives a zero cross vector, and the grid collapses to one column
            // along up.
            var vectorB = Vector3.Cross(r.direction, Vector3.up);

            Ray[] rays = new Ray[(iterations * 2 + 1) * (iterations * 2 + 1)];
            int i = 0;

            for (int x = iterations * -1; x <= iterations; x++)
            {
                for (int y = iterations * -1; y <= iterations; y++)
                {
                    Vector3 p = hit.point + (x * vectorB * step) + (y * Vector3.up * step);

                    Ray rayP = new Ray(r.origin, Vector3.Normalize(p - r.origin));
                    rays[i] = rayP;
                    i++;
                }
            }

            List<RaycastHit> hits = new List<RaycastHit>();

            for (int j = 0; j < rays.Length; j++)
            {
                RaycastHit h;

                if (Physics.Raycast(rays[j], out h))
                {
                    if (Vector3.Distance(h.point, hit.point) < ClearRadius * 2)
                    {
                        hits.Add(h);
                    }
                }
            }

            if (hit.transform.gameObject.name.StartsWith("RouteModelDetail"))
            {
                Transform tr1 = hit.transform;
                Transform tr2 = null;

                // A hit on a backwise child pairs it with its parent; a hit on the parent pairs it
                // with its backwise child, which is created here when missing.
                if (hit.transform.parent.name.StartsWith("RouteModelDetail"))
                {
                    tr2 = hit.transform.parent;

                    //базовый
                }
                else
                {
                    tr2 = hit.transform.Find("RouteModelDetail_backwise");

                    if (tr2 == null)
                    {
                        Mesh m = hit.transform.gameObject.GetComponent<MeshFilter>().sharedMesh;

                        var ind = m.GetIndices(0);
                        var vert = m.vertices;

                        var m2 = new int[ind.Length];

                        List<Vector3> m2V = new List<Vector3>();

                        for (int j = 0; j < vert.Length; j++)
                        {
                            m2V.Add(vert[j]);
                        }

                        // Swapping the first and third index reverses each triangle's winding
                        // while keeping the triangle order.
                        for (int j = 0; j < m2.Length / 3; j++)
                        {
                            m2[j * 3 + 2] = ind[j * 3];
                            m2[j * 3 + 1] = ind[j * 3 + 1];
                            m2[j * 3] = ind[j * 3 + 2];
                        }

                        Mesh m3 = new Mesh();

                        // The index format is copied so that meshes with more than 65535 vertices
                        // can still be indexed.
                        m3.indexFormat = m.indexFormat;
                        m3.SetVertices(m2V);
                        m3.SetIndices(m2, MeshTopology.Triangles, 0);

                        GameObject go = new GameObject("RouteModelDetail_backwise");

                        MeshFilter mf = go.AddComponent<MeshFilter>();
                        mf.sharedMesh = m3;

                        MeshRenderer mr = go.AddComponent<MeshRenderer>();

                        mr.sharedMaterial = hit.transform.gameObject.GetComponent<MeshRenderer>().sharedMaterial;

                        MeshCollider mc = go.AddComponent<MeshCollider>();
                        mc.sharedMesh = m3;

                        go.transform.parent = hit.transform;

                        tr2 = go.transform;
                    }
                    //связанный
                }

                // Both meshes get the same removals, which keeps their triangle lists aligned for
                // later passes.
                RemoveDetailTriangle(tr1, tr2, hits.ToArray());
                RemoveDetailTriangle(tr2, tr1, hits.ToArray());
            }
        }
    }

    /// <summary>
    /// In edit mode only, calls Init while route is unset.
    /// </summary>
    void Update()
    {
        if (Application.isPlaying)
        {
            return;
        }

        if (route == null)
        {
            Init();
        }
    }

    /// <summary>
    /// Edit-mode entry point for input: after the lazy Init it applies a visibility changed in the
    /// Inspector, ignores Repaint and Layout, and routes mouse presses to ResolveSelectionClick and
    /// key presses to ResolveSelectionKey.
    /// </summary>
    void OnGUI()
    {
        if (Application.isPlaying)
        {
            return;
        }

        if (route == null)
        {
            Init();
        }

        if ((int)modelVisibility != _modelVisibility)
        {
            SwitchVisibility((int)modelVisibility);
        }

        if (Event.current.type == EventType.Repaint || Event.current.type == EventType.Layout)
        {
            //do nothing
        }
        else if (Event.current.type == EventType.MouseDown)
        {
            ResolveSelectionClick();
        }
        else if (Event.current.type == EventType.KeyDown)
        {
            ResolveSelectionKey(Event.current);
        }
    }
}
