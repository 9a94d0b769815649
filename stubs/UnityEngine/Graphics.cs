// Stand-in for Unity's rendering objects (Camera, Renderer, Mesh, Material, Texture, Animator...): they keep their values, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.tag == "MainCamera");
        public static Camera current { get; private set; }
        public static void SetupCurrent(Camera camera) => current = camera;

        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
        /// <summary>
        /// Stored as given, starting with every entry reading 0, whereas Unity derives it from
        /// fieldOfView, aspect and the clip planes.
        /// </summary>
        public Matrix4x4 projectionMatrix { get; set; }
        public RenderingPath renderingPath { get; set; }
        public RenderingPath actualRenderingPath => renderingPath;

        /// <summary>Pinhole projection of a world point: x, y in 0..1 across the view, z the depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Quaternion r = transform.rotation;
            Vector3 p = new Quaternion(-r.x, -r.y, -r.z, r.w) * (position - transform.position);
            float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * p.z;
            return h == 0 ? new Vector3(0, 0, p.z) : new Vector3(0.5f + p.x / (2 * h * aspect), 0.5f + p.y / (2 * h), p.z);
        }

        /// <summary>
        /// Empty: the buffer never runs, unlike Unity.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
    }

    public class Renderer : Component
    {
        private Material[] mats = { new Material((Shader)null) };
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Same object as sharedMaterial here; Unity's material getter makes a per-renderer copy.
        /// </summary>
        public Material material { get => mats[0]; set => mats = new[] { value }; }
        public Material sharedMaterial { get => mats[0]; set => mats = new[] { value }; }
        public Material[] materials { get => mats; set => mats = value; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        private MaterialPropertyBlock properties = new MaterialPropertyBlock();
        public void GetPropertyBlock(MaterialPropertyBlock block) => block.CopyFrom(properties);
        public void SetPropertyBlock(MaterialPropertyBlock block) => properties.CopyFrom(block);
    }

    /// <summary>Values that override a renderer's material properties for that renderer alone.</summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetColor(string name, Color value) => values[name] = value;
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (var pair in other.values)
                values[pair.Key] = pair.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds => new Bounds { center = transform.position };
        /// <summary>
        /// maxDistance is ignored and the ray goes to Physics.Raycast instead of being tested
        /// against this collider alone as Unity does.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Physics.Raycast(ray, out hitInfo);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        private readonly Dictionary<int, int[]> indices = new Dictionary<int, int[]>();
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get => GetIndices(0); set => SetTriangles(value, 0); }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public IndexFormat indexFormat { get; set; }
        /// <summary>
        /// Keeps uv and uv2, which Unity's Clear also empties.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; indices.Clear(); }
        public int[] GetIndices(int submesh) => indices.TryGetValue(submesh, out int[] i) ? i : new int[0];
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => this.indices[submesh] = indices;
        public void SetTriangles(int[] triangles, int submesh) => indices[submesh] = triangles;
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader; Unity returns null for one it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>A blank texture of the given size.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes the size of a PNG image; its pixels are not decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
                return false;
            // Unlike Unity, which decodes the pixels, this reads two big-endian integers at fixed
            // offsets and returns true for any 24 or more bytes.
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
        public Color GetPixelBilinear(float u, float v) => Color.white;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public string state { get; private set; }
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters.Remove(name);
        public void Play(string stateName) => state = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => state = stateName;
        /// <summary>
        /// Evaluates nothing; the stored parameters drive no transitions, unlike Unity.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public class LODGroup : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum CameraEvent { BeforeForwardOpaque, BeforeGBuffer }
    public enum IndexFormat { UInt16, UInt32 }

    public class CommandBuffer
    {
        public string name { get; set; }
        public void Clear() { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
    }
}
